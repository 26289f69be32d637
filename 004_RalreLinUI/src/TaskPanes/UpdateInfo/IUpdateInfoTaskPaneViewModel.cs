/*
 * Contract for a task pane view model exposing read-only update text, a settable CurrentVersion
 * string, and a download command.
 */
using GalaSoft.MvvmLight.Command;

namespace RalreLin.UI.TaskPanes.UpdateInfo
{
    public interface IUpdateInfoTaskPaneViewModel : ITaskPaneViewModelBase
    {
        RelayCommand DownloadUpdateCommand { get; }
        string UpdateInfoText { get; }
        string CurrentVersion { get; set; }
    }
}
