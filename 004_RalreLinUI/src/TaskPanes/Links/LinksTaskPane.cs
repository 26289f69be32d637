/*
 * Hosts the links view as a COM-visible Office custom task pane, docked on the left at a width of
 * 400, which users can't re-dock. The view gets the global Autofac container plus a view model
 * resolved from it, and the pane title comes from resources.
 */
namespace RalreLin.UI.TaskPanes.Links
{
    using Addin.TaskPanes;
    using Autofac;
    using Common;
    using Common.Logging;
    using log4net;
    using NetOffice.OfficeApi.Enums;
    using System;
    using System.Runtime.InteropServices;
    using Properties;
    using Utils;
    using Word;

    [ComVisible(true)]
    [ProgId("RalreLin.LinksTaskPane")]
    [Guid("f4fe55b2-4965-4d2b-a3b3-e2b4cfeb86f2")]
    [CustomTaskPane(Position = MsoCTPDockPosition.msoCTPDockPositionLeft,
        PositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange, Width = 400)]
    public class LinksTaskPane : TaskPaneHost
    {
        public LinksTaskPane()
            : base(new LinksTaskPaneView(Global.Container, Global.Container.Resolve<ILinksTaskPaneViewModel>()))
        {
        }

        public static string Title => Resources.LinksTaskPane_Title;
    }
}
