/*
 * Sends RefreshRibbonMessage after every save so that ribbon listeners can re-read document state.
 */
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;
using RalreLin.Word;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    internal class RefreshRibbonOnDocumentSaved : AfterSaveBehaviour
    {
        private readonly IRalreLinDocument _document;

        public override Priority Priority => Priority.Normal;

        public RefreshRibbonOnDocumentSaved(IRalreLinDocument document)
        {
            _document = document;
        }

        public override void Execute()
        {
            // Registered with true, so the refresh also happens after a save that leaves the
            // document unsupported.
            _document.DocumentSaved += new BehaviourEventHandler<Document, bool, bool>(
                (d, s, firstSave) =>
                {
                    LogExecution(nameof(_document.DocumentSaved));
                    SendRefreshRibbonMessage();
                }, Logger, _document, true).Handler;
        }

        private void SendRefreshRibbonMessage()
        {
            Messenger.Default.Send(new RefreshRibbonMessage());
        }
    }
}
