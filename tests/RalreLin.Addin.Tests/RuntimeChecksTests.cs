/*
 * Runs the runtime checks that OnConnection starts with. The checks are resolved from the
 * container AddinTest builds. Each case breaks one input: Word's version, the add-in's connection
 * mode or the user settings file. It then compares the error codes that CheckForErrors returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using NetOffice.Tools;
using RalreLin.Addin.RuntimeChecks;
using RalreLin.Common.Properties;
using Xunit;

namespace RalreLin.Addin.Tests
{
    /// <summary>
    /// The runtime checks OnConnection runs before anything else, as the container joins
    /// them, each against a stand-in Word that fails it.
    /// </summary>
    public class RuntimeChecksTests : AddinTest
    {
        private int[] Check(string version, ext_ConnectMode mode)
        {
            Word.Version = version;
            // ConnectionMode is a private static property, so reflection sets it.
            typeof(Addin).GetProperty("ConnectionMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, mode);

            // The codes are sorted, so the result does not depend on the order in which the checks
            // run.
            return Resolve<RuntimeChecks.RuntimeChecks>().CheckForErrors().Select(e => (int)e.Code).OrderBy(c => c).ToArray();
        }

        /// <summary>
        /// "16.0" at startup passes every check, and each other row breaks exactly one input and
        /// expects one code: a version that is not a number, connecting after startup, or version
        /// 14.0.
        /// </summary>
        [Theory]
        [InlineData("16.0", ext_ConnectMode.ext_cm_Startup, new int[0])]
        [InlineData("Word", ext_ConnectMode.ext_cm_Startup, new[] { 1 })]
        [InlineData("16.0", ext_ConnectMode.ext_cm_AfterStartup, new[] { 2 })]
        [InlineData("14.0", ext_ConnectMode.ext_cm_Startup, new[] { 1000 })]
        public void EachCheckReportsTheWordThatFailsIt(string version, ext_ConnectMode mode, int[] codes)
        {
            Assert.Equal(codes, Check(version, mode));
        }

        [Fact]
        public void AnUnsupportedWordIsToldTheOldestVersionSupported()
        {
            // Per the expected message, 11.0 is below the oldest supported version, 12.
            Word.Version = "11.0";

            var error = Resolve<RuntimeChecks.RuntimeChecks>().CheckForErrors().Single(e => e.Code == RuntimeErrorCode.UnsupportedWordVersion);

            Assert.Equal("LEX plugin does not support WORD versions older than 12.", error.Description);
        }

        [Fact]
        public void ABrokenSettingsFileIsReportedAndDeleted()
        {
            var file = SettingsFile();
            // The file holds truncated XML, and Reload makes the settings read that broken file.
            File.WriteAllText(file, "<configuration><userSettings>");
            Settings.Default.Reload();

            var errors = Check("16.0", ext_ConnectMode.ext_cm_Startup);
            // The check deleted the file, so reloading again gives later tests the default
            // settings.
            Settings.Default.Reload();

            Assert.Equal(new[] { (int)RuntimeErrorCode.InvalidConfiguration }, errors);
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// The user.config Mono keeps the settings in, found by saving them: the newest one under
        /// the local application data.
        /// </summary>
        private static string SettingsFile()
        {
            // Saving makes sure a user.config exists and is the newest one written, which the
            // search below relies on.
            Settings.Default.Save();
            return Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "user.config", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
        }
    }
}
