// Stand-in for the Lex legal database's API: the documents search (POST /api/documents/search) and
// the changes of documents (GET /api/documents/events), answered from the data file. A search
// keeps the documents that meet every condition it gives (nros, signature, publication place,
// document types, authors, words of the title; thesisOfNro asks for a judgment's theses), each in
// the version asked for or in force at pointInTime, pages them by from/size and keeps the fields
// asked for. A document the data file lacks is simply not found: "results" null, "size" 0.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LexApiServer
{
    internal sealed class DocumentsSearch
    {
        private readonly LexData _data;

        public DocumentsSearch(LexData data)
        {
            _data = data;
        }

        public JObject Search(JObject search)
        {
            var pointInTime = LexData.Day(search["pointInTime"]);

            if (search["thesisOfNro"] != null)
            {
                var judgment = _data.Find((long)search["thesisOfNro"]);
                var theses = (judgment?["theses"] as JArray)?.Children<JObject>().ToList() ?? new List<JObject>();
                return Page(search, theses.Select(t => Fields(t, search)).ToList(), null);
            }

            var nros = search["nros"]?.Values<long>().ToList();
            var types = search["documentMainTypes"]?.Values<string>().ToList();
            var authorNrs = search["authorNrs"]?.Values<long>().ToList();
            var signature = (string)search["signature"];
            var place = search["publicationPlace"] as JObject;
            var words = ((string)search["query"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            var found = _data.Documents
                .Where(d => nros == null || nros.Contains((long)d["nro"]))
                .Where(d => types == null || types.Contains((string)d["documentMainType"]))
                .Where(d => authorNrs == null || (d["authorNrs"] ?? new JArray()).Values<long>().Any(authorNrs.Contains))
                .Where(d => signature == null || _data.Signatures(d).Any(s => string.Equals(s, signature, StringComparison.CurrentCultureIgnoreCase)))
                .Where(d => place == null || _data.Places(d).Any(p => SamePlace(p, place)))
                .Where(d => words.All(w => ((string)d["title"] ?? string.Empty).IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0))
                .Select(d => new { Document = d, Version = _data.ChooseVersion(d, (long?)search["version"] ?? 0, pointInTime) })
                .Where(m => m.Version != null || m.Document["versions"] == null)
                .ToList();

            var results = found.Select(m =>
            {
                var citedAs = signature ?? (place == null ? null : _data.Places(m.Document).Where(p => SamePlace(p, place)).Select(_data.PlaceText).First());
                var result = _data.Result(m.Document, m.Version, citedAs);
                result["content"] = m.Version?["content"];
                return Fields(result, search);
            }).ToList();

            return Page(search, results, Facets(search));
        }

        /// <summary>
        /// For each nro of the query that the data file holds, its events dated from dateFrom to
        /// dateTo, paged by from/size; documents without such events are left out.
        /// </summary>
        public JObject Events(NameValueCollection query)
        {
            var dateFrom = LexData.Day(query["dateFrom"]) ?? DateTime.MinValue;
            var dateTo = LexData.Day(query["dateTo"]) ?? DateTime.MaxValue;
            int.TryParse(query["from"], out var from);
            var size = int.TryParse(query["size"], out var s) ? s : int.MaxValue;

            var results = new JArray();
            foreach (var nro in (query["nros"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var document = long.TryParse(nro, out var number) ? _data.Find(number) : null;
                var events = (document?["events"] as JArray)?.Children<JObject>()
                    .Where(e => LexData.Day(e["date"]) >= dateFrom && LexData.Day(e["date"]) <= dateTo)
                    .OrderBy(e => LexData.Day(e["date"]))
                    .Skip(from).Take(size).ToList();

                if (events?.Count > 0)
                {
                    results.Add(new JObject { ["nro"] = document["nro"], ["events"] = new JArray(events) });
                }
            }

            return new JObject { ["size"] = results.Count, ["allDocumentCount"] = results.Count, ["results"] = results };
        }

        private JObject Facets(JObject search)
        {
            var facets = new JObject();
            foreach (var facet in search["facets"]?.Values<string>() ?? Enumerable.Empty<string>())
            {
                if (facet == "authors")
                {
                    facets[facet] = _data.Authors;
                }
                else if (facet == "editionPlaceStructured")
                {
                    facets[facet] = _data.Publishers;
                }
            }

            return facets;
        }

        /// <summary>
        /// The results from "from", at most "size" of them; "results" null when there are none.
        /// </summary>
        private static JObject Page(JObject search, List<JObject> all, JObject facets)
        {
            var page = all.Skip((int?)search["from"] ?? 0).Take((int?)search["size"] ?? all.Count).ToList();
            var answer = new JObject
            {
                ["size"] = page.Count,
                ["allDocumentCount"] = all.Count,
                ["results"] = page.Count > 0 ? new JArray(page) : null
            };

            if (facets != null)
            {
                answer["facets"] = facets;
            }

            return answer;
        }

        /// <summary>
        /// Only the fields the search names, and the nro; all metadata but the content when it
        /// names none.
        /// </summary>
        private static JObject Fields(JObject result, JObject search)
        {
            var fields = search["fields"]?.Values<string>().ToList();
            if (fields == null)
            {
                result.Remove("content");
                return result;
            }

            var kept = new JObject();
            foreach (var property in result.Properties().Where(p => p.Name == "nro" || fields.Contains(p.Name)))
            {
                kept[property.Name] = property.Value;
            }

            return kept;
        }

        private static bool SamePlace(JObject place, JObject wanted)
        {
            return (int?)place["publisherNr"] == (int?)wanted["publisherNr"]
                   && (string)place["year"] == (string)wanted["year"]
                   && (string)place["position"] == (string)wanted["position"]
                   && (wanted["issue"] == null || (string)place["issue"] == (string)wanted["issue"]);
        }
    }
}
