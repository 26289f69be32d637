/*
 * Shows an update-info tip unless the user turned it off for the current version, then creates an
 * AutoUpdater and checks for updates once, on the first document opened or created. When an update
 * is found, both subscribed handlers run: one adds an Info notification and the other shows the
 * update-info task pane on the UI thread. Both mark the window as having an update available.
 * Either path leads to AskForUpdateDownload, which asks through a message box message and
 * downloads only on Yes.
 */
using System;
using GalaSoft.MvvmLight.Threading;
using RalreLin.AutoUpdater;
using RalreLin.Common;
using RalreLin.Common.Extensions;
using RalreLin.Common.Notifications;
using RalreLin.Common.Properties;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.UpdateInfo;
using RalreLin.UI.UpdateInfo;
using RalreLin.Word;
using NetOffice.WordApi;
using System.Windows;
using Autofac;
using GalaSoft.MvvmLight.Messaging;


namespace RalreLin.Addin.Behaviours
{
    internal class CheckUpdatesBehaviour : Behaviour
    {
        private readonly IRalreLinWindow _window;
        private readonly IRalreLinDocument _document;
        private readonly INotificationCenter _notificationCenter;
        private readonly ITaskPanesManager _taskPanes;
        private readonly IComponentContext _componentContext;

        /// <summary>
        /// Kept in a field so the lambda can unsubscribe itself from both events with the same
        /// delegate reference.
        /// </summary>
        private Action<Document> _checkUpdates;
        private AutoUpdater.AutoUpdater _autoUpdater;

        public CheckUpdatesBehaviour(IRalreLinWindow window, IRalreLinDocument document,
            INotificationCenter notificationCenter, ITaskPanesManager taskPanes, IComponentContext componentContext)
        {
            _window = window;
            _document = document;
            _notificationCenter = notificationCenter;
            _taskPanes = taskPanes;
            _componentContext = componentContext;
        }

        public override Priority Priority => Priority.Lowest;

        public override void Execute()
        {
            ShowUpdateInfo();

            _autoUpdater = new AutoUpdater.AutoUpdater();
            // Both handlers are attached before any check can run, so an update found by the first
            // check reaches both.
            _autoUpdater.UpdateAvailable += ShowAutoUpdater;
            _autoUpdater.UpdateAvailable += ShowUpdateBar;

            // Passing true lets the check run even when the first document is unsupported.
            _checkUpdates = new BehaviourEventHandler<Document>(
                _ =>
                {
                    _autoUpdater.CheckUpdates(Settings.Default.UpdateCurrentUrl());
                    // The field is assigned before the lambda can run, because it runs only on an
                    // event raised after the subscriptions below. If CheckUpdates throws, these
                    // lines are skipped and the exception is handled by TryExecute, so the next
                    // open or creation checks again.
                    _document.DocumentOpened -= _checkUpdates;
                    _document.DocumentCreated -= _checkUpdates;
                }, Logger, _document, true).Handler;

            _document.DocumentOpened += _checkUpdates;
            _document.DocumentCreated += _checkUpdates;
        }

        private void ShowUpdateInfo()
        {
            var version = Settings.Default.DontShowUpdateInfoAboutVersion;
            // A null or empty setting always shows the tip; it is skipped only when the stored
            // value equals Global.Version exactly, using ordinal comparison.
            if (!string.IsNullOrEmpty(version) && version.Equals(Global.Version)) return;

            _notificationCenter.Add(new Notification(NotificationType.Tip,
                () => { _componentContext.Resolve<UpdateInfoView>().ShowDialog(); }));
        }

        private void SetUpdateAvailable(AutoUpdater.AutoUpdater autoUpdater)
        {
            _window.UpdateAvailable = true;
        }

        private void ShowUpdateBar(AutoUpdater.AutoUpdater autoUpdater)
        {
            Logger.Debug("ShowUpdateBar");
            SetUpdateAvailable(autoUpdater);
            // CheckBeginInvokeOnUI runs the task pane work at once when already on the UI thread
            // and otherwise queues it there.
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    var viewModel = _taskPanes.GetViewModel<UpdateInfoTaskPaneViewModel>();
                    viewModel.CurrentVersion = autoUpdater.CurrentVersion;
                    viewModel.DownloadUpdateEvent += AskForUpdateDownload;
                    _taskPanes.Show<UpdateInfoTaskPaneViewModel>();
                });
        }

        private void ShowAutoUpdater(AutoUpdater.AutoUpdater autoUpdater)
        {
            Logger.Debug("ShowAutoUpdater");
            SetUpdateAvailable(autoUpdater);
            _notificationCenter.Add(new Notification(NotificationType.Info, AskForUpdateDownload));
        }

        private void AskForUpdateDownload()
        {
            var message = new ShowMessageBoxMessage
            {
                Icon = MessageBoxImage.Question,
                Message = UI.Properties.Resources.Notification_AddinUpdate_Question,
                Buttons = MessageBoxButton.YesNo
            };

            Messenger.Default.Send(message);
            // Result is read as soon as Send returns, so only a value that a recipient set during
            // Send counts; any other result, including no recipient at all, cancels the download.
            if (message.Result != MessageBoxResult.Yes) return;

            DownloadUpdate();
        }

        private void DownloadUpdate()
        {
            _autoUpdater.DownloadUpdate();
        }
    }
}
