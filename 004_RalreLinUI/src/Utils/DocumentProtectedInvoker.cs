using System;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;

namespace RalreLin.UI.Utils
{
    /// <summary>
    /// Runs an action only if no receiver of DocumentProtectedMessage marks the active document as
    /// protected.
    /// </summary>
    public class DocumentProtectedInvoker : IDocumentProtectedInvoker
    {
        public void Invoke(
            Action action, 
            Action errorAction = null)
        {
            CheckForDocumentIsProtected(action);
        }

        private void CheckForDocumentIsProtected(Action action)
        {
            var message = new DocumentProtectedMessage();
            // Send is synchronous, so IsProtected has been set by the receivers before it is read.
            Messenger.Default.Send(message);
            if (message.IsProtected) { /* do nothing */ }
            else action.Invoke();
        }
    }
}
