/*
 * Contract for a dialog view model with a read-only Header string and two RelayCommands, one to
 * close and one to stop showing the dialog again.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Utils;
using System.ComponentModel;

namespace RalreLin.UI.UpdateInfo
{
    public interface IUpdateInfoViewModel : IViewModelBase, IDataErrorInfo
    {
        RelayCommand DontShowAgainCommand { get; }

        RelayCommand CloseCommand { get; }

        string Header { get; }
    }
}
