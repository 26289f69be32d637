/*
 * Checks when AutoUpdater raises UpdateAvailable. One test feeds it a local XML file listing a
 * version, and the other an address where nothing listens.
 */
using System.IO;
using RalreLin.Tests;
using Xunit;

namespace RalreLin.AutoUpdater.Tests
{
    public class AutoUpdaterTests
    {
        [Theory]
        [InlineData("999.1.0.0", true)]
        [InlineData("1.0.0.0", false)]
        public void CheckUpdatesRaisesUpdateAvailableOnlyForNewerVersion(string version, bool raised)
        {
            var xml = Path.GetTempFileName();
            // The feed file also serves as its own url entry.
            File.WriteAllText(xml, $"<item><version>{version}</version><url>{xml}</url></item>");
            var updater = new AutoUpdater();
            string seen = null;
            updater.UpdateAvailable += u => seen = u.CurrentVersion;

            updater.CheckUpdates(xml);

            Assert.Equal(raised ? version : null, seen);
        }

        [Fact]
        public void AFeedThatCannotBeReadIsNoUpdate()
        {
            // FreePort returns a port it has just released, so no server answers at this address.
            var url = $"http://127.0.0.1:{Loopback.FreePort()}/update/update.xml";
            var updater = new AutoUpdater();
            var raised = false;
            updater.UpdateAvailable += u => raised = true;

            updater.CheckUpdates(url);

            Assert.False(raised);
        }
    }
}
