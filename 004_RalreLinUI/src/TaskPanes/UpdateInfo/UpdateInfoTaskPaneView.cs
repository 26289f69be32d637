/*
 * Loads the XAML for the update-info view after the base constructor has set the data context and
 * style.
 */
using Autofac;
using log4net;
using System;
using System.Windows;
using RalreLin.Common.Logging;

namespace RalreLin.UI.TaskPanes.UpdateInfo
{
    /// <summary>
    /// Interaction logic for UpdateInfoTaskPaneView.xaml
    /// </summary>
    public partial class UpdateInfoTaskPaneView : TaskPaneViewBase
    {
        private ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(UpdateInfoTaskPaneView));

        public UpdateInfoTaskPaneView(IComponentContext context, IUpdateInfoTaskPaneViewModel viewModel) : base(context, viewModel)
        {
            try
            {
                InitializeComponent();
                DataContext = viewModel;
            }
            catch (Exception exception)
            {
                // The error is logged and then rethrown, so the host's constructor still fails.
                Logger.Error(exception);
                throw;
            }
        }
    }
}
