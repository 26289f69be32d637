using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    /// <summary>
    /// Reads the act's header: its children with the classes name, authority, day and title fill
    /// the matching fields of one DocumentHeaderPart. Other children are not used.
    /// </summary>
    public class ParseDocumentHeaderStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var header = new DocumentHeaderPart();

            foreach (var child in element.Elements())
            {
                if (HasClass(child, "name"))
                    header.Name = ParseContent(child);
                else if (HasClass(child, "authority"))
                    header.Authority = ParseContent(child);
                else if (HasClass(child, "day"))
                    header.Day = ParseContent(child);
                else if (HasClass(child, "title"))
                    header.Title = ParseContent(child);
            }

            parentPart.AddPart(header);
        }
    }
}
