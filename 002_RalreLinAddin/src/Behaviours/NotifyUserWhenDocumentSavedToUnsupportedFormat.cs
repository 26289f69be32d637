/*
 * After each save, keeps a Warning1 notification in line with whether the current document is
 * supported. The notification is removed when there is no current document or the document is
 * supported; otherwise it is added, and acting on it opens UnsupportedDocumentView. The handler is
 * registered with true, since the unsupported document it reports on would otherwise be skipped.
 */
using Autofac;
using RalreLin.Common.Notifications;
using RalreLin.UI.UnsupportedDocument;
using RalreLin.Word;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    internal class NotifyUserWhenDocumentSavedToUnsupportedFormat : AfterSaveBehaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly INotificationCenter _notificationCenter;
        private readonly IComponentContext _context;

        public NotifyUserWhenDocumentSavedToUnsupportedFormat(IRalreLinDocument document, INotificationCenter notificationCenter,
            IComponentContext context)
        {
            _document = document;
            _notificationCenter = notificationCenter;
            _context = context;
        }

        public override Priority Priority => Priority.Normal;

        public override void Execute()
        {
            _document.DocumentSaved += new BehaviourEventHandler<Document, bool, bool>(
                (d, s, firstSave) =>
                {
                    LogExecution(nameof(_document.DocumentSaved));
                    NotifyIfUnsupportedVersion();
                }, Logger, _document, true).Handler;
        }

        private void NotifyIfUnsupportedVersion()
        {
            // The null check comes first, so Supported is never read without a current document.
            if (_document.CurrentDocument == null || _document.Supported)
            {
                _notificationCenter.Remove(NotificationType.Warning1);
                return;
            }

            // The view is resolved from the container each time the notification is acted on, not
            // when it is added.
            _notificationCenter.Add(NotificationType.Warning1, () =>
            {
                var view = _context.Resolve<UnsupportedDocumentView>();
                view.ShowDialog();
            });
        }
    }
}
