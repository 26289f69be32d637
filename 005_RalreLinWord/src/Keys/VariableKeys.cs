/*
 * Builds variable key names by putting the shared prefix before each name, so Attachments becomes
 * the prefix followed by Attachments.
 */
namespace RalreLin.Word.Keys
{
    public static class VariableKeys
    {

        /// <summary>
        /// Called by the static field initializers below, which read SharedKeys.Prefix when this
        /// class is first initialized.
        /// </summary>
        private static string AddPrefix(string key)
        {
            return SharedKeys.Prefix + key;
        }

        public static readonly string Attachments = AddPrefix("Attachments");
        public static readonly string LinguisticErrors = AddPrefix("LinguisticErrors");
        public static readonly string DocumentDate = AddPrefix("DocumentDate");
        public static readonly string LinkChangesUpdateDate = AddPrefix("LinkChangesUpdateDate");
        public static readonly string IgnoredOnceLinguisticErrors = AddPrefix("IgnoredOnceLinguisticErrors");
        public static readonly string Links = AddPrefix("Links");
    }
}
