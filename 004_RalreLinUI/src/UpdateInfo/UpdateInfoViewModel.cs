/*
 * Backs the update-information dialog, whose header is built from the current version. It has two
 * commands that close the dialog; one of them first removes the pending update notification and
 * stores the current version in the DontShowUpdateInfoAboutVersion setting.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Logging;
using RalreLin.Common.Notifications;
using RalreLin.Common.Properties;
using RalreLin.UI.Messages;

namespace RalreLin.UI.UpdateInfo
{
    public class UpdateInfoViewModel : ViewModelBase, IUpdateInfoViewModel
    {
        private readonly INotificationCenter _notificationCenter;

        public RelayCommand DontShowAgainCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }
        public string Header
        {
            get
            {
               // The split string array is passed as the params argument list, so each dotted part
               // fills its own placeholder: "2.5.1" gives {0}="2", {1}="5", {2}="1". The resource
               // may use no index above the part count minus one.
               return string.Format(
                   Properties.Resources.UpdateInfoView_Header,
                   Common.Global.Version.Split('.'));
            }
        }

        public UpdateInfoViewModel(
            INotificationCenter notificationCenter)
        {
            _notificationCenter = notificationCenter;
            DontShowAgainCommand = new RelayCommand(DontShowAgain);
            CloseCommand = new RelayCommand(Close);
        }

        private void DontShowAgain()
        {
            // The setting is saved before the close request, so the version is recorded even if
            // closing fails.
            _notificationCenter.Remove(NotificationType.Update);
            Settings.Default.DontShowUpdateInfoAboutVersion = Common.Global.Version;
            Settings.Default.Save();
            RaiseRequestClose();
        }

        private void Close()
        {
            RaiseRequestClose();
        }
    }
}
