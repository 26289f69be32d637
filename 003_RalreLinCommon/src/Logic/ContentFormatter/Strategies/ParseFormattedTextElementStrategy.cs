/*
 * Turns a p or span element into one paragraph added to the parent, choosing alignment from its
 * class.
 */
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseFormattedTextElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var textAttributes = TextAttributes.Default;
            var content = ParseContent(element);
            if (HasClass(element, "text-center"))
            {
                textAttributes = TextAttributes.CenteredText;
            }

            // Checked after text-center, so an element carrying both classes becomes justified.
            if (HasClass(element, "text-justify"))
            {
                textAttributes = TextAttributes.JustifiedText;
            }

            // A null result still adds a blank default paragraph, so an empty element keeps its
            // line.
            if (content == null)
            {
                var emptyParagraph = new TextParagraph(TextAttributes.Default);
                parentPart.AddPart(emptyParagraph);
            }
            else
            {
                // Content that parsed but holds no runs adds nothing at all, unlike the null case.
                if (content.Runs.Count == 0) return;
                var textParagraph = new TextParagraph(textAttributes, content);
                parentPart.AddPart(textParagraph);
            }
        }
    }
}
