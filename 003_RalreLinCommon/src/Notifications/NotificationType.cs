namespace RalreLin.Common.Notifications
{
    /// <summary>
    /// The kind of a notification. There are four kinds; the add-in's parts name them by several
    /// names, and each alias below is the same instance as its kind, so comparisons and removal by
    /// type treat them as one. ToString gives the kind's name, which picks the "Notification_"
    /// label in the UI resources.
    /// </summary>
    public sealed class NotificationType
    {
        /// <summary>
        /// Information about the changes in this version.
        /// </summary>
        public static readonly NotificationType InfoAboutChanges = new NotificationType(nameof(InfoAboutChanges));
        public static readonly NotificationType Tip = InfoAboutChanges;
        public static readonly NotificationType Update = InfoAboutChanges;

        /// <summary>
        /// A newer version of the add-in can be downloaded.
        /// </summary>
        public static readonly NotificationType AddinUpdate = new NotificationType(nameof(AddinUpdate));
        public static readonly NotificationType Info = AddinUpdate;
        public static readonly NotificationType NewApplicationVersionAvailable = AddinUpdate;

        /// <summary>
        /// The current document has a format the add-in does not support.
        /// </summary>
        public static readonly NotificationType UnsupportedFile = new NotificationType(nameof(UnsupportedFile));
        public static readonly NotificationType Warning1 = UnsupportedFile;
        public static readonly NotificationType UnsupportedVersion = UnsupportedFile;

        /// <summary>
        /// The current document is protected.
        /// </summary>
        public static readonly NotificationType ProtectedFile = new NotificationType(nameof(ProtectedFile));
        public static readonly NotificationType Warning2 = ProtectedFile;

        private readonly string _name;

        private NotificationType(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
