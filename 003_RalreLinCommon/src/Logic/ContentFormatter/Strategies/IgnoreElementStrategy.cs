using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    /// <summary>
    /// Drops the element and everything in it, such as footnote bodies.
    /// </summary>
    public class IgnoreElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
        }
    }
}
