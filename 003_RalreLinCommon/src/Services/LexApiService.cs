/*
 * Talks to a remote document API over HTTP to fill in Link objects with resolved document numbers,
 * versions, content previews, theses and change events, and to fetch bibliography entries,
 * signatures and DOCX or PDF files. Most calls follow the same order: get a request from the rest
 * factory, write a JSON search body built by SearchFactory, get the response, log it through
 * CheckResponseAndLog, map the status through HandleResponseStatus, then deserialize the body into
 * a Response. Author and publication-place lists are fetched only when their caches report being
 * empty and are kept in instance fields. Long loops over links report percentage progress through
 * the ProgressChanged event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using RalreLin.Common.Extensions;
using RalreLin.Common.Authentication;
using RalreLin.Common.Links;
using RalreLin.Common.Logging;
using RalreLin.Common.Logic;
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Properties;
using RalreLin.Common.Services.LexApi;
using RalreLin.Common.Services.LexApi.Adapters;
using RalreLin.Common.Services.LexApi.Rest;
using RalreLin.Common.Services.LexApi.Rest.Documents;
using RalreLin.Common.Signatures;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using File = RalreLin.Common.Services.LexApi.File;

namespace RalreLin.Common.Services
{
    public partial class LexApiService : ILexApiService
    {
        /// <summary>
        /// _restFactory builds every HttpWebRequest sent here, while _contentFormatter and
        /// _htmlConverter are handed to each new LinkAdapter.
        /// </summary>
        private readonly ILexApiRestFactory _restFactory;
        private readonly ISimpleContentFormatterLogic _contentFormatter;
        private readonly IAuthenticationContext _authenticationContext;
        /// <summary>
        /// Lazily filled lookups: authors are loaded by CacheAuthors on a bibliography search, and
        /// publication places by CachePublicationPlaces on the first judgment link that carries a
        /// publication place. Each is fetched only while its Contains check reports it empty.
        /// </summary>
        private readonly BibliographyAuthors _bibliographyAuthors;
        private readonly PublicationPlaces _publicationPlaces;
        private readonly IHtmlConverter _htmlConverter;

        /// <summary>
        /// Logger takes general diagnostics; RequestsLogger receives the per-call request and
        /// status lines written by CheckResponseAndLog.
        /// </summary>
        private static readonly ILog Logger = Logging.Logger.GetLoggerInstance(typeof(LexApiService));
        private static readonly ILog RequestsLogger = Logging.Logger.GetBadRequestsLogger();
        /// <summary>
        /// Carries a percentage while the link loops run; RaiseProgressChanged invokes it directly,
        /// so handlers run on the calling thread.
        /// </summary>
        public event Action<int> ProgressChanged;

        /// <summary>
        /// Only the REST factory, formatter and authentication context are injected; the caches and
        /// HTML converter are created per service instance, so cached authors and publication
        /// places are not shared between instances.
        /// </summary>
        public LexApiService(ILexApiRestFactory restFactory, ISimpleContentFormatterLogic contentFormatter, IAuthenticationContext authenticationContext)
        {
            _restFactory = restFactory;
            _contentFormatter = contentFormatter;
            _authenticationContext = authenticationContext;
            _bibliographyAuthors = new BibliographyAuthors();
            _publicationPlaces = new PublicationPlaces();
            _htmlConverter = new HtmlConverter();
        }

        /// <summary>
        /// Checks each link against the API and updates it in place. On success the link gets its
        /// resolved nro, adapted unit data, optional theses, preview text and point in time; on
        /// failure it gets an error message through SetError. Responses, content and editorial unit
        /// ids are memoised per "nro:version" key, so repeated links to one document version cost
        /// one fetch, except synonym act signatures, which are fetched again each time.
        /// </summary>
        public void VerifyAndUpdateLinksData(ref IList<Link> links, DateTime? pointInTime = null)
        {
            // An empty list returns at once without raising any progress event.
            if (links.Count == 0)
            {
                return;
            }

            // Per-call caches sharing one key: the raw Response, the document content, and the id
            // attribute values found in that content.
            var linkAdapter = new LinkAdapter(_contentFormatter, _htmlConverter);
            var results = new Dictionary<string, Response>();
            var linkContents = new Dictionary<string, string>();
            var linkEditorialUnits = new Dictionary<string, List<string>>();

            for (var i = 0; i < links.Count; i++)
            {
                var link = links[i];
                
                // Links without a signature, or with one marked incorrect, are never sent to the
                // API; they only get an error message.
                if (link.Signature == null)
                {
                    link.SetError(Properties.Resources.LexApiService_ErrorMessage_ActNotFound);
                    continue;
                }

                if (link.Signature.Incorrect)
                {
                    link.SetError(link.Signature.ErrorMessage);
                    continue;
                }

                // The key starts from the link's current nro and version and is rebuilt after a
                // fetch from the values the API returned. Two links that start differently but
                // resolve to one document version therefore share an entry: nro "123" with version
                // 0 whose fetch returns version 5 ends up under "123:5".
                var key = link.Nro + ":" + link.Version;

                try
                {
                    // A cache hit skips the fetch, but synonym act signatures are fetched again
                    // even when their key is already stored.
                    if (!results.ContainsKey(key) || (link.Signature is LinkActSignature && ((LinkActSignature)link.Signature).IsSynonym))
                    {
                        var response = FetchLink(link, pointInTime);

                        if (response.Results != null)
                        {
                            var result = response.Results.FirstOrDefault();

                            // With several results, the one whose nro equals the link's current
                            // nro is taken; a single result is used as it is.
                            if (response.Results.Count > 1)
                            {
                                result = response.Results.FirstOrDefault(l => link.Nro == l.GetValueOrDefault<string, object, long>("nro", 0L).ToString());
                            }

                            // The link's nro is overwritten with the API's value before content is
                            // fetched, so the later key lookup and thesis fetch use the resolved
                            // number. A missing nro or version reads as 0.
                            link.Nro = result.GetValueOrDefault<string, object, long>("nro", 0L).ToString();
                            var version = result.GetValueOrDefault<string, object, long>("version", 0L).Value;
                            // Content is loaded for the version the API returned, not the link's
                            // own Version.
                            var content = GetContent(link.Nro, version, pointInTime);

                            key = link.Nro + ":" + version;

                            // Only the first response for a key is stored; a synonym refetch that
                            // resolves to an already stored key leaves the stored entries as they
                            // were.
                            if (!results.ContainsKey(key))
                            {
                                results.Add(key, response);
                                linkContents.Add(key, content);
                                linkEditorialUnits.Add(key, this.BuildEditorialUnitsFromContent(content));
                            }
                        }
                        else
                        {
                            // FetchLink sets Results to null when nothing survives its filters, so
                            // this branch covers both an empty answer and a filtered-out one. The
                            // message depends on the signature kind, and synonyms are reported as
                            // an authorization problem.
                            if (link.Signature.IsJudgment)
                            {
                                link.SetError(Properties.Resources.LexApiService_ErrorMessage_JudgmentNotFound);
                            }
                            else if (link.Signature is LinkActSignature && ((LinkActSignature)link.Signature).IsSynonym)
                            {
                                link.SetError(Properties.Resources.LexApiService_ErrorMessage_Unauthorized);
                            }
                            else
                            {
                                link.SetError(Properties.Resources.LexApiService_ErrorMessage_ActNotFound);
                            }
                        }
                    }

                    // Reached after a fresh fetch and on a cache hit alike. When the fetch failed
                    // and no earlier link stored the same key, this block is skipped and the link
                    // keeps its error.
                    if (results.ContainsKey(key))
                    {
                        // Same result selection as above, now made against the stored response.
                        var result = results[key].Results.FirstOrDefault();

                        if (results[key].Results.Count > 1)
                        {
                            result = results[key].Results.FirstOrDefault(l => link.Nro == l.GetValueOrDefault<string, object, long>("nro", 0L).ToString());
                        }

                        // Adapt receives the stored editorial unit ids and returns a success flag;
                        // theses, preview and point in time are filled in only on success,
                        // otherwise the link is marked as unit not found.
                        var linkAdapted = linkAdapter.Adapt(result, linkEditorialUnits[key], link);

                        if (linkAdapted)
                        {
                            if (link.HasThesis)
                            {
                                link.Thesises = this.GetThesises(link, pointInTime);
                            }

                            link.PreviewText = linkAdapter.CreateContentPreview(linkContents[key], link);
                            link.PointInTime = pointInTime;
                        }
                        else
                        {
                            link.SetError(Properties.Resources.LexApiService_ErrorMessage_UnitNotFound);
                        }
                    }

                    // Progress is raised every tenth link as the share of links started: i = 20 of
                    // 50 links gives 40. Because i stays below the count, the last value raised is
                    // below 100.
                    if (i % 10 == 0)
                    {
                        RaiseProgressChanged((int)(i * 100.0 / links.Count));
                    }
                }
                catch (System.Exception)
                {
                    // Any exception for one link, including web and authorization exceptions from
                    // the fetch helpers, becomes an unknown-error message on that link without
                    // logging, and the loop moves on.
                    link.SetError(Properties.Resources.LexApiService_ErrorMessage_UnknownError);
                }
            }
        }

        /// <summary>
        /// Resolves each link and expands it into the links it covers, returning a map from every
        /// input link to its produced links. Fetches are cached by signature text. The input link
        /// is not adapted itself: clones produced by LinkAdapter.GetLinksFromRange are adapted
        /// instead, while each failure path adds one clone of the input link carrying its error.
        /// </summary>
        public Dictionary<Link, List<Link>> UpdateLinksData(ref IList<Link> links, DateTime? pointInTime = null)
        {
            if (links.Count == 0)
            {
                return new Dictionary<Link, List<Link>>();
            }

            var linkAdapter = new LinkAdapter(_contentFormatter, _htmlConverter);
            var results = new Dictionary<string, Response>();
            var linkContents = new Dictionary<string, string>();
            var linkEditorialUnits = new Dictionary<string, List<string>>();
            var allLinks = new Dictionary<Link, List<Link>>();

            for (var i = 0; i < links.Count; i++)
            {
                var link = links[i];

                try
                {
                    // Each input link gets its entry before any check, so even rejected links
                    // appear in the returned map.
                    allLinks.Add(link, new List<Link>());

                    if (link.Signature == null)
                    {
                        link.SetError(Properties.Resources.LexApiService_ErrorMessage_ActNotFound);
                        allLinks[link].Add(link.Clone());
                        continue;
                    }

                    if (link.Signature.Incorrect)
                    {
                        link.SetError(link.Signature.ErrorMessage);
                        allLinks[link].Add(link.Clone());
                        continue;
                    }

                    // The cache key is the signature text, so two links with the same signature
                    // share one fetch even if their nro or version differ.
                    var signature = link.Signature.ToString();

                    if (!results.ContainsKey(signature))
                    {
                        // The response is stored even when empty, so a repeated signature is not
                        // fetched again; content and editorial units are stored only when the
                        // response has results.
                        var response = FetchLink(link, pointInTime);
                        results.Add(signature, response);

                        if (response.Size > 0 && response.Results.Count > 0)
                        {
                            // Unlike the verify pass, the first result is taken without matching
                            // the nro, and its nro and version are used to load the content.
                            link.Nro = response.Results.FirstOrDefault().GetValueOrDefault<string, object, long>("nro", 0L).ToString();
                            var version = response.Results.FirstOrDefault().GetValueOrDefault<string, object, long>("version", 0L).Value;
                            var content = GetContent(link.Nro, version, pointInTime);

                            linkContents.Add(signature, content);
                            linkEditorialUnits.Add(signature, this.BuildEditorialUnitsFromContent(content));
                        }
                    }

                    // The range expansion runs once per result of the stored response, so a
                    // response with two results yields the range links twice, each set adapted to
                    // its own result.
                    if (results[signature].Results != null)
                    {
                        foreach (var result in results[signature].Results)
                        {
                            // GetLinksFromRange gets a clone, so the expansion leaves the input
                            // link as it was. Each range link is added to the map before
                            // adaptation, so it is returned even when adaptation fails.
                            var rangeLinks = linkAdapter.GetLinksFromRange(linkContents[signature], link.Clone());
                            
                            foreach(var rangeLink in rangeLinks)
                            {
                                allLinks[link].Add(rangeLink);
                                
                                // A failed Adapt marks the range link as unit not found, but
                                // unlike the verify pass its theses, preview and point in time are
                                // still filled in.
                                if (!linkAdapter.Adapt(result, linkEditorialUnits[signature], rangeLink))
                                {
                                    rangeLink.SetError(Properties.Resources.LexApiService_ErrorMessage_UnitNotFound);
                                }

                                if (rangeLink.HasThesis)
                                {
                                    rangeLink.Thesises = this.GetThesises(rangeLink, pointInTime);
                                }

                                rangeLink.PreviewText = linkAdapter.CreateContentPreview(linkContents[signature], rangeLink);
                                rangeLink.PointInTime = pointInTime;
                            }
                        }
                    }
                    else
                    {
                        if (link.Signature.IsJudgment)
                        {
                            link.SetError(Properties.Resources.LexApiService_ErrorMessage_JudgmentNotFound);
                        }
                        else
                        {
                            link.SetError(Properties.Resources.LexApiService_ErrorMessage_ActNotFound);
                        }
                        allLinks[link].Add(link.Clone());
                    }

                    // Same every-tenth-link progress rule as in VerifyAndUpdateLinksData.
                    if (i % 10 == 0)
                    {
                        RaiseProgressChanged((int)(i * 100.0 / links.Count));
                    }
                }
                catch (System.Exception e)
                {
                    // The entry for this link already exists here, either from the first statement
                    // of the try or, when the same link object occurs twice and that Add throws,
                    // from its earlier occurrence.
                    Logger.Error("Unexpected error while trying to adapt link", e);
                    link.SetError(Properties.Resources.LexApiService_ErrorMessage_UnknownError);
                    allLinks[link].Add(link.Clone());
                }
            }

            return allLinks;
        }

        /// <summary>
        /// Loads change events for every link with an nro between lastUpdateDate and latestDate,
        /// which defaults to today. It groups them by nro, passes the grouping through
        /// RemoveUnnecessaryEvents, and lets LinkChangesAdapter apply each link's events to that
        /// link. Progress jumps to 40 after the fetch, and the remaining 60 points are spread over
        /// the adaptation loop.
        /// </summary>
        public void UpdateLinksChangesData(IList<Link> links, DateTime lastUpdateDate, DateTime? latestDate = null)
        {
            var results = GetEventsForLinks(links, lastUpdateDate, latestDate);
            RaiseProgressChanged(40);
            var events = ConvertResponseToDictionary(results);
            RemoveUnnecessaryEvents(events);

            var linkChangesAdapter = new LinkChangesAdapter();

            for (var i = 0; i < links.Count; i++)
            {
                Link link = links[i];

                if (i % 10 == 0)
                {
                    // Example: i = 50 of 100 links gives eventProgress 50 and a reported progress
                    // of 40 + 50 * 60 / 100 = 70.
                    var eventProgress = (int)(i * 100.0 / links.Count);
                    RaiseProgressChanged(40 + (eventProgress * 60 / 100));
                }

                // Links without an nro, or without events in the window, are left untouched.
                if (link.Nro == null || !events.ContainsKey(link.Nro))
                {
                    continue;
                }

                var linkEvents = events[link.Nro];
                linkChangesAdapter.Adapt(linkEvents, link);
            }
        }

        /// <summary>
        /// Requests events for the distinct non-null nros one at a time. Any window of 30 days or
        /// more is split into consecutive chunks, and each chunk is passed to the paging overload
        /// of GetEventsForNros.
        /// </summary>
        private List<Dictionary<string, object>> GetEventsForLinks(IList<Link> links, DateTime dateFrom, DateTime? dateTo)
        {
            var allResults = new List<Dictionary<string, object>>();

            var requestNros = links.Select(l => l.Nro)
                .Where(nro => nro != null)
                .Distinct()
                .ToList();

            // Dividing by one makes pageCount equal to the number of distinct nros, and because i
            // stays below the count, pageSize is always 1, so each range holds only the nro at
            // index i.
            var pageCount = requestNros.Count / 1;

            for (var i = 0; i < pageCount; i++)
            {
                int pageSize = requestNros.Count - i >= 1 ? 1 : requestNros.Count - i;
                var range = requestNros.GetRange(i, pageSize);

                DateTime from = dateFrom;
                // A missing end date becomes today's date at midnight, computed again for each
                // nro.
                DateTime to = dateTo ?? DateTime.Now.Date;

                if (to <= from || (to.Date - from.Date).TotalDays < 30) // API has an issue with request page size changing always to 10 for few days back.
                {
                    // An inverted window also takes this branch, and the overload below then
                    // answers it with an empty list without sending a request.
                    allResults.AddRange(GetEventsForNros(range, from, to));
                }
                else
                {
                    // Chunks are inclusive spans of 30 days, the last one clipped to the end.
                    // Traced with from at day 0 and to at day 72: the pairs are days 0 to 29, 30
                    // to 59 and 60 to 72, and the loop ends when pageTo reaches day 73.
                    var pageDays = new Dictionary<DateTime, DateTime>();

                    DateTime pageFrom;
                    DateTime pageTo = from;
                    DateTime pageDaysTo = from.AddDays(29);

                    while (pageTo <= to)
                    {
                        pageDays.Add(pageTo, pageDaysTo);
                        pageTo = pageDaysTo.AddDays(1);
                        pageDaysTo = pageTo.AddDays(29);

                        if (pageDaysTo > to)
                        {
                            pageDaysTo = to;
                        }
                    }

                    foreach (var pageDay in pageDays)
                    {
                        pageFrom = pageDay.Key;
                        pageTo = pageDay.Value;

                        allResults.AddRange(GetEventsForNros(range, pageFrom, pageTo));
                    }
                }
            }

            return allResults;
        }

        // In case of too many events we have to do it in a few pages.
        private List<Dictionary<string, object>> GetEventsForNros(List<string> requestNros, DateTime dateFrom, DateTime dateTo)
        {
            // Pages through events for one window 45 at a time, collecting every result dictionary
            // returned.
            var allResults = new List<Dictionary<string, object>>();
            List<object> events;
            List<Dictionary<string, object>> results;
            int page = 0;
            int pageSize = 45;

            do
            {
                var from = page * pageSize;
                results = GetEventsForNros(requestNros, dateFrom, dateTo, from, pageSize);
                // Only the first result's "events" list decides whether another page is needed:
                // the loop stops when that list is missing, empty or shorter than 45. Counts of
                // 45, 45 and 12 mean three requests with from set to 0, 45 and 90. A last page of
                // exactly 45 costs one more request that returns nothing.
                events = results?.Count > 0 ? results[0].GetValueOrDefault<string, object, IEnumerable<object>>("events", null)?.ToList() : null;

                if (results?.Count > 0)
                {
                    allResults.AddRange(results);
                }

                page++;
            } while (events != null && events.Count > 0 && events.Count == pageSize);

            return allResults;
        }

        private List<Dictionary<string, object>> GetEventsForNros(List<string> requestNros, DateTime dateFrom, DateTime dateTo, int from, int size)
        {
            // An inverted window returns an empty list without any request.
            if (DateTime.Compare(dateFrom, dateTo) > 0) return new List<Dictionary<string, object>>();

            // The nros are joined with ';', and both dates are sent as yyyy-MM-dd, so any time of
            // day is dropped.
            var parameters = $"?nros={string.Join(";", requestNros)}&size={size}&from={from}&dateFrom={dateFrom:yyyy-MM-dd}&dateTo={dateTo:yyyy-MM-dd}";

            var request = _restFactory.CreateEventsRequest(parameters);

            HttpWebResponse response;

            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exception)
            {
                // GetResponse throws WebException for error status codes. Taking the response from
                // the exception lets the status be logged and mapped by HandleResponseStatus
                // instead of escaping here. If no response arrived at all, the exception escapes.
                if (exception.Response == null) throw;
                response = (HttpWebResponse)exception.Response;
            }

            // The status is logged before it is mapped; a 400 or 500 answer passes
            // HandleResponseStatus, and its body is then parsed like a normal one.
            CheckResponseAndLog(response, request, "UpdateLinksChangesData");
            HandleResponseStatus(response);

            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                string data = stream.ReadToEnd();
                Response responseData = JsonConvert.DeserializeObject<Response>(data);
                // A body without results gives null Results, which the caller treats as no events.
                return responseData.Results;
            }
        }

        /// <summary>
        /// The file getters differ only in the factory request and the Accept value and extension
        /// they pass to GetFile.
        /// </summary>
        public File GetDocxFile(Link link)
        {
            var request = _restFactory.CreateDocxDocumentRequest(link);
            return GetFile(link, request, "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx");
        }

        public File GetPdfFile(Link link)
        {
            var request = _restFactory.CreatePdfDocumentRequest(link);
            return GetFile(link, request, "application/pdf", "pdf");
        }

        public string GetContent(Link link, DateTime? pointInTime = null)
        {
            // Uses the nro and version stored on the link as they are, without resolving them
            // first.
            return GetContent(link.Nro, link.Version, pointInTime);
        }

        /// <summary>
        /// Fetches one document's content for an nro, version and optional point in time, returning
        /// the "content" field of result index 0.
        /// </summary>
        public string GetContent(string nro, long version, DateTime? pointInTime = null)
        {
            var request = _restFactory.CreateDocumentsRequest();
            var limiter = SearchFactory.CreateForContent(nro, pointInTime, version);
            this.AddBodyToRequest(request, limiter);
            // Unlike the events call, a WebException thrown by GetResponse for an error status is
            // not caught here and reaches the caller.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            CheckResponseAndLog(response, request, "GetContent");
            HandleResponseStatus(response);

            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                string data = stream.ReadToEnd();
                Response responseData = JsonConvert.DeserializeObject<Response>(data);
                return responseData.GetResult<string>(0, "content");
            }
        }

        /// <summary>
        /// Pages through a link's theses, passing the page counter to
        /// SearchFactory.CreateForThesis, until a page comes back with no results. Each entry
        /// becomes a Thesis from its "content" and "objectValidity" fields, and the final empty
        /// page still costs one request.
        /// </summary>
        public List<Thesis> GetThesises(Link link, DateTime? pointInTime = null)
        {
            if (!link.HasThesis)
            {
                // Callers must check HasThesis first; both link loops do so before calling.
                throw new ArgumentException("Link doesn't have thesis.");
            }

            var thesises = new List<Thesis>();
            int counter = 0;

            List<Dictionary<string, object>> results;

            do
            {
                var request = _restFactory.CreateDocumentsRequest();
                var limiter = SearchFactory.CreateForThesis(link.Nro, pointInTime, counter);
                this.AddBodyToRequest(request, limiter);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                CheckResponseAndLog(response, request, "GetThesises");
                HandleResponseStatus(response);

                using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                {
                    string data = stream.ReadToEnd();
                    Response responseData = JsonConvert.DeserializeObject<Response>(data);
                    results = responseData.Results;

                    // The number of entries read from a page is taken from Size, not from the
                    // length of Results.
                    for (int i = 0; i < responseData.Size; i++)
                    {
                        string content = responseData.GetResult<string>(i, "content");
                        string validity = responseData.GetResult<string>(i, "objectValidity");
                        thesises.Add(new Thesis(content, validity));
                    }
                }

                counter++;
            }
            while (results != null && results.Count > 0);

            return thesises;
        }

        /// <summary>
        /// Searches the bibliography once through author names matched against the cached author
        /// list and once by title text, then returns the union ordered by Pn.
        /// </summary>
        public IList<BibliographyEntry> GetBibliographyEntries(string filter)
        {
            if(!_bibliographyAuthors.ContainsAuthors)
            {
                Logger.Debug("Authors not found, fetching from API.");
                CacheAuthors();
            }

            var vagueFilter = false;
            var byAuthor = GetBibliographyEntriesByAuthor(filter, ref vagueFilter);
            var byTitle = GetBibliographyEntriesByTitle(filter, ref vagueFilter);

            Logger.DebugFormat("{0} entries found by title, {1} by author.", byTitle.Count, byAuthor.Count);

            // The join yields each title entry that shares an nro with an author entry, and those
            // are removed from the title list. Author hits with nros 1 and 2 plus title hits with
            // nros 2 and 3 leave entries 1, 2 and 3.
            var duplicates = byAuthor.Join(byTitle, a => a.Nro, t => t.Nro, (a, t) => t).ToList();
            duplicates.ForEach(e => byTitle.Remove(e));

            var entries = byAuthor.Concat(byTitle).OrderBy(e => e.Pn).ToList();

            Logger.DebugFormat("{0} entries returned after cleanup.", entries.Count);
            return entries;
        }

        public bool CheckIfUserIsAuthorized()
        {
            // Authorization is probed by looking up the signature of a fixed nro. Only
            // UnauthorizedAccessException or a 401 answer means not authorized; other failures
            // propagate.
            try
            {
                this.GetSignature("16785996");
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (WebException exception) when ((exception.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the jurisprudence signature when present, otherwise the normal one. When the
        /// first result has neither, it throws UnauthorizedAccessException, which
        /// CheckIfUserIsAuthorized reads as no access.
        /// </summary>
        public string GetSignature(string nro, DateTime? pointInTime = null)
        {
            var request = _restFactory.CreateDocumentsRequest();
            var limiter = SearchFactory.CreateForSignature(nro, pointInTime);
            this.AddBodyToRequest(request, limiter);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            CheckResponseAndLog(response, request, "GetSignature");
            HandleResponseStatus(response);

            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                string data = stream.ReadToEnd();
                Response responseData = JsonConvert.DeserializeObject<Response>(data);
                var normalSignature = responseData.GetResult<string>(0, "signature");
                var jurisprudenceSignature = responseData.GetResult<string>(0, "jurisprudenceSignature");

                if (normalSignature == null && jurisprudenceSignature == null)
                {
                    throw new UnauthorizedAccessException();
                }

                return jurisprudenceSignature ?? normalSignature;
            }
        }

        /// <summary>
        /// Serializes the search as camelCase JSON, leaving out null properties, and writes it to
        /// the request stream. It must run before GetResponse, because the body has to be written
        /// and the stream closed before the response is requested.
        /// </summary>
        private void AddBodyToRequest(HttpWebRequest request, Search search)
        {
            using (var postStream = new StreamWriter(request.GetRequestStream()))
            {
                var settings = new JsonSerializerSettings();
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                settings.NullValueHandling = NullValueHandling.Ignore;

                var json = JsonConvert.SerializeObject(search, settings);
                postStream.Write(json);
                postStream.Flush();
                postStream.Close();
            }
        }

        /// <summary>
        /// Maps status codes: 401 throws UnauthorizedAccessException, 200 only logs, 400 and 500
        /// pass without a message, and any other code is logged and throws ApiException with
        /// InvalidResponseException. Callers go on to read the body for every code that passes.
        /// </summary>
        private void HandleResponseStatus(HttpWebResponse response)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.InternalServerError:
                    break;
                case HttpStatusCode.Unauthorized:
                    Logger.Info("Not authorized to access API.");
                    throw new UnauthorizedAccessException();
                case HttpStatusCode.OK:
                    Logger.DebugFormat("Successful call to API.");
                    break;
                case HttpStatusCode.BadRequest:
                    break;
                default:
                    Logger.ErrorFormat("Unexpected response with code {0}. Skipping.", response.StatusCode);
                    throw new ApiException(ApiErrorCode.InvalidResponseException, string.Format("Unexpected response with code {0}: {1}. Skipping.", response.StatusCode, null));
            }
        }

        /// <summary>
        /// Searches for the document a link points at: by publication place for judgment links
        /// whose publisher resolved to a number, otherwise with the search built by
        /// CreateForUpdate. The results are then narrowed to valid link types and to entries that
        /// IsSignatureEquals accepts.
        /// </summary>
        private Response FetchLink(Link link, DateTime? pointInTime)
        {
            var request = _restFactory.CreateDocumentsRequest();
            var publicationPlace = this.GetPublicationPlaceForJudgmentLink(link);
            var limiter = publicationPlace == null || !publicationPlace.PublisherNr.HasValue
                ? SearchFactory.CreateForUpdate(link, pointInTime)
                : SearchFactory.CreateForSearchByPublicationPlace(publicationPlace.PublisherNr.Value, publicationPlace.Year,
                    publicationPlace.Issue, publicationPlace.Position, pointInTime);

            this.AddBodyToRequest(request, limiter);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            CheckResponseAndLog(response, request, "FetchLink");
            HandleResponseStatus(response);

            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                var data = stream.ReadToEnd();

                var responseParsed = JsonConvert.DeserializeObject<Response>(data);

                //If response has common type filter only common ones
                if (responseParsed.Size > 0)
                {
                    // Both filters test Size, which keeps the API's original count after the first
                    // filter, so the second one runs even when the first left an empty list.
                    responseParsed.Results = responseParsed.Results
                        .Where(x => DocumentMainType.ValidLinkTypes.Contains(x["documentMainType"])).ToList();
                }

                //if still has any other return it for later check
                if(responseParsed.Size > 0)
                {
                    responseParsed.Results = responseParsed.Results.Where(x => IsSignatureEquals(x, link)).ToList();
                }

                // Nothing left after filtering reads as nothing found.
                if (responseParsed.Results != null && responseParsed.Results.Count == 0)
                {
                    // Callers test Results for null, so an empty list is turned into null with
                    // Size 0.
                    responseParsed.Results = null;
                    responseParsed.Size = 0;
                }
                return responseParsed;
            }
        }

        /// <summary>
        /// For judgment links we need extra step
        /// to get precise publicationPlace for proper replacement search.
        /// The publisher name has to be also resolved to have publisherNr!
        /// </summary>
        private PublicationPlace GetPublicationPlaceForJudgmentLink(Link link)
        {
            PublicationPlace publicationPlace = null;
            // Only signatures of type OrzeczenieMiejscePublikacji carry a publication place; every
            // other link returns null here.
            if (link.Signature.Type == SignatureType.OrzeczenieMiejscePublikacji)
            {
                var linkJudgmentSignature = (LinkJudgmentSignature)link.Signature;
                publicationPlace = linkJudgmentSignature.PublicationPlace;

                if (publicationPlace != null)
                {
                    if (!_publicationPlaces.ContainsPublicationPlaces)
                    {
                        CachePublicationPlaces();
                    }

                    // The publisher name is looked up in the cached list. When it resolves, the
                    // number is written into the signature's own PublicationPlace object, so the
                    // link keeps it afterwards. Without a resolved number, FetchLink falls back to
                    // CreateForUpdate.
                    var resolvedPlace = _publicationPlaces.FindByName(publicationPlace.PublisherName);

                    if (resolvedPlace != null && resolvedPlace.PublisherNr.HasValue)
                    {
                        publicationPlace.PublisherNr = resolvedPlace.PublisherNr;
                    }
                }
            }

            return publicationPlace;
        }

        /// <summary>
        /// Decides whether an API result belongs to the link, and a matching nro accepts it at
        /// once. Otherwise, when a normal signature exists, its comparison ignoring case is final,
        /// with act signatures cut at the first space, so "AB12 extra" is compared as "AB12". A
        /// result with neither signature field is accepted.
        /// </summary>
        private bool IsSignatureEquals(Dictionary<string, object> result, Link link)
        {
            if (link.Nro == result["nro"].ToString())
            {
                return true;
            }
            if (result.ContainsKey("signature") && result["signature"] != null)
            {
                var normalSignature = (string)result["signature"];

                if (link.Signature is LinkActSignature && normalSignature.Contains(" "))
                {
                    normalSignature = normalSignature.Substring(0, normalSignature.IndexOf(" ", StringComparison.CurrentCulture));
                }

                return string.Equals(normalSignature, link.Signature.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }

            if (result.ContainsKey("jurisprudenceSignature") && result["jurisprudenceSignature"] != null)
            {
                // Only the first element of the jurisprudence signature array is used. For "A;B"
                // the whole text is compared first, then "A", and both comparisons are
                // case-sensitive.
                var jurisprudenceSignature = (result["jurisprudenceSignature"] as JArray).First().ToString();

                if (string.Equals(jurisprudenceSignature, link.Signature.ToString(), StringComparison.CurrentCulture))
                    return true;

                if (jurisprudenceSignature.Contains(";"))
                {
                    jurisprudenceSignature = jurisprudenceSignature.Substring(0, jurisprudenceSignature.IndexOf(";"));
                }

                return string.Equals(jurisprudenceSignature, link.Signature.ToString(), StringComparison.CurrentCulture);
            }

            return true;
        }

        /// <summary>
        /// Collects the value of every id attribute on any element of the content parsed as XML, in
        /// document order. Blank content gives an empty list, and so does content that fails to
        /// parse, after the error is logged.
        /// </summary>
        private List<string> BuildEditorialUnitsFromContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return new List<string>();
            }

            try
            {
                var contentXml = XDocument.Parse(content);
                return contentXml.Descendants().Attributes("id").Select(d => d.Value).ToList();
            }
            catch (System.Exception e)
            {
                Logger.Error(e);
                return new List<string>();
            }
        }

        private void RaiseProgressChanged(int progress)
        {
            // The null-conditional call does nothing when no handler is attached.
            this.ProgressChanged?.Invoke(progress);
        }

        /// <summary>
        /// Fetches the author list as the "authors" facet of a dedicated search and stores it in
        /// _bibliographyAuthors for later name matching.
        /// </summary>
        private void CacheAuthors()
        {
            var limiter = SearchFactory.CreateForAuthors();
            var request = _restFactory.CreateDocumentsRequest();
            this.AddBodyToRequest(request, limiter);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            CheckResponseAndLog(response, request, "CacheAuthors");
            HandleResponseStatus(response);

            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                string data = stream.ReadToEnd();
                Response responseData = JsonConvert.DeserializeObject<Response>(data);
                Dictionary<string, object> facets = responseData.Facets;
                var authors = facets["authors"] as IEnumerable<object>;

                _bibliographyAuthors.StoreAuthors(authors);
                Logger.DebugFormat("{0} authors cached.", _bibliographyAuthors.GetAuthors().Count);
            }
        }

        /// <summary>
        /// Fetches publication places from the "editionPlaceStructured" facet and stores them. An
        /// empty store afterwards is logged as an error but not thrown, so the next judgment link
        /// with a publication place triggers this fetch again.
        /// </summary>
        private void CachePublicationPlaces()
        {
            Logger.Debug("Fetching PublicationPlaces");
            var limiter = SearchFactory.CreateForPublicationPlaces();
            var request = _restFactory.CreateDocumentsRequest();
            this.AddBodyToRequest(request, limiter);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            CheckResponseAndLog(response, request, "CachePublicationPlaces");
            HandleResponseStatus(response);

            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                string data = stream.ReadToEnd();
                Response responseData = JsonConvert.DeserializeObject<Response>(data);
                Dictionary<string, object> facets = responseData.Facets;
                var publicationPlaces = facets["editionPlaceStructured"];
                _publicationPlaces.StorePublicationPlaces(publicationPlaces as IEnumerable<object>);

                Logger.DebugFormat("{0} authors cached.", _bibliographyAuthors.GetAuthors().Count);

                if (!_publicationPlaces.ContainsPublicationPlaces)
                {
                    Logger.Error("Publication places request not returned any items !!");
                }
            }
        }

        private List<BibliographyEntry> GetBibliographyEntriesByAuthor(string filter, ref bool vagueFilter)
        {
            // Matches the filter against the cached author names and searches with their Nrs
            // values; when no author matches, no request is sent.
            var authors = _bibliographyAuthors.SearchAuthors(filter).Select(a => a.Nrs.ToString()).ToList();

            if (authors.Count == 0)
                return new List<BibliographyEntry>();

            return GetBibliographyEntries(ref vagueFilter, authors: authors);
        }

        private List<BibliographyEntry> GetBibliographyEntriesByTitle(string filter, ref bool vagueFilter)
        {
            return this.GetBibliographyEntries(ref vagueFilter, filter);
        }

        /// <summary>
        /// Pages through bibliography search results for a title filter or an author list, then
        /// adapts each raw entry with BibliographyAdapter and keeps only those it accepts.
        /// </summary>
        private List<BibliographyEntry> GetBibliographyEntries(ref bool vagueFilter, string filter = null, List<string> authors = null)
        {
            var page = 0;
            var maxPages = 1;
            var entries = new List<Dictionary<string, object>>();

            do
            {
                var request = _restFactory.CreateDocumentsRequest();
                var limiter = SearchFactory.CreateForBibliography(filter, authors, page);
                this.AddBodyToRequest(request, limiter);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                CheckResponseAndLog(response, request, "GetBibliographyEntries");
                HandleResponseStatus(response);

                using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                {
                    string data = stream.ReadToEnd();
                    Response responseData = JsonConvert.DeserializeObject<Response>(data);

                    if (responseData != null && responseData.Results != null)
                    {
                        entries.AddRange(responseData.Results);
                    }

                    // The page count is computed once, from the first page's AllDocumentCount, and
                    // capped at 10. For a count of twice BibliographyPageSize plus one, the
                    // division gives 2 and the remainder adds 1, so three pages are read. When the
                    // count is at or below one page, maxPages stays 1 and only page 0 is read.
                    if (maxPages <= 1 && responseData != null && responseData.AllDocumentCount > SearchFactory.BibliographyPageSize)
                    {
                        var remainder = responseData.AllDocumentCount % SearchFactory.BibliographyPageSize;
                        maxPages = responseData.AllDocumentCount / SearchFactory.BibliographyPageSize;
                        if (remainder > 0) maxPages++;
                        maxPages = Math.Min(maxPages, 10);
                    }
                }

                page++;

            } while (page < maxPages);

            var bibliographyAdapter = new BibliographyAdapter();
            var entriesAdapted = new List<BibliographyEntry>();

            foreach (var entry in entries)
            {
                var entryAdapted = new BibliographyEntry();

                if (bibliographyAdapter.Adapt(entry, entryAdapted))
                {
                    entriesAdapted.Add(entryAdapted);
                }
            }

            // Set to true when at least BibliographyPageSize entries were adapted; this method
            // never sets it back to false.
            if (entriesAdapted.Count >= SearchFactory.BibliographyPageSize)
            {
                vagueFilter = true;
            }

            return entriesAdapted;
        }

        /// <summary>
        /// Groups raw event results by nro as a string, appending event lists when one nro appears
        /// in several results, as it does across pages and date chunks. Results without an nro or
        /// an events list are skipped, and a null input gives an empty map.
        /// </summary>
        private Dictionary<string, List<object>> ConvertResponseToDictionary(List<Dictionary<string, object>> results)
        {
            var events = new Dictionary<string, List<object>>();

            if (results == null)
            {
                return events;
            }

            foreach (var result in results)
            {
                if (!result.ContainsKey("nro"))
                {
                    continue;
                }

                var nro = result.GetValueOrDefault<string, object, long>("nro", null);
                if (!nro.HasValue)
                {
                    continue;
                }

                var eventsList = result.GetValueOrDefault<string, object, IEnumerable<object>>("events", null)?.ToList();
                if (eventsList == null)
                {
                    continue;
                }

                var nroString = nro.ToString();

                if (!events.ContainsKey(nroString))
                {
                    events.Add(nroString, eventsList);
                }
                else
                {
                    events[nroString].AddRange(eventsList);
                }
            }
            return events;
        }

        private void CheckResponseAndLog(HttpWebResponse response, HttpWebRequest request, string methodName = "")
        {
            // Runs for every logged call whatever the status: a separator, the caller's name when
            // given, the request method and URI, then the status code and description.
            RequestsLogger.Info("----------------------------------------------------");

            if(!string.IsNullOrEmpty(methodName))
            {
                RequestsLogger.Info("Calling function: " + methodName);
            }

            RequestsLogger.InfoFormat("HTTP {0} {1}", request.Method, request.RequestUri);
            RequestsLogger.InfoFormat("{0} {1}", response.StatusCode, response.StatusDescription);
        }

        /// <summary>
        /// Downloads the whole response body into memory and returns it with a file name made of
        /// the link's signature plus the extension, with invalid file-name characters replaced by a
        /// space. A link without a signature gets just the extension, such as ".pdf". Unlike the
        /// JSON calls, this request is not logged.
        /// </summary>
        private File GetFile(Link link, HttpWebRequest request, string fileAcceptHeader, string fileExtension)
        {
            request.Accept = fileAcceptHeader;
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            HandleResponseStatus(response);
            byte[] fileContent;

            var buffer = new byte[4096];
            using (var responseStream = response.GetResponseStream())
            {
              using (var memoryStream = new MemoryStream())
              {
                int read;
                // Reads go through the 4096-byte buffer until Read returns 0 at the end of the
                // stream; that last zero-length write adds nothing.
                do
                {
                  read = responseStream.Read(buffer, 0, buffer.Length);
                  memoryStream.Write(buffer, 0, read);
                } while (read != 0);

                fileContent = memoryStream.ToArray();
              }
            }
            
            return new File { Name = (link.Signature?.ToString() + "." + fileExtension).ReplaceInvalidCharsInFileName(" "), Data = fileContent };
        }
    }
}
