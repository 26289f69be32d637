using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalreLin.Common.Links;

namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// The authors of the bibliography database, from the Lex API's authors facet: items
    /// {"name": "Kowalski Jan", "nrs": 12}.
    /// </summary>
    public class BibliographyAuthors
    {
        private readonly List<DocumentAuthor> _authors = new List<DocumentAuthor>();

        public bool ContainsAuthors => _authors.Count > 0;

        public void StoreAuthors(IEnumerable<object> authors)
        {
            foreach (var item in (authors ?? Enumerable.Empty<object>()).OfType<JObject>())
            {
                var author = item.ToObject<DocumentAuthor>();
                if (!string.IsNullOrEmpty(author?.Name))
                {
                    _authors.Add(author);
                }
            }
        }

        public List<DocumentAuthor> GetAuthors()
        {
            return _authors;
        }

        /// <summary>
        /// Authors whose name holds every word of the filter, ignoring case: "jan kow" finds
        /// "Kowalski Jan". A blank filter finds nobody.
        /// </summary>
        public IEnumerable<DocumentAuthor> SearchAuthors(string filter)
        {
            var words = (filter ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Enumerable.Empty<DocumentAuthor>();
            }

            return _authors.Where(a => words.All(w => a.Name.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList();
        }
    }
}
