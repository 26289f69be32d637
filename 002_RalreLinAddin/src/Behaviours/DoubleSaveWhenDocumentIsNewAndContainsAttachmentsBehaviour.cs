/*
 * When a new document that contains attachments is saved for the first time, queues an update of
 * the attachment paths followed by a second save. The work goes through the dispatcher instead of
 * running inside the save event, so it starts only after the current event handling has returned.
 */
using System;
using System.Windows.Threading;
using RalreLin.Word;
using RalreLin.Word.Logic;
using NetOffice.WordApi;


namespace RalreLin.Addin.Behaviours
{
    internal class DoubleSaveWhenDocumentIsNewAndContainsAttachmentsBehaviour : AfterSaveBehaviour
    {
        private readonly IRalreLinDocument _lexDocument;
        private readonly IAttachmentsLogic _attachmentsLogic;

        public DoubleSaveWhenDocumentIsNewAndContainsAttachmentsBehaviour(IRalreLinDocument lexDocument,
            IAttachmentsLogic attachmentsLogic)
        {
            _lexDocument = lexDocument;
            _attachmentsLogic = attachmentsLogic;
        }

        public override Priority Priority => Priority.Highest;

        public override void Execute()
        {
            // Subscribed directly rather than through BehaviourEventHandler, so it runs whatever
            // the document's Supported state, and its exceptions are not routed to
            // ExceptionHandler.
            _lexDocument.DocumentSaved += DocumentSavedHandler;
        }

        private void DocumentSavedHandler(Document document, bool saved, bool isNewDocumentSaved)
        {
            // All three conditions must hold: the save succeeded, it was the first save of a new
            // document, and attachments exist. Otherwise nothing is queued.
            if (saved && isNewDocumentSaved && _attachmentsLogic.DocumentContainsAttachments())
            {
                _dispatcher.BeginInvoke((Action)(() =>
                {
                    //Force update of attachments paths
                    _attachmentsLogic.UpdateAttachmentsPaths();
                    document.Save();
                }));
            }
        }

        /// <summary>
        /// Captured when the behaviour is constructed, so BeginInvoke targets the dispatcher of the
        /// constructing thread.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    }
}
