using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalreLin.Addin.TaskPanes;
using OfficeApi = NetOffice.OfficeApi;
using WordApi = NetOffice.WordApi;

namespace RalreLin.UI.TaskPanes
{
    /// <summary>
    /// Creates the add-in's custom task panes for one Word window, one pane per TaskPaneHost
    /// subclass found in its assembly.
    /// </summary>
    public class TaskPanesFactory
    {
        /// <summary>
        /// Throws ArgumentNullException when taskPaneFactory is null. Types that already have a
        /// pane on activeWindow are skipped, so a repeated call for the same window creates nothing
        /// new.
        /// </summary>
        public static void Create(OfficeApi.ICTPFactory taskPaneFactory, WordApi.Window activeWindow, OfficeApi.Tools.CustomTaskPaneCollection taskPanes, List<WordApi.Tools.ITaskPane> taskPaneInstances)
        {
            TaskPanesManager.Logger.Debug("TaskPanesFactory.Create: begin.");

            if (taskPaneFactory == null)
            {
                TaskPanesManager.Logger.Debug("TaskPanesFactory.Create: taskPaneFactory == null");
                throw new ArgumentNullException("taskPaneFactory");
            }

            // type, title
            var taskPaneTypes = LookupTypes();
            // Collection entries are added first and CreateCTP then fills in their Pane, so only
            // entries created in this call get a new Office pane.
            var newTaskPanes = AddToCollection(taskPaneTypes, taskPanes, activeWindow);
            CreateCTP(newTaskPanes, taskPaneFactory, activeWindow, taskPanes);

            TaskPanesManager.Logger.Debug("TaskPanesFactory.Create: end.");
        }

        /// <summary>
        /// Pairs each TaskPaneHost subclass with its title, taken from a static Title property or,
        /// if the type has none, from the type name.
        /// </summary>
        private static List<Tuple<Type, string>> LookupTypes()
        {
            var assembly = Assembly.GetAssembly(typeof(TaskPaneHost));
            var taskPaneTypes = assembly
                .GetTypes()
                .Where(t => t.IsSubclassOf(typeof(TaskPaneHost)));

            var typesWithTitles = new List<Tuple<Type, string>>();
            foreach (var type in taskPaneTypes)
            {
                var titleProperty = type.GetProperty("Title");
                // GetValue with a null target only works for a static property, so a host's Title
                // must stay static.
                var title = titleProperty != null ? (string) titleProperty.GetValue(null, null) : type.Name;
                typesWithTitles.Add(Tuple.Create(type, title));
            }

            return typesWithTitles;
        }

        /// <summary>
        /// Returns only the entries added here; existing panes for the window are left untouched.
        /// </summary>
        private static List<OfficeApi.Tools.TaskPaneInfo> AddToCollection(List<Tuple<Type, string>> taskPaneTypes, OfficeApi.Tools.CustomTaskPaneCollection taskPanes, WordApi.Window activeWindow)
        {
            var newTaskPaneInfos = new List<OfficeApi.Tools.TaskPaneInfo>();
            foreach (var taskPaneType in taskPaneTypes)
            {
                // skip this type if a pane of it already exists for the active window
                if (taskPanes.Any(t => t.Type == taskPaneType.Item1 && t.Pane != null && (WordApi.Window)t.Pane.Window == activeWindow))
                {
                    TaskPanesManager.Logger.DebugFormat("TaskPanesFactory.AddToCollection: >>> pane found, skipping.");
                    continue;
                }

                // add CustomTaskPane to collection
                var customTaskPane = taskPanes.Add(taskPaneType.Item1, taskPaneType.Item2);
                customTaskPane.Title = taskPaneType.Item2;
                newTaskPaneInfos.Add(customTaskPane);
            }

            return newTaskPaneInfos;
        }

        private static void CreateCTP(List<OfficeApi.Tools.TaskPaneInfo> taskPaneInfos, OfficeApi.ICTPFactory taskPaneFactory, WordApi.Window window, OfficeApi.Tools.CustomTaskPaneCollection taskPanes)
        {
            TaskPanesManager.Logger.DebugFormat("TaskPanesFactory.CreateCTP: > begin, creating {0} custom task panes.", taskPaneInfos.Count);
            foreach (var taskPaneInfo in taskPaneInfos)
            {
                // create CustomTaskPane
                var progId = "RalreLin." + taskPaneInfo.Type.FullName.Split('.').Last();
                // The ProgId is "RalreLin." plus the simple class name, e.g.
                // RalreLin.UI.TaskPanes.UpdateInfo.UpdateInfoTaskPane gives
                // "RalreLin.UpdateInfoTaskPane", so it must match the ProgId attribute on the
                // host class.
                var customTaskPane = taskPaneFactory.CreateCTP(progId, taskPaneInfo.Title) as OfficeApi.CustomTaskPane;

                // Runs before taskPaneInfo.Pane is set, so the new entry, whose Pane is still
                // null, is excluded from the source lookup.
                AttachSameViewModelToAllDocumentPanes(customTaskPane, window, taskPanes);

                taskPaneInfo.Pane = customTaskPane;
                taskPaneInfo.AssignEvents();
                // Panes are created hidden and the width is set once here; TaskPanesManager.Show
                // makes them visible.
                taskPaneInfo.IsLoaded = true;
                // install width
                customTaskPane.Width = taskPaneInfo.Width;
                // Hide
                customTaskPane.Visible = false;
            }
            TaskPanesManager.Logger.Debug("TaskPanesFactory.CreateCTP: > end.");
        }

        /// <summary>
        /// Gives a new pane the same view model as the pane of the same host type on the document's
        /// first window, so all windows of one document share pane state. Does nothing for a hidden
        /// window or a document with a single window.
        /// </summary>
        private static void AttachSameViewModelToAllDocumentPanes(OfficeApi._CustomTaskPane taskPane, WordApi.Window window, OfficeApi.Tools.CustomTaskPaneCollection taskPanes)
        {
            if (!window.Visible) // it doesn't make sense to attach view model to invisible window since its contents has been synchronized to current state already
            {
                return;
            }

            var windows = window.Document.Windows;
            if (windows.Count < 2)
            {
                return; // there is one window in document, this is it, so don't attach anything, do nothing
            }

            // there is at least one window with open task panes
            var sourceWindow = windows.First();

            // Matches by the runtime type of the content control, i.e. the same TaskPaneHost
            // subclass. Nothing is attached if the first window has no such pane.
            var sourceTaskPaneCollectionPane = taskPanes.FirstOrDefault(t => t.Pane != null && (WordApi.Window)t.Pane.Window == sourceWindow && t.Pane.ContentControl.GetType() == taskPane.ContentControl.GetType());
            if (sourceTaskPaneCollectionPane == null)
            {
                return;
            }

            var sourcePaneContentControl = sourceTaskPaneCollectionPane.Pane.ContentControl as TaskPaneHost;
            var destinationPaneContentControl = taskPane.ContentControl as TaskPaneHost;
            // The same view-model object is now the DataContext of both views, so changes show in
            // every window of the document.
            destinationPaneContentControl.Child.DataContext = sourcePaneContentControl.Child.DataContext;
        }
    }
}
