/*
 * Fills a Link from a Lex API search result and builds the previews shown for it. Adapt copies
 * metadata, quotes and a judgment heading from the result dictionary, and reports whether the
 * link's unit is among the document's unit ids. CreateContentPreview parses content with the
 * content formatter and converts the chosen blocks to HTML. GetLinksFromRange turns a range link
 * into one link per unit, using the ids found in the content's XML. Unit ids are compared as plain
 * strings made of level prefixes such as art( and ust(, which UnitLevel picks out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Common.Properties;
using RalreLin.Common.Services.LexApi.Rest.Documents;
using log4net;

namespace RalreLin.Common.Services.LexApi.Adapters
{
    /// <summary>
    /// Fills links from the Lex API's document results and content.
    /// </summary>
    public class LinkAdapter
    {
        /// <summary>
        /// A preview of a whole document shows at most this many blocks.
        /// </summary>
        private const int DocumentPreviewBlocks = 20;

        private static readonly ILog Logger = Logging.Logger.GetLoggerInstance(typeof(LinkAdapter));
        /// <summary>
        /// Matches the start of each level in an id, and group 1 is the level name, so art(5)ust(2)
        /// yields art and then ust. The one-second timeout limits each match.
        /// </summary>
        private static readonly Regex UnitLevel = new Regex(@"(art|par|ust|pkt|lit)\(", RegexOptions.None, TimeSpan.FromSeconds(1));

        private readonly ISimpleContentFormatterLogic _contentFormatter;
        private readonly IHtmlConverter _htmlConverter;

        public LinkAdapter(ISimpleContentFormatterLogic contentFormatter, IHtmlConverter htmlConverter)
        {
            _contentFormatter = contentFormatter;
            _htmlConverter = htmlConverter;
        }

        /// <summary>
        /// Copies the result's data into the link and clears an earlier error. Returns false when
        /// the link names a unit that is not among editorialUnits, the ids of the document's units.
        /// </summary>
        public bool Adapt(Dictionary<string, object> result, List<string> editorialUnits, Link link)
        {
            // These are cleared first, so a link that is adapted again does not keep an error set
            // earlier.
            link.Incorrect = false;
            link.ErrorMessage = null;

            link.Nro = result.GetValueOrDefault<string, object, long>("nro", 0L).ToString();
            link.Version = result.GetValueOrDefault<string, object, long>("version", 0L).Value;
            // When the result has no url, the address is built from the configured Lex address and
            // the nro.
            link.Url = result.GetValueOrDefault<string, object, string>("url", null)
                       ?? Settings.Default.LexCurrentUrl() + "dokument/" + link.Nro;

            var title = result.GetValueOrDefault<string, object, string>("title", null);
            // The signature's name is replaced only when both the signature and the title exist. A
            // result without a title keeps the old name.
            if (link.Signature != null && title != null)
            {
                link.Signature.Name = title;
            }

            link.Metadata = new LinkMetadata
            {
                Title = title,
                Validity = result.GetValueOrDefault<string, object, ObjectValidityType>("validity", ObjectValidityType.Unknown).Value,
                PublicationDate = result.GetValueOrDefault<string, object, DateTime>("publicationDate", null),
                EntryIntoForceDate = result.GetValueOrDefault<string, object, DateTime>("entryIntoForceDate", null)
            };

            var versionStatus = result.GetValueOrDefault<string, object, string>("versionStatus", null);
            link.IsVersionArchive = versionStatus == "ARCHIVE";
            link.IsVersionPending = versionStatus == "PENDING";
            link.HasThesis = result.GetValueOrDefault<string, object, bool>("hasThesis", false).Value;

            // The judgment heading is set only for judgment results.
            if (result.GetValueOrDefault<string, object, string>("documentMainType", null) == DocumentMainType.Judgment)
            {
                link.JudgmentHeader = new JudgmentHeader
                {
                    Name = result.GetValueOrDefault<string, object, string>("judgmentName", null),
                    Court = result.GetValueOrDefault<string, object, string>("court", null),
                    Date = result.GetValueOrDefault<string, object, DateTime>("judgmentDate", null),
                    Signature = result.GetValueOrDefault<string, object, string>("caseSignature", null)
                };
            }

            SetQuotes(result, link);

            var unitId = link.Unit?.ConvertLinkUnitsToApiIdFormat();
            // A link with no unit always passes. A link with a unit passes only when
            // editorialUnits is given and contains that exact id, so a null list rejects every
            // unit link.
            return string.IsNullOrEmpty(unitId) || (editorialUnits != null && editorialUnits.Contains(unitId));
        }

        /// <summary>
        /// The text shown for the link in the links pane: for a judgment its heading and theses,
        /// otherwise the text of the unit (down to its letter), or the
        /// beginning of the whole document.
        /// </summary>
        public string CreateContentPreview(string content, Link link)
        {
            // Judgment previews come from the link's own header and theses, and content is not
            // parsed for them.
            if (link.Signature != null && link.Signature.IsJudgment)
            {
                return CreateJudgmentPreview(link);
            }

            try
            {
                var document = _contentFormatter.GetParsedDocument(content, null);
                var unitId = link.Unit?.ConvertLinkUnitsToApiIdFormat();

                if (string.IsNullOrEmpty(unitId))
                {
                    // With no unit, the preview is the first DocumentPreviewBlocks blocks of the
                    // whole document.
                    return _htmlConverter.Convert(document.GetBuildingBlocks().Take(DocumentPreviewBlocks));
                }

                // An id that the parsed document lacks gives the cannot-read message instead of an
                // empty preview.
                var part = document.GetElementById(unitId);

                return part == null
                    ? Resources.SimpleContentFormatterLogic_CantReadUnit
                    : _htmlConverter.Convert(part.GetBuildingBlocks());
            }
            catch (Exception e)
            {
                // A failure in parsing or converting falls back to the same message as a missing
                // unit, so a broken document still yields text.
                Logger.Warn("Preview of " + link.Nro + " could not be made.", e);
                return Resources.SimpleContentFormatterLogic_CantReadUnit;
            }
        }

        /// <summary>
        /// A link whose unit is a range (art. 5-7) becomes one copy a unit, for every unit of the
        /// same level between the range's ends as the content lists them. Any other link, or a
        /// range whose ends the content lacks, comes back alone.
        /// </summary>
        public IEnumerable<Link> GetLinksFromRange(string content, Link link)
        {
            if (link.Unit == null || !link.Unit.HasRange())
            {
                return new List<Link> { link };
            }

            // The range's end sets the depth, because its levels decide which ids count. For an
            // end of art(5)ust(4) the levels are art and ust.
            var end = link.Unit.GetLastUnitInRangeApiFormat();
            var levels = Levels(end);
            // The start id is cut to the same depth, so a start of art(5)ust(1) with an end of
            // art(7) becomes art(5).
            var start = TrimToLevels(link.Unit.ConvertLinkUnitsToApiIdFormat(), levels.Count);

            var ids = ReadUnitIds(content);
            var startIndex = ids.IndexOf(start);
            var endIndex = ids.IndexOf(end);
            // The link comes back alone in three cases: the start is not in the content, the end
            // is missing (index -1), or the end comes before the start.
            if (startIndex < 0 || endIndex < startIndex)
            {
                return new List<Link> { link };
            }

            // parent is the start without its last level: art(5) for art(5)ust(2), and empty for
            // art(5). Only ids under it at the same depth pass the filter.
            var parent = start.Substring(0, LastLevelStart(start));

            // Example: with ids art(5), art(5)ust(1), art(6), art(7), a start of art(5) and an end
            // of art(7) give indexes 0 and 3. art(5)ust(1) is dropped for its extra level, leaving
            // links for art(5), art(6) and art(7).
            return ids.Skip(startIndex).Take(endIndex - startIndex + 1)
                .Where(id => id.StartsWith(parent) && Levels(id).SequenceEqual(levels))
                .Select(id =>
                {
                    var unitLink = link.Clone();
                    unitLink.Unit = new LinkUnit(id);
                    return unitLink;
                })
                .ToList();
        }

        private string CreateJudgmentPreview(Link link)
        {
            var builder = new StringBuilder();

            if (link.JudgmentHeader != null)
            {
                builder.AppendLine(link.JudgmentHeader.ToFormattedString());
            }

            // Without theses, the preview is the heading, if there is one, followed by the
            // no-thesis message.
            if (link.Thesises == null || link.Thesises.Count == 0)
            {
                builder.Append(Resources.LinkAdapter_JudgmentLinkPreview_NoThesis);
                return builder.ToString();
            }

            for (var i = 0; i < link.Thesises.Count; i++)
            {
                var thesis = link.Thesises[i];
                // The validity chooses the HTML tag wrapped around its description, which follows
                // the thesis header numbered from 1.
                var tag = thesis.Validity.GetThesisValidityHtmlTag();

                builder.Append(string.Format(Resources.LinkAdapter_JudgmentLinkPreview_ThesisHeader, i + 1));
                builder.AppendLine($" <{tag}>{thesis.Validity.GetDescription()}</{tag}>");

                // Each thesis is parsed on its own, so an unreadable one is replaced by the
                // cannot-read message while the others still show.
                try
                {
                    builder.AppendLine(_htmlConverter.Convert(_contentFormatter.GetParsedDocument(thesis.Content, null).GetBuildingBlocks()));
                }
                catch (Exception e)
                {
                    Logger.Warn("Thesis of " + link.Nro + " could not be read.", e);
                    builder.AppendLine(Resources.SimpleContentFormatterLogic_CantReadUnit);
                }
            }

            // TrimEnd drops the line break left by the last AppendLine.
            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// The publication, and the publications of its amendments, as a text cites them.
        /// </summary>
        private static void SetQuotes(Dictionary<string, object> result, Link link)
        {
            var publication = result.GetValueOrDefault<string, object, string>("publication", null);
            if (publication == null)
            {
                // With no publication, both texts fall back to the signature as text, or to null
                // when the link has no signature.
                link.ShortQuote = link.FormattedChanges = link.Signature?.ToString();
                return;
            }

            // Amendments may arrive as JSON tokens or as plain values, and both become strings.
            // Null and empty ones are dropped, and a missing list counts as no amendments.
            var amendments = result.GetValueOrDefault<string, object, IEnumerable<object>>("amendingPublications", null)?
                .Select(a => a is JToken token ? token.ToString() : a?.ToString())
                .Where(a => !string.IsNullOrEmpty(a))
                .ToList() ?? new List<string>();

            if (amendments.Count == 0)
            {
                link.ShortQuote = link.FormattedChanges = publication;
                return;
            }

            // Example: publication P with amendments A and B gives a short quote built from P
            // alone, and changes that list P and "A, B".
            link.ShortQuote = string.Format(Resources.LinkAdapter_LinkShortQuote, publication);
            link.FormattedChanges = string.Format(Resources.LinkAdapter_LinkFormattedChanges, publication, string.Join(", ", amendments));
        }

        /// <summary>
        /// Every id in the content in document order, each once. Content that is no XML gives
        /// none.
        /// </summary>
        private static List<string> ReadUnitIds(string content)
        {
            try
            {
                // The id attribute of any element counts, not only unit elements.
                return XDocument.Parse(content).Descendants().Attributes("id").Select(a => a.Value).Distinct().ToList();
            }
            catch (Exception e)
            {
                Logger.Warn("Content without units.", e);
                return new List<string>();
            }
        }

        private static List<string> Levels(string unitId)
        {
            return UnitLevel.Matches(unitId ?? string.Empty).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>
        /// The id cut after its first levels; art(5)ust(1) cut to one level is art(5).
        /// </summary>
        private static string TrimToLevels(string unitId, int count)
        {
            var matches = UnitLevel.Matches(unitId);
            // With no more levels than count, the id comes back whole. Otherwise it is cut where
            // level number count+1 begins.
            return matches.Count <= count ? unitId : unitId.Substring(0, matches[count].Index);
        }

        private static int LastLevelStart(string unitId)
        {
            var matches = UnitLevel.Matches(unitId);
            // An id with no level gives 0, so the parent prefix is empty and every id passes the
            // prefix check.
            return matches.Count == 0 ? 0 : matches[matches.Count - 1].Index;
        }
    }
}
