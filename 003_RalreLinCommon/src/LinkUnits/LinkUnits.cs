/*
 * Loads link units from an embedded JSON resource and finds a unit by inflected text or by type.
 * It also builds, once, a regex that recognises chained references made of units and numbers.
 * CreateRegex fills the pattern's placeholders with each unit's inflections. It widens the regex's
 * word-boundary definition so that inflections flagged as boundaries count as word characters. The
 * result is cached in _regex for later calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RalreLin.Common.Helpers;

namespace RalreLin.Common.LinkUnits
{
    public sealed class LinkUnits : JsonElementsContainer<LinkUnit>
    {
        /// <summary>
        /// The dash characters accepted as a hyphen, written as a non-capturing alternation.
        /// </summary>
        public static readonly string HyphenSign = @"(?:\-|\u2010|\u00AD|\u2013|\u2014|\u002D)";
        /// <summary>
        /// A hyphen may have one optional whitespace character on each side.
        /// </summary>
        public static readonly string Hyphen = @"\s?" + HyphenSign + @"\s?";

        /// <summary>
        /// {0} is replaced in CreateRegex with the concatenated boundary inflections, which extends
        /// the character class.
        /// </summary>
        private static readonly string _wordCharacters = @"[A-Za-z0-9{0}]";

        private static readonly string _nonwordCharacters = @"[^A-Za-z0-9{0}]";

        /// <summary>
        /// Stands in for \b: a position between a non-word character, or the start, and a word
        /// character, or the reverse. Here \w and \W are later swapped for the custom classes.
        /// </summary>
        private static readonly string _boundary = @"(?:(?<=\W|^)(?=\w)|(?<=\w)(?=\W|$))";

        /// <summary>
        /// Each of the four alternatives forces a different digit position (thousands, hundreds,
        /// tens or units) to be non-empty, so the pattern never matches an empty string.
        /// </summary>
        private static readonly string _romanNumber =
            @"(?:M{1,4}(?:CM|CD|D?C{0,3})(?:XC|XL|L?X{0,3})(?:IX|IV|V?I{0,3})|M{0,4}(?:CM|C?D|D?C{1,3})(?:XC|XL|L?X{0,3})(?:IX|IV|V?I{0,3})|M{0,4}(?:CM|CD|D?C{0,3})(?:XC|X?L|L?X{1,3})(?:IX|IV|V?I{0,3})|M{0,4}(?:CM|CD|D?C{0,3})(?:XC|XL|L?X{0,3})(?:IX|I?V|V?I{1,3}))";

        /// <summary>
        /// An Arabic number with optional lowercase letters, or a Roman numeral. It may be followed
        /// by an index in parentheses or between &lt;{X and X}&gt; markers, for example "12a(3)".
        /// </summary>
        private static readonly string _numberWithLetterAndIndex = @"(?:\d+[a-z]*|" + _romanNumber + @")(?:(?:\(|<{X)\d+[a-z]*(?:\)|X}>))?";

        /// <summary>
        /// Between zero and three separators: comma, space, semicolon, or the literal words "i" and
        /// "oraz".
        /// </summary>
        private static readonly string _separators = @"(?:,|\ |;|i|oraz){0,3}";

        /// <summary>
        /// An optional range end, such as the "-7" in "5-7".
        /// </summary>
        private static readonly string _unitsRange = @"(?:" + Hyphen + _numberWithLetterAndIndex + @")?";

        /// <summary>
        /// Five optional sections in fixed order, each capturing its numbers in a named group. The
        /// {Name} placeholders must match LinkUnitType names. Because the regex uses
        /// IgnorePatternWhitespace, literal spaces are written as "\ ".
        /// </summary>
        private static readonly string _regexText = @"
                                            (?:\b{Artykul}(?:\.|\ |\.\ )(?:(?<Artykul>" + _numberWithLetterAndIndex + _unitsRange + @")" + _separators +
        @")+)?
                                            (?:\b{Paragraf}\.?\ ?(?:(?<Paragraf>" + _numberWithLetterAndIndex + _unitsRange + @")" + _separators + @")+)?
                                            (?:\b{Ustep}(?:\.|\ |\.\ )(?:(?<Ustep>" + _numberWithLetterAndIndex + _unitsRange + @")" + _separators + @")+)?
                                            (?:\b{Punkt}(?:\.|\ |\.\ )(?:(?<Punkt>" + _numberWithLetterAndIndex + _unitsRange + @")" + _separators + @")+)?
                                            (?:\b{Litera}(?:\.|\ |\.\ )(?:(?<Litera>[a-z]{1,2}\b" + _unitsRange + @")" + _separators + @")+)?";
                                            
        private Regex _regex;

        public LinkUnits()
        {
            JsonResourcePath = "RalreLin.Common.LinkUnits.LinkUnits.json";

            LoadElements();
        }

        /// <summary>
        /// Returns the first unit that has any inflection whose text equals the argument, or null
        /// if none does.
        /// </summary>
        public LinkUnit GetLinkUnit(string inflection)
        {
            return ListElements.FirstOrDefault(u => u.Inflections.Any(t => t.Text == inflection));
        }

        public LinkUnit GetLinkUnit(LinkUnitType type)
        {
            return ListElements.FirstOrDefault(u => u.Type == type);
        }

        /// <summary>
        /// Later calls return the cached instance. The first call reads the loaded elements, so it
        /// needs LoadElements to have run, which the constructor does.
        /// </summary>
        public Regex CreateRegex()
        {
            if (_regex != null)
                return _regex;

            var boundaryInflections = from u in GetElements()
                              from i in u.Inflections
                              where i.Boundary == true
                              select i.Text;

            // If the flagged texts are "§" and "ust", the word class becomes [A-Za-z0-9§ust].
            string boundaryCharacters = string.Join(string.Empty, boundaryInflections);
            string nonWordRegex = _nonwordCharacters.Replace("{0}", boundaryCharacters);
            string wordRegex = _wordCharacters.Replace("{0}", boundaryCharacters);

            var boundary = _boundary.Replace("\\w", wordRegex).Replace("\\W", nonWordRegex);

            var sb = new StringBuilder(_regexText);
            foreach (var name in Enum.GetNames(typeof(LinkUnitType)))
            {
                // Every LinkUnitType value needs a loaded unit. Otherwise linkUnit is null and
                // reading Inflections throws.
                LinkUnit linkUnit = GetLinkUnit((LinkUnitType) Enum.Parse(typeof (LinkUnitType), name));
                // Inflection texts are inserted as regex syntax, not escaped.
                string inflections = string.Join("|", linkUnit.Inflections.Select(i => i.Text));
                sb.Replace("{" + name + "}", @"(?:" + inflections + ")");
            }
            // This runs after placeholder substitution, so every \b in the final pattern,
            // including any inside inflections, becomes the custom boundary.
            sb.Replace(@"\b", boundary);

            // Each match attempt is limited to one second. Going over it throws
            // RegexMatchTimeoutException.
            _regex = new Regex(sb.ToString(), RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled, TimeSpan.FromSeconds(1.0));

            return _regex;
        }
    }
}
