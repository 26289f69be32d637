/*
 * Removes link styling just before print preview and restores it afterwards, so the preview shows
 * the document without link formatting. Both steps run inside a SuspendedEventsScope and end by
 * clearing the selection in the links task pane. Both handlers use the default flag, so neither
 * runs for an unsupported document.
 */
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    internal class EnableAndDisableLinksFormattingBeforePrintPreviewBehaviour : Behaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly IRalreLinWindow _window;
        private readonly ILinksStyleLogic _linksStyleLogic;
        private readonly ITaskPanesManager _taskPanes;

        public EnableAndDisableLinksFormattingBeforePrintPreviewBehaviour(IRalreLinDocument document, IRalreLinWindow window,
            ILinksStyleLogic linksStyleLogic, ITaskPanesManager taskPanes)
        {
            _document = document;
            _window = window;
            _linksStyleLogic = linksStyleLogic;
            _taskPanes = taskPanes;
        }

        public override Priority Priority => Priority.Normal;

        public override void Execute()
        {
            // The two handlers use the same flag and the same document test. Whether each one runs
            // depends on document.Supported at the moment its event fires.
            _window.BeforePrintPreview += new BehaviourEventHandler(
                () =>
                {
                    LogExecution("BeforePrint");
                    DisableFormatting();
                }, Logger, _document).Handler;

            _window.AfterPrintPreview += new BehaviourEventHandler(
                () =>
                {
                    LogExecution("AfterPrint");
                    EnableFormatting();
                }, Logger, _document).Handler;
        }

        private void DisableFormatting()
        {
            LogExecution("BeforePrintPreview");
            using (new SuspendedEventsScope(_document))
            {
                // Both the style change and the pane update happen before the scope is disposed,
                // so both take place while document events are suspended.
                _linksStyleLogic.RemoveLinksStyle();
                ClearSelectionInLinksTaskPane();
            }
        }

        private void EnableFormatting()
        {
            LogExecution("AfterPrintPreview");
            using (new SuspendedEventsScope(_document))
            {
                _linksStyleLogic.StylizeLinks();
                ClearSelectionInLinksTaskPane();
            }
        }

        private void ClearSelectionInLinksTaskPane()
        {
            var viewModel = _taskPanes.GetViewModel<LinksTaskPaneViewModel>();
            // The view model is used without a null check; if it throws, the exception is handled
            // by TryExecute after the styling has already changed.
            viewModel.ChangeSelectedLink(null, false);
        }
    }
}
