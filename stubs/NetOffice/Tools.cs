// Stand-in for Word and the NetOffice wrappers (not served here): NetOffice's add-in tools - the
// COMAddin base class Word loads an add-in through, its task pane collection and the task pane
// interface. The host hands the add-in its task pane factory through CTPFactoryAvailable.
using System;
using System.Collections;
using System.Collections.Generic;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;

namespace NetOffice.WordApi.Tools
{
    public abstract class COMAddin
    {
        public CustomTaskPaneCollection TaskPanes { get; } = new CustomTaskPaneCollection();

        /// <summary>The host's task pane factory, once the host has handed it over.</summary>
        public ICTPFactory TaskPaneFactory { get; private set; }

        public List<ITaskPane> TaskPaneInstances { get; } = new List<ITaskPane>();

        /// <summary>The ribbon XML; the base add-in declares no ribbon.</summary>
        public virtual string GetCustomUI(string RibbonID)
        {
            return string.Empty;
        }

        /// <summary>Called by the host with its task pane factory.</summary>
        public void CTPFactoryAvailable(object CTPFactoryInst)
        {
            TaskPaneFactory = CTPFactoryInst as ICTPFactory;
        }
    }

    public interface ITaskPane
    {
        void OnDockPositionChanged(MsoCTPDockPosition position);
        void OnVisibleStateChanged(bool visible);
    }
}

namespace NetOffice.OfficeApi.Tools
{
    public class CustomTaskPaneCollection : IEnumerable<TaskPaneInfo>
    {
        private List<TaskPaneInfo> InnerList { get; } = new List<TaskPaneInfo>();

        public TaskPaneInfo Add(Type taskPaneType, string title)
        {
            var info = new TaskPaneInfo(taskPaneType, title);
            InnerList.Add(info);
            return info;
        }

        public IEnumerator<TaskPaneInfo> GetEnumerator() => InnerList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A task pane the add-in declares; its settings pass to the pane once it exists.</summary>
    public class TaskPaneInfo
    {
        private bool _visible;
        private int _width = 400;
        private int _height = 200;
        private MsoCTPDockPosition _dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        private MsoCTPDockPositionRestrict _dockPositionRestrict;

        internal TaskPaneInfo(Type type, string title)
        {
            Type = type;
            Title = title;
        }

        public Type Type { get; }

        public string Title { get; set; }

        public CustomTaskPane Pane { get; set; }

        public bool IsLoaded { get; set; }

        public bool Visible
        {
            get => Pane?.Visible ?? _visible;
            set => Pass(ref _visible, value, pane => pane.Visible = value);
        }

        public int Width
        {
            get => Pane?.Width ?? _width;
            set => Pass(ref _width, value, pane => pane.Width = value);
        }

        public int Height
        {
            get => Pane?.Height ?? _height;
            set => Pass(ref _height, value, pane => pane.Height = value);
        }

        public MsoCTPDockPosition DockPosition
        {
            get => Pane?.DockPosition ?? _dockPosition;
            set => Pass(ref _dockPosition, value, pane => pane.DockPosition = value);
        }

        public MsoCTPDockPositionRestrict DockPositionRestrict
        {
            get => Pane?.DockPositionRestrict ?? _dockPositionRestrict;
            set => Pass(ref _dockPositionRestrict, value, pane => pane.DockPositionRestrict = value);
        }

        /// <summary>Keeps a setting and passes it to the pane when it exists.</summary>
        private void Pass<T>(ref T field, T value, Action<CustomTaskPane> set)
        {
            field = value;
            if (Pane != null) set(Pane);
        }

        /// <summary>Passes the pane's visibility and dock changes on to its control when that is an ITaskPane.</summary>
        public void AssignEvents()
        {
            if (Pane == null)
            {
                return;
            }

            Pane.VisibleStateChangeEvent += pane => (pane.ContentControl as WordApi.Tools.ITaskPane)?.OnVisibleStateChanged(pane.Visible);
            Pane.DockPositionStateChangeEvent += pane => (pane.ContentControl as WordApi.Tools.ITaskPane)?.OnDockPositionChanged(pane.DockPosition);
        }
    }
}
