/*
 * Runs the link-removal logic at two moments: on entering a content control it is applied to that
 * control, and before a save it is applied to the whole document. Both handlers do nothing until
 * the current document's links are loaded, and both run the logic inside a SuspendedEventsScope on
 * the document.
 */
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    class RemoveInvalidLinkContentControlsBehaviour : Behaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly ILinksRemovalLogic _linksRemovalLogic;

        public RemoveInvalidLinkContentControlsBehaviour(IRalreLinDocument document, Word.Logic.ILinksRemovalLogic linksRemovalLogic)
        {
            _document = document;
            _linksRemovalLogic = linksRemovalLogic;
        }

        public override Priority Priority => Priority.Highest;

        public override void Execute()
        {
            _document.ContentControlEntered += new BehaviourEventHandler<Document, ContentControl>((doc, control) =>
            {
                LogExecution("ContentControlEntered");
                if (!_document.CurrentDocument.LinksLoaded)
                {
                    return;
                }
                using (new SuspendedEventsScope(_document))
                {
                    _linksRemovalLogic.RemoveInvalidLinks(control);
                }
            }, Logger, _document, false).Handler;

            _document.DocumentBeforeSave += new BehaviourEventHandler<Document>(document =>
            {
                LogExecution("DocumentBeforeSave");
                if (!_document.CurrentDocument.LinksLoaded)
                {
                    return;
                }

                using (new SuspendedEventsScope(_document))
                {
                    // A document with no unsaved changes is skipped, so saving an unchanged
                    // document does not rescan every link.
                    if (!_document.CurrentDocument.Document.Saved)
                    {
                        _linksRemovalLogic.RemoveInvalidLinks();
                    }
                }
            }, Logger, _document, false).Handler;
        }
    }
}
