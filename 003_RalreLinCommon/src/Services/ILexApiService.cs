using System;
using System.Collections.Generic;
using RalreLin.Common.Links;
using RalreLin.Common.Services.LexApi;
using File = RalreLin.Common.Services.LexApi.File;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// The Lex legal database: checks links against it and fetches documents, theses, changes
    /// and bibliography.
    /// </summary>
    public interface ILexApiService
    {
        /// <summary>
        /// Progress of the long operations, in percent.
        /// </summary>
        event Action<int> ProgressChanged;

        /// <summary>
        /// Checks links already in the document again, as of pointInTime (today when null).
        /// Each link gets its document's data or an error.
        /// </summary>
        void VerifyAndUpdateLinksData(ref IList<Link> links, DateTime? pointInTime = null);

        /// <summary>
        /// Checks newly found links: each maps to the links it resolves to, one for each unit of
        /// a range and each document that matches its signature.
        /// </summary>
        Dictionary<Link, List<Link>> UpdateLinksData(ref IList<Link> links, DateTime? pointInTime = null);

        /// <summary>
        /// Adds to the links the changes of their documents between lastUpdateDate and
        /// latestDate (today when null).
        /// </summary>
        void UpdateLinksChangesData(IList<Link> links, DateTime lastUpdateDate, DateTime? latestDate = null);

        File GetDocxFile(Link link);

        File GetPdfFile(Link link);

        string GetContent(Link link, DateTime? pointInTime = null);

        string GetContent(string nro, long version, DateTime? pointInTime = null);

        IList<BibliographyEntry> GetBibliographyEntries(string filter);

        /// <summary>
        /// The access check: whether the signed-in user may use the Lex database from the
        /// add-in.
        /// </summary>
        bool CheckIfUserIsAuthorized();

        /// <summary>
        /// The signature of a document; throws UnauthorizedAccessException when the user may not
        /// see it.
        /// </summary>
        string GetSignature(string nro, DateTime? pointInTime = null);
    }
}
