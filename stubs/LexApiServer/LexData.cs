// Stand-in for the Lex legal database's API: its data file, read as the documents it holds.
// "documents": acts (ACT, LOCAL_ACT, ACT_PROJECT), judgments (JUDGMENT) and publications
// (BIBLIOGRAPHY), each with "nro"; acts and judgments have "versions" ({"version", "from",
// optional "to" (yyyy-MM-dd), "content" XHTML}), and may have "events" (changes) and "theses".
// Acts give "signature", judgments "caseSignature" and "editionPlaces" ({"publisherNr", "year",
// "issue", "position"}); "publishers" and "authors" are the lists the facets answer; "user" is
// the one account of the sign-in. A document's validity and a version's status are worked out
// from the versions' dates against today.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LexApiServer
{
    internal sealed class LexData
    {
        private static readonly string[] MetadataFields =
        {
            "title", "publicationDate", "entryIntoForceDate", "publication", "amendingPublications",
            "judgmentName", "court", "judgmentDate", "caseSignature", "publisher", "pn"
        };

        private readonly JObject _data;

        public LexData(JObject data)
        {
            _data = data;
        }

        public JObject User => (JObject)_data["user"];

        public IEnumerable<JObject> Documents => ((JArray)_data["documents"]).Children<JObject>();

        public JArray Authors => (JArray)_data["authors"];

        public JArray Publishers => (JArray)_data["publishers"];

        public JObject Find(long nro)
        {
            return Documents.FirstOrDefault(d => (long)d["nro"] == nro);
        }

        /// <summary>
        /// The version asked for (version above 0), else the one in force at pointInTime (today
        /// when null), else the last one begun by then. Null when there is none.
        /// </summary>
        public JObject ChooseVersion(JObject document, long version, DateTime? pointInTime)
        {
            var versions = Versions(document).ToList();
            if (version > 0)
            {
                return versions.FirstOrDefault(v => (long)v["version"] == version);
            }

            var day = pointInTime ?? DateTime.Today;
            return versions.FirstOrDefault(v => From(v) <= day && day <= To(v))
                   ?? versions.Where(v => From(v) <= day).OrderBy(From).LastOrDefault();
        }

        /// <summary>
        /// The texts the document is cited by: an act's signature (without what follows its first
        /// space), a judgment's case signature and publication places.
        /// </summary>
        public List<string> Signatures(JObject document)
        {
            var signatures = new List<string>();
            if (document["signature"] != null)
            {
                signatures.Add(((string)document["signature"]).Split(' ')[0]);
            }

            if (document["caseSignature"] != null)
            {
                signatures.Add((string)document["caseSignature"]);
            }

            signatures.AddRange(Places(document).Select(PlaceText));
            return signatures;
        }

        public IEnumerable<JObject> Places(JObject document)
        {
            return (document["editionPlaces"] as JArray)?.Children<JObject>() ?? Enumerable.Empty<JObject>();
        }

        /// <summary>
        /// A document result: its metadata in the given version. A judgment's
        /// jurisprudenceSignature starts with citedAs, the signature it was found by.
        /// </summary>
        public JObject Result(JObject document, JObject version, string citedAs)
        {
            var type = (string)document["documentMainType"];
            var result = new JObject { ["nro"] = document["nro"], ["documentMainType"] = type };

            if (version != null)
            {
                result["version"] = version["version"];
                result["validity"] = Validity(document);
                result["versionStatus"] = From(version) > DateTime.Today ? "PENDING" : To(version) < DateTime.Today ? "ARCHIVE" : "CURRENT";
                result["hasThesis"] = (document["theses"] as JArray)?.Count > 0;
            }

            if (document["signature"] != null)
            {
                result["signature"] = document["signature"];
            }

            if (type == "JUDGMENT")
            {
                var signatures = Signatures(document);
                var first = signatures.FirstOrDefault(s => string.Equals(s, citedAs, StringComparison.CurrentCultureIgnoreCase)) ?? signatures[0];
                result["jurisprudenceSignature"] = new JArray(string.Join("; ", new[] { first }.Concat(signatures.Where(s => s != first))));
            }

            if (type == "BIBLIOGRAPHY")
            {
                var nrs = (document["authorNrs"] ?? new JArray()).Values<long>().ToList();
                result["authors"] = new JArray(Authors.Where(a => nrs.Contains((long)a["nrs"])).Select(a => a["name"]));
            }

            foreach (var field in MetadataFields.Where(f => document[f] != null))
            {
                result[field] = document[field];
            }

            return result;
        }

        /// <summary>
        /// A publication place as a text cites it: "OSNC 2005, nr 1, poz. 5".
        /// </summary>
        public string PlaceText(JObject place)
        {
            var publisher = Publishers.FirstOrDefault(p => (int)p["nr"] == (int)place["publisherNr"]);
            var issue = place["issue"] == null ? string.Empty : ", nr " + place["issue"];
            return $"{publisher?["name"]} {place["year"]}{issue}, poz. {place["position"]}";
        }

        private string Validity(JObject document)
        {
            var versions = Versions(document).ToList();
            if (versions.Any(v => From(v) <= DateTime.Today && DateTime.Today <= To(v)))
            {
                return "Valid";
            }

            return versions.All(v => From(v) > DateTime.Today) ? "Pending" : "Repealed";
        }

        private static IEnumerable<JObject> Versions(JObject document)
        {
            return (document["versions"] as JArray)?.Children<JObject>() ?? Enumerable.Empty<JObject>();
        }

        private static DateTime From(JObject version)
        {
            return Day(version["from"]) ?? DateTime.MinValue;
        }

        private static DateTime To(JObject version)
        {
            return Day(version["to"]) ?? DateTime.MaxValue;
        }

        internal static DateTime? Day(JToken value)
        {
            return value == null || value.Type == JTokenType.Null
                ? (DateTime?)null
                : DateTime.ParseExact(value.Type == JTokenType.Date ? ((DateTime)value).ToString("yyyy-MM-dd") : (string)value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
