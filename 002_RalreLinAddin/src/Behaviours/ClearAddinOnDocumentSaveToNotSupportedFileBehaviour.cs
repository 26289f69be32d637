/*
 * After every save, removes all links from the current document and hides its links task pane when
 * the document is now unsupported or protected. The changes are made inside a SuspendedEventsScope
 * on the document.
 */
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.Word;
using RalreLin.Word.Extensions;
using RalreLin.Word.Utils;
using NetOffice.WordApi;
using NetOffice.WordApi.Api;

namespace RalreLin.Addin.Behaviours
{
    internal class ClearAddinOnDocumentSaveToNotSupportedFileBehaviour : AfterSaveBehaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly ITaskPanesManager _taskPanes;

        public ClearAddinOnDocumentSaveToNotSupportedFileBehaviour(IRalreLinDocument document, ITaskPanesManager taskPanes)
        {
            _document = document;
            _taskPanes = taskPanes;
        }

        public override Priority Priority => Priority.High;

        public override void Execute()
        {
            // The flag must be true here, because the unsupported case this handler deals with is
            // the one the default would skip.
            _document.DocumentSaved += new BehaviourEventHandler<Document, bool, bool>(
                (doc, saved, firstSave) =>
                {
                    LogExecution(nameof(_document.DocumentSaved));
                    using (new SuspendedEventsScope(_document))
                    {
                        if (!_document.Supported || _document.IsProtected)
                        {
                            _document.CurrentDocument.RemoveAllLinks();
                            // Uses the window of the saved document passed to the event, not the
                            // application's active window.
                            _taskPanes.HideAll<LinksTaskPaneViewModel>(doc.ActiveWindow);
                        }
                    }
                }, Logger, _document, true).Handler;
        }
    }
}
