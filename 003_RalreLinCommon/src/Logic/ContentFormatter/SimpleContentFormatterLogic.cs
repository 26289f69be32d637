using System.Linq;
using System.Xml.Linq;
using RalreLin.Common.Links;
using RalreLin.Common.Logic.ContentFormatter.Document;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Common.Logic.ContentFormatter.Strategies;

namespace RalreLin.Common.Logic.ContentFormatter
{
    /// <summary>
    /// Parses content from the Lex API without touching Word; Word's ContentFormatterLogic builds
    /// on it to write the parts into a document.
    /// </summary>
    public class SimpleContentFormatterLogic : ISimpleContentFormatterLogic
    {
        /// <summary>
        /// The html must be well-formed XML. Parsing starts at the body element, or at the root
        /// when there is none; an empty html gives an empty document.
        /// </summary>
        public IDocumentPart GetParsedDocument(string html, JudgmentHeader judgmentHeader)
        {
            var mainPart = new MainDocumentPart();

            if (!string.IsNullOrWhiteSpace(html))
            {
                var root = XDocument.Parse(html).Root;
                var body = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "body") ?? root;
                new ParseStrategyBase().ParseElement(body, mainPart);
            }

            if (judgmentHeader != null)
            {
                mainPart.AddPartFirst(CreateJudgmentHeaderPart(judgmentHeader));
            }

            return mainPart;
        }

        private static DocumentHeaderPart CreateJudgmentHeaderPart(JudgmentHeader judgmentHeader)
        {
            return new DocumentHeaderPart
            {
                Name = CreateContent(judgmentHeader.Name?.ToUpper()),
                Authority = CreateContent(judgmentHeader.Court),
                Day = judgmentHeader.Date.HasValue ? CreateContent("z dnia " + judgmentHeader.DateText + " r.") : null,
                Title = CreateContent(string.IsNullOrEmpty(judgmentHeader.Signature) ? null : "sygn. akt " + judgmentHeader.Signature)
            };
        }

        private static Content CreateContent(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var content = new Content();
            content.Runs.Add(new TextRun(text));
            return content;
        }
    }
}
