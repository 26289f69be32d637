/*
 * Code-behind for the ambiguous links window. Its only logic handles wheel scrolling on the list
 * by shifting the first ScrollViewer found among the list's visual children.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RalreLin.UI.Extensions;
using RalreLin.Word;

namespace RalreLin.UI.Links
{
    public partial class AmbiguousLinksView : ViewBase
    {
        public AmbiguousLinksView(IApplication application, IRalreLinWindow window, IAmbiguousLinksViewModel viewModel) : base(application, window, viewModel)
        {
            InitializeComponent();
        }

        private void AmbiguousLinksListView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = AmbiguousLinksListView.FindVisualChildren<ScrollViewer>().FirstOrDefault();
            // If no ScrollViewer is found, the event is left unhandled and the default wheel
            // behaviour applies.
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }
    }
}
