using Microsoft.Win32;

namespace RalreLin.Common.Helpers
{
    /// <summary>
    /// Reads the folders the installer records in the registry.
    /// </summary>
    public static class RegistryHelper
    {
        private const string ProductKey = @"SOFTWARE\RalreLin";
        private const string DocumentsTemplatesDirectoryValue = "DocumentsTemplatesDirectory";

        /// <summary>
        /// The user's value wins over the machine's. Null when neither is set.
        /// </summary>
        public static string DocumentsTemplatesDirectory()
        {
            return ReadValue(Registry.CurrentUser) ?? ReadValue(Registry.LocalMachine);
        }

        private static string ReadValue(RegistryKey hive)
        {
            using (var key = hive.OpenSubKey(ProductKey))
            {
                return key?.GetValue(DocumentsTemplatesDirectoryValue) as string;
            }
        }
    }
}
