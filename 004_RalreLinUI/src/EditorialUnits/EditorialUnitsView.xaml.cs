/*
 * Code-behind for the editorial unit picker, which shows a recent-units list and a full list. It
 * keeps a selection in at most one of the two lists, and it scrolls the outer viewer manually on
 * mouse wheel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using RalreLin.UI.Extensions;
using RalreLin.Word;

namespace RalreLin.UI.EditorialUnits
{
    public partial class EditorialUnitsView : ViewBase
    {
        public EditorialUnitsView(IApplication application, IRalreLinWindow window, IEditorialUnitsViewModel viewModel) : base(application, window, viewModel)
        {
            InitializeComponent();
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView) sender;

            if (listView.SelectedItem != null)
            {
                // A selection in the recent list moves the outer ScrollViewer to the top rather
                // than scrolling the item into view.
                if(listView == RecentEditorialUnitsList)
                {
                    ScrollViewer.ScrollToTop();
                }
                else
                {
                    listView.ScrollIntoView(listView.SelectedItem);
                }
            }
            // This runs even when the selection was cleared, so any selection change in one list
            // clears the other list's selection.
            if(listView == RecentEditorialUnitsList)
            {
                // The handler is detached while the other list is cleared. Otherwise that clearing
                // would re-enter this handler and clear the first list in turn.
                EditorialUnitsList.SelectionChanged -= ListView_OnSelectionChanged;
                EditorialUnitsList.SelectedItem = null;
                EditorialUnitsList.SelectionChanged += ListView_OnSelectionChanged;
            }
            else
            {
                RecentEditorialUnitsList.SelectionChanged -= ListView_OnSelectionChanged;
                RecentEditorialUnitsList.SelectedItem = null;
                RecentEditorialUnitsList.SelectionChanged += ListView_OnSelectionChanged;
            }
            e.Handled = true;
        }

        private void ScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer) sender;

            // Subtracting Delta turns a wheel roll away from the user into an upward scroll.
            // Handling the event stops the inner lists from scrolling as well.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
