/*
 * Checks that the notification center resolved twice from one container is the same instance, that
 * it keeps at most one notification per kind, and that adding and removing raise
 * NotificationsChanged.
 */
using System.Linq;
using Autofac;
using RalreLin.Common.Notifications;
using Xunit;

namespace RalreLin.Common.Tests
{
    public class NotificationCenterTests
    {
        [Fact]
        public void OneNotificationPerKindSharedByTheAddin()
        {
            using (var container = CommonContainer.Build())
            {
                var center = container.Resolve<INotificationCenter>();
                var changes = 0;
                var executed = false;
                center.NotificationsChanged += () => changes++;

                // The action given here is stored with the notification and is run later through
                // Get(Id).Execute().
                center.Add(NotificationType.Warning1, () => executed = true);
                // Another name of the same kind is a repeat and is dropped.
                container.Resolve<INotificationCenter>().Add(NotificationType.UnsupportedVersion);

                var notification = center.CurrentNotifications.Single();
                // Both enum names must resolve to the kind whose ToString is "UnsupportedFile".
                Assert.Equal("UnsupportedFile", notification.Type.ToString());
                center.Get(notification.Id).Execute();
                Assert.True(executed);

                center.Remove(NotificationType.UnsupportedVersion);
                Assert.Empty(center.CurrentNotifications);
                // Changes reaches 2, one for the Add and one for the Remove, so the dropped repeat
                // raises no event.
                Assert.Equal(2, changes);
            }
        }
    }
}
