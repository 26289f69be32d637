// Stand-in for the AutoUpdater.NET package (not served here): only what RalreLin.AutoUpdater calls.
// It reads the update XML (<item><version/><url/></item>) at a file path or URL, compares its
// version with the entry assembly's, raises CheckForUpdateEvent (with no update when the XML cannot
// be read), and fetches the file on request.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        public Version CurrentVersion { get; set; }

        public Version InstalledVersion { get; set; }

        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        private static UpdateInfoEventArgs _lastCheck;

        public static CultureInfo CurrentCulture { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static void Start(string appCast)
        {
            XElement item;
            try
            {
                item = XDocument.Parse(Fetch(appCast)).Root;
            }
            catch (Exception)
            {
                // A feed that cannot be read (nothing answering, a 404) comes as no update.
                CheckForUpdateEvent?.Invoke(new UpdateInfoEventArgs());
                return;
            }

            var entry = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            var args = new UpdateInfoEventArgs
            {
                CurrentVersion = new Version((string) item.Element("version")),
                InstalledVersion = entry.GetName().Version,
                DownloadURL = (string) item.Element("url")
            };
            args.IsUpdateAvailable = args.CurrentVersion > args.InstalledVersion;
            _lastCheck = args;
            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>Fetches the file of the last check into the temporary folder.</summary>
        public static bool DownloadUpdate()
        {
            if (_lastCheck?.DownloadURL == null) return false;
            var target = Path.Combine(Path.GetTempPath(), Path.GetFileName(_lastCheck.DownloadURL.Split('?')[0]));
            if (File.Exists(_lastCheck.DownloadURL)) File.Copy(_lastCheck.DownloadURL, target, true);
            else using (var client = new WebClient()) client.DownloadFile(_lastCheck.DownloadURL, target);
            return true;
        }

        private static string Fetch(string address)
        {
            if (File.Exists(address)) return File.ReadAllText(address);
            using (var client = new WebClient()) return client.DownloadString(address);
        }
    }
}
