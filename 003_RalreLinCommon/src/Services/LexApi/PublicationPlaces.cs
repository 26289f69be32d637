using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// The publishers of judgments the Lex API knows, from its editionPlaceStructured facet:
    /// items {"name": "OSNC", "nr": 5}.
    /// </summary>
    public class PublicationPlaces
    {
        private readonly List<PublicationPlace> _publicationPlaces = new List<PublicationPlace>();

        public bool ContainsPublicationPlaces => _publicationPlaces.Count > 0;

        /// <summary>
        /// Items that are not objects with a name and a number are skipped.
        /// </summary>
        public void StorePublicationPlaces(IEnumerable<object> publicationPlaces)
        {
            foreach (var item in (publicationPlaces ?? Enumerable.Empty<object>()).OfType<JObject>())
            {
                var name = (string)item["name"];
                var nr = (int?)item["nr"];

                if (!string.IsNullOrEmpty(name) && nr.HasValue)
                {
                    _publicationPlaces.Add(new PublicationPlace { PublisherName = name, PublisherNr = nr });
                }
            }
        }

        /// <summary>
        /// Compares names ignoring case, spaces and dots, so "O.S.N.C." finds OSNC. Null when
        /// none matches.
        /// </summary>
        public PublicationPlace FindByName(string name)
        {
            var key = Normalize(name);
            return _publicationPlaces.FirstOrDefault(p => Normalize(p.PublisherName) == key);
        }

        private static string Normalize(string name)
        {
            return new string((name ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && c != '.').ToArray())
                .ToUpperInvariant();
        }
    }
}
