/*
 * Asks the ribbon to refresh whenever a document is created, opened, changed or closed. It does
 * this by sending a RefreshRibbonMessage through the MVVM Light default messenger. Each of the
 * four handlers is wrapped in a BehaviourEventHandler and logs its event name first.
 */
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;
using RalreLin.Word;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    class RefreshRibbonOnDocumentStateChangedBehaviour : Behaviour
    {
        private readonly IRalreLinDocument _document;

        public override Priority Priority => Priority.Normal;

        public RefreshRibbonOnDocumentStateChangedBehaviour(IRalreLinDocument document)
        {
            _document = document;
        }

        public override void Execute()
        {
            _document.DocumentCreated += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentCreated");
                SendRefreshRibbonMessage();
            }, Logger, _document, true).Handler;

            _document.DocumentOpened += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentOpened");
                SendRefreshRibbonMessage();
            }, Logger, _document, true).Handler;

            _document.DocumentChanged += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentChanged");
                SendRefreshRibbonMessage();
            }, Logger, _document, true).Handler;

            _document.DocumentClosed += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentClosed");
                SendRefreshRibbonMessage();
            }, Logger, _document, true).Handler;
        }

        private void SendRefreshRibbonMessage()
        {
            // The message carries no data. Any recipient registered for RefreshRibbonMessage on
            // Messenger.Default reacts to it, and with none registered the send does nothing.
            Messenger.Default.Send(new RefreshRibbonMessage());
        }
    }
}
