/*
 * Chooses the strategy for an element, first by exact namespaced tag name and then by class text.
 * A tag match wins, so an XHTML p or span is always parsed as formatted text whatever its class.
 * For class matching each entry is tested in the dictionary's enumeration order, and the first
 * whose tokens occur anywhere in the class attribute as substrings is taken; a null result tells
 * the caller to walk the element's children.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseStrategyMapping
    {
        /// <summary>
        /// The list keys are only iterated, never used for key lookup, so each list simply groups
        /// tokens sharing one strategy.
        /// </summary>
        private static readonly Dictionary<List<string>, IParseElementStrategy> ClassStrategyLookup =
            new Dictionary<List<string>, IParseElementStrategy>
            {
                { new List<string> { "a_hdr" }, new ParseUnitHeaderElementStrategy() },
                { new List<string> { "a_hd" }, new ParseDocumentHeaderStrategy() },
                { new List<string> { "a_art", "a_par" }, new ParseArticleParagraphElementStrategy() },
                { new List<string> { "a_lit", "a_pkt", "a_ust" }, new ParseLowerOrderEditorialUnitElementStrategy() },
                { new List<string> { "fn-cnt" }, new IgnoreElementStrategy() },
                {
                    new List<string> { "j_facts", "j_intro", "j_cnd", "j_bnc", "j_thesis" },
                    new ParseSectionWithHeaderElementStrategy()
                },
                { new List<string> { "li", "unit-menu__btn" }, new ParseListItemElementStrategy() }
            };

        private static readonly Dictionary<string, IParseElementStrategy> TagStrategyLookup =
            new Dictionary<string, IParseElementStrategy>
            {
                { "{http://www.w3.org/1999/xhtml}p", new ParseFormattedTextElementStrategy() },
                { "{http://www.w3.org/1999/xhtml}span", new ParseFormattedTextElementStrategy() },
                { "{http://www.w3.org/1999/xhtml}table", new ParseTableElementStrategy() },
            };

        public IParseElementStrategy GetStrategy(string tag, string classAttribute)
        {
            if (TagStrategyLookup.ContainsKey(tag)) return TagStrategyLookup[tag];

            foreach (var lookup in ClassStrategyLookup)
            {
                // Substring test, not whole-token match: "a_hdr" also contains "a_hd" and "a_lit"
                // also contains "li", so entry order decides which strategy such a class gets.
                if (lookup.Key.Any(classAttribute.Contains))
                {
                    return lookup.Value;
                }
            }

            return null;
        }
    }
}
