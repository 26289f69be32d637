/*
 * Checks the registry keys Word loads the add-in by. The tests call Addin.RegisterFunction and
 * UnregisterFunction, then read the keys directly from the machine and user hives.
 */
using Microsoft.Win32;
using Xunit;

namespace RalreLin.Addin.Tests
{
    /// <summary>
    /// COM registration writes the keys Word loads the add-in by, in Mono's registry.
    /// </summary>
    public class RegistrationTests
    {
        private const string Key = @"SOFTWARE\Microsoft\Office\Word\Addins\RalreLin.Addin";

        /// <summary>
        /// The three values are read in a fixed order, so one array comparison covers them all.
        /// </summary>
        private static object[] Values(RegistryKey key) =>
            new[] { key.GetValue("LoadBehavior"), key.GetValue("FriendlyName"), key.GetValue("Description") };

        [Fact]
        public void RegistrationWritesTheMachineKeyAndUnregistrationRemovesIt()
        {
            Addin.RegisterFunction(typeof(Addin));
            object[] registered;
            using (var key = Registry.LocalMachine.OpenSubKey(Key))
            {
                // The values are read while the key exists, because unregistration deletes it.
                registered = Values(key);
            }

            Addin.UnregisterFunction(typeof(Addin));

            // The expected values are LoadBehavior 3 with the add-in's friendly name and
            // description.
            Assert.Equal(new object[] { 3, "RalreLin", "RalreLin Word Addin by Solritia Dalnovik Polska SA" }, registered);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Key));
        }

        [Fact]
        public void TheUsersLoadBehaviourOutlivesUnregistration()
        {
            // The user's key is written before registration and unregistration run.
            RegistryHelper.SetUserLoadBehaviour();
            Addin.RegisterFunction(typeof(Addin));
            Addin.UnregisterFunction(typeof(Addin));

            using (var key = Registry.CurrentUser.OpenSubKey(Key))
            {
                Assert.Equal(3, key.GetValue("LoadBehavior"));
            }

            // The test deletes the user key itself, so later runs start without it.
            Registry.CurrentUser.DeleteSubKeyTree(Key);
        }

        [Fact]
        public void UnregisteringAnAddinNotRegisteredFailsQuietly()
        {
            // No key exists here, so this checks that unregistering does not throw.
            Addin.UnregisterFunction(typeof(Addin));

            Assert.Null(Registry.LocalMachine.OpenSubKey(Key));
        }
    }
}
