/*
 * Flattens a headed section into the parent: the first child becomes a bold paragraph, the
 * remaining children go through the general dispatch into the same parent, and a blank paragraph
 * closes the section.
 */
using System.Linq;
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    internal class ParseSectionWithHeaderElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var subelements = element.Elements().ToList();
            // The section needs at least one child element; with none, indexing the empty list
            // throws.
            var headerFragment = subelements[0];
            var textParagraph = new TextParagraph(TextAttributes.BoldText, ParseContent(headerFragment));
            parentPart.AddPart(textParagraph);
            for (var i = 1; i < subelements.Count; i++)
                base.ParseElement(subelements[i], parentPart);
            parentPart.AddPart(new TextParagraph(false));
        }
    }
}
