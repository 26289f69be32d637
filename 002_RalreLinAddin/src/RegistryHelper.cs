/*
 * Writes and removes the Word add-in registry entries under the Office Word Addins key, using the
 * ProgId as the subkey name. Registration writes LoadBehavior, FriendlyName and Description in
 * HKLM. Each connection writes LoadBehavior alone in HKCU. Unregistration deletes the HKLM subkey
 * tree and leaves the HKCU key in place.
 */
using Microsoft.Win32;

namespace RalreLin.Addin
{
    static class RegistryHelper
    {
        const string AddinKey = @"SOFTWARE\Microsoft\Office\Word\Addins\";

        public static void RegisterAddin()
        {
            var subkey = OpenLocalHive();

            SetLoadBehaviour(subkey);
            SetFriendlyName(subkey);
            SetDescription(subkey);

            subkey.Close();
        }

        public static void UnregisterAddin()
        {
            var addinHive = Registry.LocalMachine.OpenSubKey(AddinKey, true);

            try
            {
                // DeleteSubKeyTree throws when the subkey is absent; Addin.UnregisterFunction logs
                // that as a warning, and the finally closes the parent key either way.
                addinHive.DeleteSubKeyTree(Addin.ProgId);
            }
            finally
            {
                addinHive.Close();
            }
        }

        public static void SetUserLoadBehaviour()
        {
            var subkey = OpenUserHive();

            SetLoadBehaviour(subkey);

            subkey.Close();
        }

        private static RegistryKey OpenLocalHive()
        {
            var regPath = GetRegistryPath();

            // CreateSubKey makes sure the key exists, and the reopen gives a writable handle. The
            // handle CreateSubKey returns is closed at once.
            Registry.LocalMachine.CreateSubKey(regPath).Close();

            return Registry.LocalMachine.OpenSubKey(regPath, true);
        }

        private static RegistryKey OpenUserHive()
        {
            var regPath = GetRegistryPath();

            Registry.CurrentUser.CreateSubKey(regPath).Close();

            return Registry.CurrentUser.OpenSubKey(regPath, true);
        }

        private static string GetRegistryPath()
        {
            return AddinKey + Addin.ProgId;
        }

        private static void SetLoadBehaviour(RegistryKey subkey)
        {
            // The same DWORD value is written for the machine-wide key and the per-user key.
            subkey.SetValue("LoadBehavior", 0x3, RegistryValueKind.DWord);
        }

        private static void SetFriendlyName(RegistryKey subkey)
        {
            subkey.SetValue("FriendlyName", Addin.FriendlyName);
        }

        private static void SetDescription(RegistryKey subkey)
        {
            subkey.SetValue("Description", Addin.Description);
        }
    }
}
