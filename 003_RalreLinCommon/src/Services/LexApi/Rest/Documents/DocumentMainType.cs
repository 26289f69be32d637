using System.Collections.Generic;

namespace RalreLin.Common.Services.LexApi.Rest.Documents
{
    /// <summary>
    /// Values of a result's documentMainType.
    /// </summary>
    public static class DocumentMainType
    {
        public const string Act = "ACT";
        public const string LocalAct = "LOCAL_ACT";
        public const string ActProject = "ACT_PROJECT";
        public const string Judgment = "JUDGMENT";
        public const string Bibliography = "BIBLIOGRAPHY";

        /// <summary>
        /// The types a link in a document can cite.
        /// </summary>
        public static readonly IReadOnlyList<string> ValidLinkTypes = new[] { Act, LocalAct, ActProject, Judgment };
    }
}
