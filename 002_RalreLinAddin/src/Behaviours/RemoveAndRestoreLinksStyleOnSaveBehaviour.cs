/*
 * Strips link styling just before a save and restores it right after, so link formatting is not
 * written into the saved file. Both steps run inside a SuspendedEventsScope on the document, and
 * the restore also clears the links pane's selection. Both handlers use the default flag and are
 * therefore gated on Supported. If a save makes the document unsupported, the before step has run
 * but the after step does not.
 */
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    internal class RemoveAndRestoreLinksStyleOnSaveBehaviour : AfterSaveBehaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly ILinksStyleLogic _linksStyleLogic;
        private readonly ITaskPanesManager _taskPanes;

        public RemoveAndRestoreLinksStyleOnSaveBehaviour(IRalreLinDocument document,
            ILinksStyleLogic linksStyleLogic, ITaskPanesManager taskPanes)
        {
            _document = document;
            _linksStyleLogic = linksStyleLogic;
            _taskPanes = taskPanes;
        }

        public override Priority Priority => Priority.High;

        public override void Execute()
        {
            _document.DocumentBeforeSave += new BehaviourEventHandler<Document>(
                d =>
                {
                    LogExecution(nameof(_document.DocumentBeforeSave));
                    using (new SuspendedEventsScope(_document))
                    {
                        // Runs inside the scope so that changing the styles does not raise the
                        // document's own events partway through the save.
                        _linksStyleLogic.RemoveLinksStyle();
                    }
                }, Logger, _document).Handler;

            _document.DocumentSaved += new BehaviourEventHandler<Document, bool, bool>(
                (doc, saved, firstSave) =>
                {
                    LogExecution(nameof(_document.DocumentSaved));
                    using (new SuspendedEventsScope(_document))
                    {
                        _linksStyleLogic.StylizeLinks();
                        ClearSelectionInLinksTaskPane();
                    }
                }, Logger, _document).Handler;
        }

        private void ClearSelectionInLinksTaskPane()
        {
            var viewModel = _taskPanes.GetViewModel<LinksTaskPaneViewModel>();
            // The null-conditional skips the clear when no links view model is returned.
            viewModel?.ChangeSelectedLink(null, false);
        }
    }
}
