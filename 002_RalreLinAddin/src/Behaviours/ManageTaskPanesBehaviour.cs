/*
 * Keeps custom task panes in step with Word documents and windows. Execute routes the four
 * document events and window activation into one handler. That handler first prunes invalid panes,
 * then creates a pane set for the given document's active window unless that window already has
 * one. Creation needs the add-in's pane factory, so until the add-in has one nothing happens at
 * all, not even pruning. Every exception in the handler is logged and swallowed.
 */
using RalreLin.Common;
using RalreLin.UI.TaskPanes;
using RalreLin.Word;
using NetOffice.WordApi;
using System;
using Document = NetOffice.WordApi.Document;

namespace RalreLin.Addin.Behaviours
{
    class ManageTaskPanesBehaviour : Behaviour
    {
        private readonly IAddin _addin;
        private readonly IRalreLinDocument _document;
        private readonly IRalreLinWindow _window;
        private readonly ITaskPanesManager _taskPanes;

        public override Priority Priority => Priority.Highest;

        public ManageTaskPanesBehaviour(IAddin addin, IRalreLinDocument document, IRalreLinWindow window, ITaskPanesManager taskPanes)
        {
            _addin = addin;
            _document = document;
            _window = window;
            _taskPanes = taskPanes;
        }

        public override void Execute()
        {
            _document.DocumentCreated += CreateAndRemoveTaskPanes;
            _document.DocumentOpened += CreateAndRemoveTaskPanes;
            _document.DocumentChanged += CreateAndRemoveTaskPanes;
            _document.DocumentClosed += CreateAndRemoveTaskPanes;

            // Activation supplies a window rather than a document, so the window's document is
            // passed on and the same per-document path is reused.
            _window.WindowActivated += window =>
                CreateAndRemoveTaskPanes(window.Document);
        }

        private bool? RemoveTaskPanes(Document doc)
        {
            try
            {
                _taskPanes.RemoveTaskPanes(doc.ActiveWindow);
            }
            catch (ObjectDisposedException e)
            {
                TaskPanesManager.Logger.Error(e);
            }

            return false;
        }

        private void CreateAndRemoveTaskPanes(Document doc)
        {
            try
            {
                if (_addin.AddinCtpFactory == null)
                {
                    TaskPanesManager.Logger.Debug("CreateAndRemoveTaskPanes _addin.AddinCtpFactory == null");

                    return;
                }

                TaskPanesManager.Logger.DebugFormat("Addin.CreateTaskPane: document null: {0}.", doc == null ? "Y" : "N");

                // Pruning runs before the null-document check, so an event that arrives with no
                // document still clears panes left behind.
                _taskPanes.RemoveInvalidTaskPanesHACK();
                _taskPanes.RemoveInvalidTaskPanes();

                if (doc == null)
                {
                    TaskPanesManager.Logger.Debug("CreateAndRemoveTaskPanes doc == null");

                    return;
                }

                var window = doc.ActiveWindow;

                if (window == null)
                {
                    TaskPanesManager.Logger.Debug("CreateAndRemoveTaskPanes window == null");

                    return;
                }

                TaskPanesManager.Logger.Debug($"CreateAndRemoveTaskPanes window.Caption: {window.Caption}");

                // Several of the subscribed events can reach the same window, so an existing pane
                // set is kept rather than created a second time.
                if (_taskPanes.ContainsTaskPanes(window))
                {
                    TaskPanesManager.Logger.Debug("Addin.CreateTaskPane: panes already exist.");
                    
                    return;
                }

                TaskPanesFactory.Create(
                    _addin.AddinCtpFactory,
                    window,
                    _addin.AddinTaskPanes,
                    _addin.AddinTaskPaneInstances);

                TaskPanesManager.Logger.Debug("Addin.CreateTaskPane: panes created successfully.");
            }
            catch (Exception e)
            {
                TaskPanesManager.Logger.Error(e);
            }
        }

    }
}
