using System.Linq;
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Common.Logic.ContentFormatter.Extensions;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    /// <summary>
    /// Builds an article (a_art) or a paragraph (a_par, "§ 1.") as an EditorialUnit. The first
    /// child is the label; a second child without an id is the unit's own text; children with an
    /// id are nested units, parsed into the unit.
    /// </summary>
    public class ParseArticleParagraphElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var elements = element.Elements().Where(e => e.GetAttribute("class") != "unit-menu__btn").ToArray();
            var isParagraph = HasClass(element, "a_par");

            var editorialUnit = new EditorialUnit
            {
                Id = element.GetAttribute("id"),
                Type = isParagraph ? EditorialUnitType.Paragraph : EditorialUnitType.Article,
                Level = 0,
                Label = new Content(),
            };

            var next = 0;
            if (elements.Length > next)
            {
                editorialUnit.Label = ParseContent(elements[next++]) ?? new Content();
            }

            if (elements.Length > next && elements[next].Attribute("id") == null)
            {
                editorialUnit.Content = ParseContent(elements[next++]);
            }

            // A paragraph shows only its label, so its own text joins the label.
            if (isParagraph && editorialUnit.Content != null)
            {
                var label = editorialUnit.Label;
                label.Runs.Add(new Document.BuildingBlocks.TextRun(" "));
                label.Runs.AddRange(editorialUnit.Content.Runs);
                editorialUnit.Label = label;
                editorialUnit.Content = null;
            }

            for (var i = next; i < elements.Length; i++)
            {
                base.ParseElement(elements[i], editorialUnit);
            }

            parentPart.AddPart(editorialUnit);
        }
    }
}
