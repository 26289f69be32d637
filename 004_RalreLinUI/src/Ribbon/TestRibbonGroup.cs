/*
 * Holds developer and diagnostic ribbon commands. GroupVisible always returns false, which hides
 * the group. The commands show the templates folder from the registry, toggle a sample task pane
 * and throw a test exception. OnLogOut clears the authentication context through the authenticated
 * invoker, saves the settings and raises a change so listeners re-read their state.
 */
using System;
using System.Windows;
using Autofac;
using RalreLin.Common;
using RalreLin.Common.Authentication;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Sample;
using RalreLin.UI.Utils;
using RalreLin.Word;
using NetOffice.OfficeApi;

namespace RalreLin.UI.Ribbon
{
    public class TestRibbonGroup : RibbonGroup
    {
        private readonly ITaskPanesManager _taskPanes;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;
        private readonly IApplication _wordApplication;

        public bool GroupVisible => false;

        public TestRibbonGroup(ITaskPanesManager taskPanes, IAuthenticationContext authenticationContext, IAuthenticatedInvoker authenticatedInvoker, IComponentContext context, IApplication wordApplication)
        {
            _taskPanes = taskPanes;
            _authenticationContext = authenticationContext;
            _authenticatedInvoker = authenticatedInvoker;
            _wordApplication = wordApplication;
        }

        public void CurrentDirectory(IRibbonControl control)
        {
            string folderPath = Common.Helpers.RegistryHelper.DocumentsTemplatesDirectory();
            // Shows the value as read from the registry, even if it is empty.
            MessageBox.Show(folderPath);
        }

        public void OnShowDeveloperConsole(IRibbonControl control)
        {
            // Toggle shows the sample pane when hidden and hides it when shown.
            _taskPanes.Toggle<SampleTaskPaneViewModel>();
        }

        public void OnThrowException(IRibbonControl control)
        {
            // Throws on purpose and catches nothing, so the exception goes to whatever handles
            // unhandled ribbon callbacks.
            throw new Exception("Test");
        }

        /// <summary>
        /// Marked so that logging out is allowed without an authenticated session.
        /// </summary>
        [Unauthenticated]
        public void OnLogOut(IRibbonControl control)
        {
            _authenticatedInvoker.Invoke(
                () => { _authenticationContext.Clear(); }, null, 3);

            // The settings are saved after the context is cleared, so the stored state reflects
            // the logout.
            Common.Properties.Settings.Default.Save();

            // Raised last, so every authorization-dependent check is re-read after logout.
            RaisePropertyChanged();
        }
    }
}
