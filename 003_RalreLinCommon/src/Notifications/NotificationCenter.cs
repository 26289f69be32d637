/*
 * Holds notifications in an in-memory list, finds them by Id, adds and removes them, and raises
 * NotificationsChanged after each add or remove call. Only the type-based Add rejects a type
 * already listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalreLin.Common.Notifications
{
    public class NotificationCenter : INotificationCenter
    {
        public IEnumerable<Notification> CurrentNotifications => _notifications;

        public event Action NotificationsChanged;

        private readonly List<Notification> _notifications = new List<Notification>();

        public Notification Get(Guid id)
        {
            // Null when no notification has that Id.
            return _notifications.FirstOrDefault(n => n.Id == id);
        }

        public void Add(Notification notification)
        {
            _notifications.Add(notification);
            OnNotificationsChanged();
        }

        public void Add(NotificationType notificationType, Action action = null)
        {
            // Duplicate type: returns without adding or raising the event.
            if (_notifications.Any(n => n.Type == notificationType))
                return;

            var notification = new Notification(notificationType, action);
            _notifications.Add(notification);
            OnNotificationsChanged();
        }

        public void Remove(Notification notification)
        {
            _notifications.Remove(notification);
            // Raised even when nothing was removed.
            OnNotificationsChanged();
        }

        public void Remove(NotificationType notificationType)
        {
            // ToList snapshots the matches first; removing while Where still enumerates the list
            // would throw.
            _notifications.Where(n => n.Type == notificationType).ToList().ForEach(n => _notifications.Remove(n));
            OnNotificationsChanged();
        }

        protected virtual void OnNotificationsChanged()
        {
            NotificationsChanged?.Invoke();
        }
    }
}
