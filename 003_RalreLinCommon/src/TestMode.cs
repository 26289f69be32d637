using System.IO;

namespace RalreLin.Common
{
    /// <summary>
    /// Test mode loads the add-in without building it, for checks of Word's loading alone. It is
    /// on while a file named test.txt lies in the log folder, the way debug.txt turns on debug logs.
    /// </summary>
    public static class TestMode
    {
        public static bool Enabled => File.Exists(Path.Combine(Logging.Logger.GetPath(), "test.txt"));
    }
}
