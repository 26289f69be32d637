/*
 * Finds, shows, hides and removes the add-in's custom task panes for each Word window. Lookups
 * scan _addin.AddinTaskPanes for panes attached to a window. Each pane's content must be a
 * TaskPaneHost whose child has a data context of the requested view model type, and the first
 * match wins. When no window is passed, the application's current window is fetched and disposed
 * after the lookup, while a window the caller passes is never disposed. Removal disposes the view,
 * deletes the Office pane, disposes its wrapper and drops the entry from the collection's private
 * inner list.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using RalreLin.Addin.TaskPanes;
using RalreLin.Common;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using log4net;
using RalreLin.Word;
using RalreLin.Word.Extensions;
using NetOffice.OfficeApi.Tools;
using WordApi = NetOffice.WordApi;

namespace RalreLin.UI.TaskPanes
{
    public class TaskPanesManager : ITaskPanesManager
    {
        /// <summary>
        /// Static so TaskPanesFactory can log through it as well.
        /// </summary>
        public static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof (WordApi.TaskPanes));

        private readonly IAddin _addin;
        private readonly IApplication _wordApplication;
        private readonly IStatisticsService _statisticsService;

        public TaskPanesManager(IAddin addin, IApplication wordApplication, IStatisticsService statisticsService)
        {
            _addin = addin;
            _wordApplication = wordApplication;
            _statisticsService = statisticsService;
        }

        /// <summary>
        /// Returns default(T), which is null for a reference type, when no pane on the window has a
        /// view model of type T.
        /// </summary>
        public T GetViewModel<T>(WordApi.Window window = null) where T : ITaskPaneViewModelBase
        {
            T viewModel;
            TaskPaneInfo taskPaneInfo;
            GetData(out viewModel, out taskPaneInfo, window);
            return viewModel;
        }

        /// <summary>
        /// Looks only at the current window and reads the Visible flag of the TaskPaneInfo that
        /// GetData found.
        /// </summary>
        public bool IsVisible<T>() where T : ITaskPaneViewModelBase
        {
            T viewModel;
            TaskPaneInfo taskPaneInfo;
            GetData(out viewModel, out taskPaneInfo, null);
            return taskPaneInfo.Visible;
        }

        /// <summary>
        /// Show and Hide are called without a window, so both branches act on the current window.
        /// </summary>
        public void Toggle<T>() where T : ITaskPaneViewModelBase
        {
            T viewModel;
            TaskPaneInfo taskPaneInfo;
            GetData(out viewModel, out taskPaneInfo, null);

            if (IsVisible<T>())
            {
                Hide<T>();
            }
            else
            {
                Show<T>();
            }
        }

        /// <summary>
        /// GetHost throws InvalidOperationException when no host matches, while GetData only logs.
        /// CanShowView is checked before anything changes, so a veto skips the statistics call, the
        /// layout and the visibility change.
        /// </summary>
        public void Show<T>(WordApi.Window window = null) where T : ITaskPaneViewModelBase
        {
            T viewModel;
            TaskPaneInfo taskPaneInfo;
            GetData(out viewModel, out taskPaneInfo, window);
            TaskPaneHost host;
            GetHost<T>(out host, window);

            if (!viewModel.CanShowView)
            {
                return;
            }

            // A page view is recorded only for a pane that is actually shown, keyed by its title.
            _statisticsService.PageView(taskPaneInfo.Title);

            // Runs on every show, so dock position and size are reset from the host class's
            // attribute each time.
            ApplyAppearanceAttributes(host.GetType(), taskPaneInfo);

            taskPaneInfo.Visible = true;
            // The view model is notified only after the pane's Visible flag has changed.
            viewModel.IsVisibleChanged();
        }

        /// <summary>
        /// Unlike Show, hiding does not consult CanShowView.
        /// </summary>
        public void Hide<T>(WordApi.Window window = null) where T : ITaskPaneViewModelBase
        {
            T viewModel;
            TaskPaneInfo taskPaneInfo;
            GetData(out viewModel, out taskPaneInfo, window);

            taskPaneInfo.Visible = false;
            viewModel.IsVisibleChanged();
        }

        /// <summary>
        /// Hides T's pane in every window of the document shown in the given window. For example, a
        /// document open in two windows has both panes hidden. An exception is logged and ends the
        /// loop without being rethrown.
        /// </summary>
        public void HideAll<T>(WordApi.Window window = null) where T : ITaskPaneViewModelBase
        {
            var windowPassed = window != null;
            if (!windowPassed)
            {
                window = _wordApplication.Window;
            }

            try
            {
                var windows = window.Document.Windows;
                foreach (WordApi.Window documentWindow in windows)
                {
                    T viewModel;
                    TaskPaneInfo taskPaneInfo;
                    GetData(out viewModel, out taskPaneInfo, documentWindow);

                    taskPaneInfo.Visible = false;
                    viewModel.IsVisibleChanged();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message + Environment.NewLine + exception.StackTrace);
            }
            finally
            {
                if (!windowPassed)
                {
                    window.Dispose();
                }
            }
        }

        /// <summary>
        /// The first pass looks for a visible pane whose title starts with "Developer" and marks
        /// any pane whose properties throw. If no developer pane is visible, the method returns and
        /// removes nothing, not even panes marked in that pass. Otherwise every pane on the
        /// developer pane's window is removed, including that pane itself.
        /// </summary>
        public void RemoveInvalidTaskPanesHACK()
        {
            // find a visible developer task pane - it shouldn't be visible
            // when it is - remove all task panes attached to its window
            var taskPanesToRemove = new System.Collections.Generic.List<TaskPaneInfo>();
            object devConsoleWindow = null;
            foreach (var taskPane in _addin.AddinTaskPanes)
            {
                try
                {
                    if (taskPane.Title.StartsWith("Developer") && taskPane.Visible)
                    {
                        Logger.Debug("Error occured! Developer console shouldn't be visible");
                        devConsoleWindow = taskPane.Pane.Window;
                        break;
                    }
                }
                catch (Exception exception)
                {
                    Logger.DebugFormat("RemoveInvalidTaskPanesHACK: >> exception was thrown ({0} - {1}), marking as invalid 1.", exception.GetType().Name, exception.Message);
                    taskPanesToRemove.Add(taskPane);
                    continue;
                }
            }
            if (devConsoleWindow == null)
            {
                return;
            }

            foreach (var taskPane in _addin.AddinTaskPanes)
            {
                try
                {
                    // Window handles are compared rather than the window wrappers.
                    if (((WordApi.Window)taskPane.Pane.Window).Hwnd == ((WordApi.Window)devConsoleWindow).Hwnd)
                    {
                        Logger.Debug("Found pane with wrong Window attached.");
                        taskPanesToRemove.Add(taskPane);
                        continue;
                    }
                }
                catch (Exception exception)
                {
                    Logger.DebugFormat("RemoveInvalidTaskPanesHACK: >> exception was thrown ({0} - {1}), marking as invalid 2.", exception.GetType().Name, exception.Message);
                    taskPanesToRemove.Add(taskPane);
                    continue;
                }
            }

            RemoveTaskPanes(taskPanesToRemove);
        }

        /// <summary>
        /// Removes panes whose Window is null and panes whose Window cannot be read without an
        /// exception.
        /// </summary>
        public void RemoveInvalidTaskPanes()
        {
            // Get task panes that don't have window assigned and remove them
            var taskPanesToRemove = new System.Collections.Generic.List<TaskPaneInfo>();
            foreach (var taskPane in _addin.AddinTaskPanes)
            {
                try
                {
                    if (taskPane.Pane.Window == null)
                    {
                        Logger.Debug("RemoveInvalidTaskPanes: >>> window null or different, marking as invalid.");
                        taskPanesToRemove.Add(taskPane);
                    }
                }
                catch (Exception exception)
                {
                    Logger.DebugFormat("RemoveInvalidTaskPanes: >> exception was thrown ({0} - {1}), marking as invalid.", exception.GetType().Name, exception.Message);
                    taskPanesToRemove.Add(taskPane);
                    continue;
                }
            }

            RemoveTaskPanes(taskPanesToRemove);
        }

        /// <summary>
        /// When Word has no windows open, the result is true. Otherwise the result is true only if
        /// some pane on the window hosts a TaskPaneHost.
        /// </summary>
        public bool ContainsTaskPanes(WordApi.Window window = null)
        {
            // The using block releases the Windows collection wrapper once it has been counted.
            using (var windows = _wordApplication.Word.Windows)
            {
                if (windows.Count == 0)
                {
                    Logger.Debug("TaskPaneManager.ContainsTaskPanes windows.Count == 0");
                    return true;
                }
            }

            window = window ?? _wordApplication.Window;
            return _addin.AddinTaskPanes.Any(t => (WordApi.Window)t.Pane.Window == window && t.Pane.ContentControl is TaskPaneHost);
        }

        /// <summary>
        /// Exceptions thrown while enumerating panes are logged and swallowed. The outputs then
        /// keep their reset values, and callers receive the same result as when no pane matched.
        /// </summary>
        private void GetData<T>(out T viewModel, out TaskPaneInfo taskPaneInfo, WordApi.Window window) where T : ITaskPaneViewModelBase
        {
            var windowPassed = window != null;
            if (!windowPassed)
            {
                window = _wordApplication.Window;
            }

            // The outputs are reset first, so a search that finds nothing returns default(T) and
            // null.
            viewModel = default(T);
            taskPaneInfo = null;

            try
            {
                foreach (var taskPane in _addin.AddinTaskPanes.Where(p => (WordApi.Window)p.Pane.Window == window))
                {
                    var taskPaneHost = taskPane.Pane.ContentControl as TaskPaneHost;
                    if (taskPaneHost == null)
                    {
                        continue;
                    }

                    var userControl = taskPaneHost.Child;
                    // Matching is by the data context's runtime type against T. A view model that
                    // implements several requested interfaces matches whichever of its panes comes
                    // first.
                    if (!(userControl.DataContext is T))
                    {
                        continue;
                    }

                    viewModel = ((T) userControl.DataContext);
                    taskPaneInfo = taskPane;
                    break;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("TaskPanesManager.GetData Exception: {0} \r\n {1}", e.Message, e.StackTrace);
            }
            finally
            {
                if (!windowPassed)
                {
                    window.Dispose();
                }
            }

            // A missing pane is only logged here. Callers such as IsVisible and Hide go on to use
            // the returned values.
            if ((viewModel == null) || (taskPaneInfo == null))
            {
                Logger.ErrorFormat("Pane for {0} was not found.", typeof(T).Name);
            }
        }

        /// <summary>
        /// Uses the same search as GetData but returns the host control. It throws when nothing
        /// matches, so Show needs a matching pane on the window.
        /// </summary>
        private void GetHost<T>(out TaskPaneHost taskPaneHost, WordApi.Window window) where T : ITaskPaneViewModelBase
        {
            var windowPassed = window != null;
            if (!windowPassed)
            {
                window = _wordApplication.Window;
            }

            taskPaneHost = null;

            try
            {
                foreach (var taskPane in _addin.AddinTaskPanes.Where(p => (WordApi.Window)p.Pane.Window == window))
                {
                    var host = taskPane.Pane.ContentControl as TaskPaneHost;
                    if (host == null)
                    {
                        continue;
                    }

                    var userControl = host.Child;
                    if (!(userControl.DataContext is T))
                    {
                        continue;
                    }

                    taskPaneHost = host;
                    break;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("TaskPanesManager.GetHost Exception: {0} \r\n {1}", e.Message, e.StackTrace);
            }
            finally
            {
                if (!windowPassed)
                {
                    window.Dispose();
                }
            }

            if (taskPaneHost == null)
            {
                throw new InvalidOperationException("Pane or viewmodel not found.");
            }
        }

        /// <summary>
        /// Each entry is handled on its own. A failure in one entry is logged and does not stop the
        /// others.
        /// </summary>
        private void RemoveTaskPanes(System.Collections.Generic.List<TaskPaneInfo> taskPanes)
        {
            // Entries are removed through the collection's non-public InnerList property. No
            // public removal call is used here.
            var innerList = typeof(CustomTaskPaneCollection).GetProperty("InnerList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_addin.AddinTaskPanes, null) as System.Collections.Generic.List<TaskPaneInfo>;
            foreach (var taskPane in taskPanes)
            {
                try
                {
                    var taskPaneHost = taskPane.Pane.ContentControl as TaskPaneHost;
                    var taskPaneView = taskPaneHost.Child as TaskPaneViewBase;
                    // Disposing the view raises Disposed, which ends messenger registrations made
                    // with unregisterOnChildClose false. This happens before the Office pane is
                    // deleted.
                    taskPaneView.Dispose();
                    taskPane.Pane.Delete();
                }
                catch
                {
                    Logger.DebugFormat("RemoveTaskPanes: >> exception thrown, ignoring.");
                }
                finally
                {
                    // Runs even when disposing or deleting threw, so a broken pane, or an entry
                    // whose pane was never created, still leaves the collection.
                    taskPane.Pane?.Dispose();
                    innerList.Remove(taskPane);
                }
            }
        }

        /// <summary>
        /// Without a CustomTaskPane attribute, the pane docks on the right with no restriction and
        /// a width of 400. With the attribute, the position and restriction come from the
        /// attribute.
        /// </summary>
        private void ApplyAppearanceAttributes(Type type, TaskPaneInfo taskPaneInfo)
        {
            try
            {
                var paneAttr =
                    type.GetCustomAttributes(typeof(CustomTaskPaneAttribute), false).FirstOrDefault() as CustomTaskPaneAttribute;

                if (paneAttr == null)
                {
                    taskPaneInfo.DockPosition = NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionRight;
                    taskPaneInfo.DockPositionRestrict = NetOffice.OfficeApi.Enums.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
                    taskPaneInfo.Width = 400; // default value
                }
                else
                {
                    taskPaneInfo.DockPosition = paneAttr.Position;
                    taskPaneInfo.DockPositionRestrict = paneAttr.PositionRestrict;

                    // apply width only if defined and if are on left, right or floating position; if top/bottom, width isn't applied
                    if (paneAttr.Position != NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionTop
                        && paneAttr.Position != NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionBottom
                        || paneAttr.Position == NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionFloating)
                    {
                        // Width is applied for left, right and floating positions. For example,
                        // Right applies the width, while Top fails the first test and skips it.
                        taskPaneInfo.Width = paneAttr.Width;
                    }

                    // apply height only if defined and if are on top, bottom or floating position; if left or right, height isn't applied
                    if (paneAttr.Position != NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionRight
                        && paneAttr.Position != NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionLeft
                        || paneAttr.Position == NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionFloating)
                    {
                        // Height is applied for top, bottom and floating positions.
                        // UpdateInfoTaskPane is docked at the top, so its height of 75 is applied
                        // and its width is not.
                        taskPaneInfo.Height = paneAttr.Height;
                    }
                }
            }
            catch (Exception e)
            {
                // A pane-restriction COM error is logged at debug level and any other error as a
                // warning. In both cases Show still goes on to make the pane visible.
                if (e.IsComPaneRestriction())
                {
                    Logger.Debug("TaskPaneManager.ApplyAppearance Attributes Can't change pane postition.");
                }
                else
                {
                    Logger.Warn("TaskPaneManager.ApplyAppearance Attributes  Can't change pane position", e);
                }
            }
        }

        /// <summary>
        /// Works on a snapshot list, so entries can be removed from the collection without
        /// iterating it at the same time.
        /// </summary>
        public void RemoveTaskPanes()
        {
            RemoveTaskPanes(_addin.AddinTaskPanes.Select(t => t).ToList());
        }

        /// <summary>
        /// Also removes any pane whose window cannot be read, since it is marked in the catch
        /// block.
        /// </summary>
        public void RemoveTaskPanes(WordApi.Window window)
        {
            var taskPanesToRemove = new System.Collections.Generic.List<TaskPaneInfo>();
            foreach (var taskPane in _addin.AddinTaskPanes)
            {
                try
                {
                    if ((WordApi.Window)taskPane.Pane.Window == window)
                    {
                        taskPanesToRemove.Add(taskPane);
                    }
                }
                catch (Exception exception)
                {
                    Logger.DebugFormat("RemoveTaskPanes: >> exception was thrown ({0} - {1}), marking as invalid.", exception.GetType().Name, exception.Message);
                    taskPanesToRemove.Add(taskPane);
                    continue;
                }
            }

            RemoveTaskPanes(taskPanesToRemove);
        }
    }
}
