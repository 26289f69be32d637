using System.IO;
using System.Net;
using System.Net.Sockets;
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
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/update/update.xml";
            port.Stop();
            var updater = new AutoUpdater();
            var raised = false;
            updater.UpdateAvailable += u => raised = true;

            updater.CheckUpdates(url);

            Assert.False(raised);
        }
    }
}
