/*
 * Keeps a Warning2 notification in line with whether the current document is protected, rechecking
 * when a document is created, opened, changed or closed. With no current document or an
 * unprotected one, the notification is removed. Otherwise it is added, and acting on it sends a
 * message box message with the protected-file text. Nothing is subscribed when Word is not
 * visible.
 */
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Notifications;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word;
using NetOffice.WordApi;
using System.Windows;

namespace RalreLin.Addin.Behaviours
{
    internal class NotifyUserWhenProtectedFileOpenedBehaviour : Behaviour
    {
        public override Priority Priority => Priority.Normal;

        private readonly IApplication _application;
        private readonly IRalreLinDocument _document;
        private readonly INotificationCenter _notificationCenter;

        public NotifyUserWhenProtectedFileOpenedBehaviour(IApplication application, 
            IRalreLinDocument document, INotificationCenter notificationCenter)
        {
            _application = application;
            _document = document;
            _notificationCenter = notificationCenter;
        }

        public override void Execute()
        {
            // Visibility is checked only once, in Execute; if Word becomes visible later, no
            // handlers are attached for this session.
            if (!_application.Word.Visible) return;
            // All four subscriptions pass true, so protection is checked whether or not the
            // document is supported.
            _document.DocumentCreated += new BehaviourEventHandler<Document >(
                d =>
                {
                    LogExecution(nameof(_document.DocumentCreated));
                    NotifyIfProtectedFile();
                }, Logger, _document, true).Handler;

            _document.DocumentOpened += new BehaviourEventHandler<Document>(d =>
            {
                LogExecution(nameof(_document.DocumentOpened));
                NotifyIfProtectedFile();
            }, Logger, _document, true).Handler;

            _document.DocumentChanged += new BehaviourEventHandler<Document>(d =>
            {
                LogExecution(nameof(_document.DocumentChanged));
                NotifyIfProtectedFile();
            }, Logger, _document, true).Handler;

            // After a close, the check runs against whatever document is current then; if none is
            // left, the null check removes the notification.
            _document.DocumentClosed += new BehaviourEventHandler<Document>(d =>
            {
                LogExecution(nameof(_document.DocumentClosed));
                NotifyIfProtectedFile();
            }, Logger, _document, true).Handler;
        }

        private void NotifyIfProtectedFile()
        {
            if (_document.CurrentDocument == null || !_document.IsProtected)
            {
                _notificationCenter.Remove(NotificationType.Warning2);
                return;
            }

            // The message is sent only when the notification is acted on, and its Result is not
            // read.
            _notificationCenter.Add(NotificationType.Warning2,
                () => Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Icon = MessageBoxImage.Asterisk,
                    Message = Resources.Notification_ProtectedFileExtended
                }));
        }
    }
}
