using System;
using System.Collections.Generic;

namespace RalreLin.Common.Notifications
{
    /// <summary>
    /// The notifications shown in the ribbon's notifications menu. One instance serves the whole
    /// add-in.
    /// </summary>
    public interface INotificationCenter
    {
        IEnumerable<Notification> CurrentNotifications { get; }

        event Action NotificationsChanged;

        Notification Get(Guid id);

        void Add(Notification notification);

        void Add(NotificationType notificationType, Action action = null);

        void Remove(Notification notification);

        void Remove(NotificationType notificationType);
    }
}
