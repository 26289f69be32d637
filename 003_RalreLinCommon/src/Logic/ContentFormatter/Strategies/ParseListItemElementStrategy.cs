/*
 * Merges the runs of the first one or two child elements of a list item into a single default
 * paragraph added to the parent; any further children are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;


namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseListItemElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var subelements = element.Elements().ToList();
            // The element needs at least one child element, since indexing the empty list at 0
            // throws.
            var textRuns = CollectContentFromSubelement(subelements[0]).ToList();
            var paragraph = new TextParagraph(TextAttributes.Default);
            // The second child's runs follow the first's in the same paragraph, e.g. a marker then
            // its text.
            if (subelements.Count > 1) textRuns.AddRange(CollectContentFromSubelement(subelements[1]));
            foreach (var item in textRuns)
            {
                paragraph.AddRun(item);
            }
            parentPart.AddPart(paragraph);
        }
    }
}
