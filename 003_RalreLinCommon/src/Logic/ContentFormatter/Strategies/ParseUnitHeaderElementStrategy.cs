/*
 * Collapses all child elements of a unit header into one header paragraph: every run from every
 * child is restyled as header text and followed by a line break, and children whose content parses
 * to null are skipped.
 */
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseUnitHeaderElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var textParagraph = new TextParagraph(TextAttributes.HeaderText);

            foreach (var fragment in element.Elements())
            {
                var content = ParseContent(fragment);
                if (content == null)
                {
                    continue;
                }

                foreach (var run in content.Runs)
                {
                    // This replaces whatever formatting the run had, so bold or italic inside the
                    // header is lost.
                    run.TextAttributes = TextAttributes.HeaderText;
                    textParagraph.AddRun(run);
                    // A break follows every run, not every child, so a child with two runs puts
                    // them on separate lines and the paragraph ends with a break.
                    textParagraph.AddLineBreak();
                }
            }

            // The paragraph is added even when no runs were collected.
            parentPart.AddPart(textParagraph);
        }
    }
}
