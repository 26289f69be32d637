/*
 * Dispatches XML elements to element strategies: each element is looked up by tag name and class
 * and handed to the matching strategy, and when none matches, its child elements are walked the
 * same way into the same parent. Strategies derive from this class and call base.ParseElement on
 * sub-elements to re-enter the dispatch with a new parent part.
 */
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseStrategyBase : GenericElementParserStrategy
    {
        private readonly ParseStrategyMapping _parseStrategyMapping;

        public ParseStrategyBase()
        {
            // Each instance creates its own mapping, but the tables inside it are static, so all
            // instances share one set of strategies.
            _parseStrategyMapping = new ParseStrategyMapping();
        }

        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            ParseElementRecursive(element, parentPart);
        }

        private void ParseElementRecursive(XElement element, IDocumentPart parentPart)
        {
            var className = GetClass(element);
            var strategy = _parseStrategyMapping.GetStrategy(element.Name.ToString(), className);
            if (strategy != null)
            {
                strategy.ParseElement(element, parentPart);
            }
            else
                ParseChildren(element, parentPart);
        }

        protected void ParseChildren(XElement element, IDocumentPart parentPart)
        {
            // Only direct children are visited here; deeper levels are reached because each child
            // goes through the same lookup.
            foreach (var child in element.Elements()) ParseElementRecursive(child, parentPart);
        }
    }
}
