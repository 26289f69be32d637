/*
 * COM-registered host for the update-info pane, docked at the top with height 75 and a fixed
 * position.
 */
using Autofac;
using RalreLin.Addin.TaskPanes;
using RalreLin.Common;
using RalreLin.UI.Properties;
using RalreLin.UI.TaskPanes.UpdateInfo;
using NetOffice.OfficeApi.Enums;
using System.Runtime.InteropServices;

namespace RalreLin.UI.TaskPanes.UpdateInfo
{
    /// <summary>
    /// UpdateInfo task pane control.
    /// </summary>
    [ComVisible(true)]
    [ProgId("RalreLin.UpdateInfoTaskPane")]
    [Guid("4DA73E28-7D66-4FA3-BFC0-4F3AC2ACB61A")]
    [CustomTaskPane(Position = MsoCTPDockPosition.msoCTPDockPositionTop, PositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange, Height = 75)]
    public class UpdateInfoTaskPane : TaskPaneHost
    {
        /// <summary>
        /// Resolves its view model from the global container and wraps it in a new view.
        /// </summary>
        public UpdateInfoTaskPane()
            : base(new UpdateInfoTaskPaneView(Global.Container, Global.Container.Resolve<IUpdateInfoTaskPaneViewModel>()))
        {
        }

        /// <summary>
        /// TaskPanesFactory reads this static property by reflection to title the pane.
        /// </summary>
        public static string Title => Resources.UpdateInfoTaskPane_Title;
    }
}
