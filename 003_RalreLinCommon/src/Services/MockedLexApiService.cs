/*
 * Stands in for the Lex API service when the API is switched off. The link calls mark every passed
 * link with the unknown-error message instead of throwing, so link lists can still be processed.
 * The document and bibliography calls throw a connection-type ApiException. GetSignature throws
 * UnauthorizedAccessException instead.
 */
using System;
using System.Collections.Generic;
using RalreLin.Common.Links;
using RalreLin.Common.Services.LexApi;
using File = RalreLin.Common.Services.LexApi.File;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// The Lex API switched off (the developer console's LexApiEnabled unset): every call fails
    /// as when the API cannot be reached, links get the unknown-error mark, and the access check
    /// refuses.
    /// </summary>
    public class MockedLexApiService : ILexApiService
    {
        public event Action<int> ProgressChanged;

        public void VerifyAndUpdateLinksData(ref IList<Link> links, DateTime? pointInTime = null)
        {
            foreach (var link in links)
            {
                link.SetError(Properties.Resources.LexApiService_ErrorMessage_UnknownError);
            }
        }

        /// <summary>
        /// Each link maps to a one-element list holding a clone taken after SetError, so the caller
        /// gets a result entry for every input link.
        /// </summary>
        public Dictionary<Link, List<Link>> UpdateLinksData(ref IList<Link> links, DateTime? pointInTime = null)
        {
            var result = new Dictionary<Link, List<Link>>();
            foreach (var link in links)
            {
                link.SetError(Properties.Resources.LexApiService_ErrorMessage_UnknownError);
                result[link] = new List<Link> { link.Clone() };
            }

            return result;
        }

        public void UpdateLinksChangesData(IList<Link> links, DateTime lastUpdateDate, DateTime? latestDate = null)
        {
            throw Disabled();
        }

        public File GetDocxFile(Link link) => throw Disabled();

        public File GetPdfFile(Link link) => throw Disabled();

        public string GetContent(Link link, DateTime? pointInTime = null) => throw Disabled();

        public string GetContent(string nro, long version, DateTime? pointInTime = null) => throw Disabled();

        public IList<BibliographyEntry> GetBibliographyEntries(string filter) => throw Disabled();

        public bool CheckIfUserIsAuthorized() => false;

        /// <summary>
        /// Unlike the other content calls, this throws UnauthorizedAccessException rather than the
        /// connection-type ApiException.
        /// </summary>
        public string GetSignature(string nro, DateTime? pointInTime = null) => throw new UnauthorizedAccessException();

        /// <summary>
        /// A new exception is built for each throwing call. Its ConnectionException code reports
        /// the failure as a connection failure, not an authorization one.
        /// </summary>
        private static ApiException Disabled()
        {
            return new ApiException(ApiErrorCode.ConnectionException, "The Lex API is switched off.");
        }
    }
}
