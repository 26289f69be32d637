/*
 * Contract for a sample task pane view model with settable debug and info text and a command that
 * clears the log.
 */
using GalaSoft.MvvmLight.Command;

namespace RalreLin.UI.TaskPanes.Sample
{
    public interface ISampleTaskPaneViewModel : ITaskPaneViewModelBase
    {
        string DebugText { get; set; }
        string InfoText { get; set; }
        RelayCommand ClearLogCommand { get; }
    }
}
