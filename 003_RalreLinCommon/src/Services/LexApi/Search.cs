using System.Collections.Generic;

namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// The body of a documents search, sent as camel-case JSON without its null properties.
    /// SearchFactory builds one for each kind of search.
    /// </summary>
    public class Search
    {
        /// <summary>
        /// Free text, matched against titles.
        /// </summary>
        public string Query { get; set; }

        public List<string> Nros { get; set; }

        public long? Version { get; set; }

        /// <summary>
        /// A signature as the document cites it, with its kind (SignatureType's name).
        /// </summary>
        public string Signature { get; set; }
        public string SignatureType { get; set; }

        public PublicationPlace PublicationPlace { get; set; }

        public List<string> AuthorNrs { get; set; }

        public List<string> DocumentMainTypes { get; set; }

        /// <summary>
        /// Asks for the theses of the judgment with this nro.
        /// </summary>
        public string ThesisOfNro { get; set; }

        /// <summary>
        /// yyyy-MM-dd; the state of the documents on that day.
        /// </summary>
        public string PointInTime { get; set; }

        /// <summary>
        /// Facets wanted in the answer.
        /// </summary>
        public List<string> Facets { get; set; }

        /// <summary>
        /// Fields wanted in each result; all metadata when null.
        /// </summary>
        public List<string> Fields { get; set; }

        public int? From { get; set; }
        public int? Size { get; set; }
    }
}
