/*
 * Registers the "Developer console" as a COM-visible custom task pane docked at the bottom, 300
 * high, with a fixed position.
 */
namespace RalreLin.UI.TaskPanes.Sample
{
    using Addin.TaskPanes;
    using Autofac;
    using Common;
    using NetOffice.OfficeApi.Enums;
    using System.Runtime.InteropServices;
    using Utils;

    [ComVisible(true)]
    [ProgId("RalreLin.SampleTaskPane")]
    [Guid("bb7f7acc-3452-44ce-aa60-256a98510fbb")]
    [CustomTaskPane(Position = MsoCTPDockPosition.msoCTPDockPositionBottom,
        PositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange, Height = 300)]
    public class SampleTaskPane : TaskPaneHost
    {
        /// <summary>
        /// The view model is built directly here; only its authenticated invoker comes from the
        /// global container.
        /// </summary>
        public SampleTaskPane() :
            base(new SampleTaskPaneView(new SampleTaskPaneViewModel(Global.Container.Resolve<IAuthenticatedInvoker>())))
        {
        }

        public static string Title => "Developer console";
    }
}
