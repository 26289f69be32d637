using System;
using NetOffice.OfficeApi.Enums;

namespace RalreLin.Addin.TaskPanes
{
    /// <summary>
    /// Dock position and size of a task pane host; TaskPanesManager applies them when it shows
    /// the pane.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomTaskPaneAttribute : Attribute
    {
        public MsoCTPDockPosition Position { get; set; }

        public MsoCTPDockPositionRestrict PositionRestrict { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
