/*
 * Keeps an unsupported-version notification in step with the current document. On each document
 * create, open, change or close it rechecks the current document, then either adds the
 * notification or removes it. Each handler is wrapped in a BehaviourEventHandler together with the
 * logger and the document, and it logs its event name before the check.
 */
using Autofac;
using GalaSoft.MvvmLight.Ioc;
using RalreLin.Common.Notifications;
using RalreLin.UI.UnsupportedDocument;
using RalreLin.Word;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    using Common.Logging;

    class NotifyUserWhenUnsupportedFileOpenedBehaviour : Behaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly INotificationCenter _notificationCenter;
        private readonly IComponentContext _context;

        public override Priority Priority => Priority.Normal;

        public NotifyUserWhenUnsupportedFileOpenedBehaviour(IRalreLinDocument document, INotificationCenter notificationCenter, IComponentContext context)
        {
            _document = document;
            _notificationCenter = notificationCenter;
            _context = context;
        }

        public override void Execute()
        {
            _document.DocumentCreated += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentCreated");
                NotifyIfUnsupportedVersion();
            }, Logger, _document, true).Handler;

            _document.DocumentOpened += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentOpened");
                NotifyIfUnsupportedVersion();
            }, Logger, _document, true).Handler;

            _document.DocumentChanged += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentChanged");
                NotifyIfUnsupportedVersion();
            }, Logger, _document, true).Handler;

            _document.DocumentClosed += new BehaviourEventHandler<Document>((d) =>
            {
                LogExecution("DocumentClosed");
                NotifyIfUnsupportedVersion();
            }, Logger, _document, true).Handler;
        }

        private void NotifyIfUnsupportedVersion()
        {
            // Having no current document counts as fine, so closing the last document clears the
            // notice instead of leaving it behind.
            if (_document.CurrentDocument == null || _document.Supported)
            {
                _notificationCenter.Remove(NotificationType.UnsupportedVersion);
                return;
            }

            // The view is resolved from the container inside the callback, so a dialog is built
            // only when the notification's action runs, not when the notification is added.
            _notificationCenter.Add(NotificationType.UnsupportedVersion, () =>
            {
                UnsupportedDocumentView view = _context.Resolve<UnsupportedDocumentView>();
                view.ShowDialog();
            });
        }
    }
}
