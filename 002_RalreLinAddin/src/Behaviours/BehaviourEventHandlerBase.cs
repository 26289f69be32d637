/*
 * Runs an action or function only when the caller passed executeOnUnsupportedDoc or the document
 * reports Supported. Any exception from the check or from the call goes to ExceptionHandler with
 * the supplied logger.
 */
using RalreLin.UI.Helpers;
using RalreLin.Word;
using System;
using log4net;


namespace RalreLin.Addin.Behaviours
{
    internal class BehaviourEventHandlerBase
    {
        public void TryExecute(Action action, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc)
        {
            try
            {
                if (CanExecute(document, executeOnUnsupportedDoc))
                {
                    action();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, logger);
            }
        }

        public TO TryExecute<TO>(Func<TO> func, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc)
        {
            try
            {
                // Same test as CanExecute, written inline; it reduces to executeOnUnsupportedDoc
                // || document.Supported.
                if (executeOnUnsupportedDoc || !executeOnUnsupportedDoc && document.Supported)
                {
                    return func();
                }

                return default;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, logger);
                // The exception is absorbed, so the caller gets the same default value for a
                // failure as for a skipped call.
                return default;
            }
        }

        private bool CanExecute(IRalreLinDocument document, bool executeOnUnsupportedDoc)
        {
            // Short-circuits, so when the flag is true document.Supported is never read; when it
            // is false a null document throws inside the try.
            return executeOnUnsupportedDoc || !executeOnUnsupportedDoc && document.Supported;
        }
    }
}
