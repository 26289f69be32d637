/*
 * Code-behind for a calendar-based date picker. A double-click on any day button runs the view
 * model's save-selected-date command. The day-button handlers are attached on the calendar's
 * Loaded event, so the visual-tree search runs after the calendar has built its day buttons. A
 * preview mouse-up on the calendar releases mouse capture when a CalendarItem holds it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RalreLin.UI.Extensions;
using RalreLin.Word;

namespace RalreLin.UI.DocumentDate
{
    /// <summary>
    /// Interaction logic for DocumentDateView.xaml
    /// </summary>
    public partial class DocumentDateView : ViewBase
    {
        public DocumentDateView(IApplication application, IRalreLinWindow window, IDocumentDateViewModel documentDateViewModel) : base(application, window, documentDateViewModel)
        {
            InitializeComponent();

            DateCalendar.Loaded += (sender, args) => AttachMouseEventHandler();
            DateCalendar.PreviewMouseUp += Calendar_PreviewMouseUp;
        }

        /// <summary>
        /// Casts the DataContext to IDocumentDateViewModel and runs its command with a null
        /// parameter, so the view must be bound to that view model.
        /// </summary>
        private void Calendar_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((IDocumentDateViewModel)DataContext).SaveSelectedDateCommand.Execute(null);
        }

        private void AttachMouseEventHandler()
        {
            // Each day button found in the loaded visual tree gets the double-click handler.
            foreach (var calendarDayButton in DateCalendar.FindVisualChildren<CalendarDayButton>())
            {
                calendarDayButton.PreviewMouseDoubleClick += Calendar_PreviewMouseDoubleClick;
            }
        }

        private void Calendar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only capture held by a CalendarItem is released; capture held by any other element
            // is left unchanged.
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }
    }
}
