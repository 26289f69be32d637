using RalreLin.Common.Links;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter
{
    public interface ISimpleContentFormatterLogic
    {
        /// <summary>
        /// Parses the XHTML of an act or judgment into document parts. With a judgment header, a
        /// header part comes first.
        /// </summary>
        IDocumentPart GetParsedDocument(string html, JudgmentHeader judgmentHeader);
    }
}
