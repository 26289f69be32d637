namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// A publication of the Lex bibliography database.
    /// </summary>
    public class BibliographyEntry
    {
        public string Nro { get; set; }

        /// <summary>
        /// The key the list is ordered by, as the database catalogues the entry.
        /// </summary>
        public string Pn { get; set; }

        public string Title { get; set; }
        public string Authors { get; set; }
        public string Publisher { get; set; }

        /// <summary>
        /// Address of the entry in the Lex web application.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The entry as cited: authors, title, publisher.
        /// </summary>
        public override string ToString()
        {
            var parts = new[] { Authors, Title, Publisher };
            return string.Join(", ", System.Array.FindAll(parts, p => !string.IsNullOrEmpty(p)));
        }
    }
}
