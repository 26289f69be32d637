/*
 * Pairs a notification type with a new random Guid identity and an optional callback that Execute
 * runs.
 */
using System;

namespace RalreLin.Common.Notifications
{
    public class Notification
    {
        public Guid Id { get; private set; }
        public NotificationType Type { get; private set; }
        private readonly Action _action;

        public Notification(NotificationType type, Action action = null)
        {
            Id = Guid.NewGuid();
            Type = type;
            _action = action;
        }

        public void Execute()
        {
            // Without an action, Execute does nothing.
            _action?.Invoke();
        }
    }
}
