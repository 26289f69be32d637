namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// Where a judgment was published, e.g. OSNC 2005, nr 1, poz. 5. PublisherNr is the Lex
    /// API's number of the publisher, resolved from PublisherName.
    /// </summary>
    public class PublicationPlace
    {
        public string PublisherName { get; set; }
        public int? PublisherNr { get; set; }
        public string Year { get; set; }
        public string Issue { get; set; }
        public string Position { get; set; }

        public override string ToString()
        {
            var issue = string.IsNullOrEmpty(Issue) ? string.Empty : $", nr {Issue}";
            return $"{PublisherName} {Year}{issue}, poz. {Position}";
        }
    }
}
