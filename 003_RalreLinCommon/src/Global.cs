using Autofac;

namespace RalreLin.Common
{
    /// <summary>
    /// State the add-in shares across its assemblies.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The container built when the add-in connects; parts created by Office (task panes)
        /// resolve their view models from it.
        /// </summary>
        public static IContainer Container { get; set; }

        /// <summary>
        /// The add-in's version, e.g. "1.0.0".
        /// </summary>
        public static string Version => typeof(Global).Assembly.GetName().Version.ToString(3);

        /// <summary>
        /// True while the after-save behaviours are being resolved, so they get the save-events
        /// wrapper of the document.
        /// </summary>
        public static bool InjectDocumentWrapper { get; set; }
    }
}
