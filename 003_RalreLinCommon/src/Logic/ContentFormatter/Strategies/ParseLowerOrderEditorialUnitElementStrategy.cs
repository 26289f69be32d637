/*
 * Builds a lower-order editorial unit from an element and adds it to the parent. Menu button
 * children are dropped; of the rest, a single child becomes the content, or the first two become
 * label and content, and every further child is parsed into the unit through the general dispatch.
 * Level is fixed before those children are parsed, so the unit's indent hook sees the final value.
 */
using System.Linq;
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Common.Logic.ContentFormatter.Extensions;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseLowerOrderEditorialUnitElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            // Filtering first keeps the menu button from being taken as label or content.
            var elements = element.Elements().Where(e => e.GetAttribute("class") != "unit-menu__btn").ToArray();

            Content label = null;
            Content content = null;

            if (elements.Count() == 1)
            {
                content = ParseContent(elements[0]);
            }

            if (elements.Count() > 1)
            {
                label = ParseContent(elements[0]);
                content = ParseContent(elements[1]);
            }

            var editorialUnit = new EditorialUnit
            {
                Id = element.Attribute("id").Value,
                Label = label,
                Content = content,
                Type = EditorialUnitType.LowerOrder,
                Level = HasClass(element, "a_ust") ? 0 : 1,
            };

            if (parentPart is EditorialUnit)
            {
                var parent = parentPart as EditorialUnit;
                // Nesting counts only inside another lower-order unit, e.g. a parent at level 1
                // gives this unit level 2.
                if (parent.Type == EditorialUnitType.LowerOrder)
                {
                    // if nested set level to one level deeper than the parent
                    editorialUnit.Level = parent.Level + 1;
                }
            }

            // Indexes 0 and 1 are label and content, so a unit with four children parses children
            // 2 and 3 into itself.
            for (var i = 2; i < elements.Length; i++)
            {
                base.ParseElement(elements[i], editorialUnit);
            }

            parentPart.AddPart(editorialUnit);
        }
    }
}
