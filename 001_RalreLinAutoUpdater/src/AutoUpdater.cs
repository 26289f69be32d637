/*
 * Wraps the static AutoUpdaterDotNET updater behind an instance event. The constructor forces TLS
 * 1.2, sets Polish culture and subscribes to the library's check event. CheckUpdates makes the
 * calling assembly the entry assembly and starts a check, whose result reaches the handler, which
 * raises UpdateAvailable. DownloadUpdate unsubscribes this instance before downloading.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using AutoUpdaterDotNET;
using JetBrains.Annotations;
using log4net;

namespace RalreLin.AutoUpdater
{
    public class AutoUpdater
    {
        public string CurrentVersion;
        public event Action<AutoUpdater> UpdateAvailable;

        protected readonly ILog Logger;

        public AutoUpdater()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            AutoUpdaterDotNET.AutoUpdater.CurrentCulture = CultureInfo.CreateSpecificCulture("pl-PL");
            AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent +=
                AutoUpdaterOnCheckForUpdateEvent;
        }

        public void CheckUpdates([NotNull] string url)
        {
            // Runs before Start so that entry-assembly lookups during the check return the
            // caller's assembly.
            SetEntryAssembly(Assembly.GetCallingAssembly());
            AutoUpdaterDotNET.AutoUpdater.Start(url);
        }

        public void DownloadUpdate()
        {
            AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent -=
                AutoUpdaterOnCheckForUpdateEvent;
            AutoUpdaterDotNET.AutoUpdater.DownloadUpdate();
        }

        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // Null args, no available update or no subscribers leave CurrentVersion unchanged and
            // raise nothing.
            if (args is not {IsUpdateAvailable: true} || UpdateAvailable is null) return;
            CurrentVersion = args.CurrentVersion.ToString();
            UpdateAvailable(this);
        }

        private void SetEntryAssembly(
            Assembly assembly)
        {
            // Installs a new domain manager whose private entry-assembly field holds the given
            // assembly; if either private field is not found, its step is skipped without error.
            var domainManager = new AppDomainManager();
            var entryAssemblyField = domainManager.GetType().GetField(
                "m_entryAssembly",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            var domain = AppDomain.CurrentDomain;
            var domainManagerField = domain.GetType().GetField(
                "_domainManager",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (entryAssemblyField != null) entryAssemblyField.SetValue(domainManager, assembly);
            if (domainManagerField != null) domainManagerField.SetValue(domain, domainManager);
        }
    }
}
