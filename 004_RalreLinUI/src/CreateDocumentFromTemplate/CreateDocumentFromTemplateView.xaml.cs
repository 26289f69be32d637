/*
 * Code-behind for the template picker window. It sets the view model as the data context and
 * registers for open-window messages. It also keeps the selected template scrolled into view and
 * replaces the default wheel scrolling with a direct offset shift.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Autofac;
using RalreLin.UI.Messages;
using RalreLin.Word;

namespace RalreLin.UI.CreateDocumentFromTemplate
{
    public partial class CreateDocumentFromTemplateView : ViewBase
    {
        public CreateDocumentFromTemplateView(IComponentContext context, IApplication application, IRalreLinWindow window, ICreateDocumentFromTemplateViewModel viewModel) : base(context, application, window, viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            RegisterOpenWindowMessage(true);
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView) sender;

            if (listView.SelectedItem != null)
            {
                listView.ScrollIntoView(listView.SelectedItem);
            }
        }

        private void ScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer) sender;

            // Delta is positive when the wheel rolls away from the user, so subtracting it scrolls
            // up. Marking the event handled stops inner controls from scrolling a second time.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
