/*
 * Drives the update notice pane: it shows text built from the current version and passes the
 * download request to whatever action is assigned to DownloadUpdateEvent.
 */
namespace RalreLin.UI.TaskPanes.UpdateInfo
{
    using GalaSoft.MvvmLight.Command;
    using RalreLin.UI.Utils;
    using Properties;
    using System;

    public class UpdateInfoTaskPaneViewModel : TaskPaneViewModelBase, IUpdateInfoTaskPaneViewModel
    {
        public UpdateInfoTaskPaneViewModel(IAuthenticatedInvoker authenticatedInvoker) : base(authenticatedInvoker)
        {
            DownloadUpdateCommand = new RelayCommand(DownloadUpdate);
        }

        public RelayCommand DownloadUpdateCommand { get; private set; }

        private void DownloadUpdate()
        {
            // Nothing happens if no handler has been assigned.
            DownloadUpdateEvent?.Invoke();
        }

        public string UpdateInfoText => string.Format(Resources.UpdateInfoTaskPaneView_UpdateText, CurrentVersion);

        private string _currentVersion;

        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            set
            {
                _currentVersion = value;
                RaisePropertyChanged(() => CurrentVersion);
                // UpdateInfoText is computed from CurrentVersion, so it is re-announced whenever
                // the version changes.
                RaisePropertyChanged(() => UpdateInfoText);
            }
        }

        public Action DownloadUpdateEvent { get; set; }
    }
}
