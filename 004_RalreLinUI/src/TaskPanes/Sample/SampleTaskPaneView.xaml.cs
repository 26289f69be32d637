/*
 * Loads the XAML layout and uses the supplied view model as its data context.
 */
namespace RalreLin.UI.TaskPanes.Sample
{
    public partial class SampleTaskPaneView : TaskPaneViewBase
    {
        public SampleTaskPaneView(ISampleTaskPaneViewModel paneViewModel) : base(paneViewModel)
        {
            InitializeComponent();
            DataContext = paneViewModel;
        }
    }
}
