/*
 * Code-behind for the links pane view: it binds the supplied view model and keeps the list visible
 * and focused as the selection changes.
 */
namespace RalreLin.UI.TaskPanes.Links
{
    using Autofac;
    using Common.Logging;
    using log4net;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public partial class LinksTaskPaneView : TaskPaneViewBase
    {
        ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(LinksTaskPaneView));
        public LinksTaskPaneView(IComponentContext context, ILinksTaskPaneViewModel viewModel)
            : base(context, viewModel)
        {
            // Load failures are logged and then rethrown, so the hosting pane still sees the
            // exception.
            try
            {
                InitializeComponent();
                DataContext = viewModel;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        private void LinksListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls only when something was selected; a pure deselection leaves AddedItems
            // empty.
            if (sender is ListView listView && e.AddedItems.Count > 0)
            {
                listView.ScrollIntoView(listView.SelectedItem);
            }
        }

        private void SelectedItem_OnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            // When a binding writes a new value back to its source, focus returns to the list.
            LinksListView.Focus();
        }
    }
}
