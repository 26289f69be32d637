/*
 * Copies one Lex API bibliography result into a BibliographyEntry, returning false before any
 * field is set when nro or title is missing. Optional fields fall back: pn to the title, and url
 * to the LexCurrentUrl setting followed by "dokument/" and the nro.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalreLin.Common.Extensions;
using RalreLin.Common.Properties;

namespace RalreLin.Common.Services.LexApi.Adapters
{
    /// <summary>
    /// Fills a bibliography entry from a result {"nro", "title", "authors": [...], "publisher",
    /// "pn", "url"}.
    /// </summary>
    public class BibliographyAdapter
    {
        /// <summary>
        /// False, leaving the entry unusable, when the result has no nro or title.
        /// </summary>
        public bool Adapt(Dictionary<string, object> result, BibliographyEntry entry)
        {
            var nro = result.GetValueOrDefault<string, object, long>("nro", null);
            var title = result.GetValueOrDefault<string, object, string>("title", null);
            if (!nro.HasValue || string.IsNullOrEmpty(title))
            {
                return false;
            }

            // Each author becomes text, whether it comes as a JSON token or a plain object, and
            // they are joined with ", ": ["A", "B"] gives "A, B". A missing authors field leaves
            // Authors null.
            var authors = result.GetValueOrDefault<string, object, IEnumerable<object>>("authors", null)?
                .Select(a => a is JToken token ? token.ToString() : a?.ToString());

            // The nro is read as a number and stored as text, so 123 becomes "123", which the
            // fallback url also uses.
            entry.Nro = nro.Value.ToString();
            entry.Title = title;
            entry.Authors = authors == null ? null : string.Join(", ", authors);
            entry.Publisher = result.GetValueOrDefault<string, object, string>("publisher", null);
            // Pn is the key the list is ordered by, so an entry without one still sorts, by its
            // title.
            entry.Pn = result.GetValueOrDefault<string, object, string>("pn", null) ?? title;
            entry.Url = result.GetValueOrDefault<string, object, string>("url", null)
                        ?? Settings.Default.LexCurrentUrl() + "dokument/" + entry.Nro;
            return true;
        }
    }
}
