/*
 * Checks two dictionaries that are built without the container. The first is the regex from
 * LinkUnits, which reads the levels of a legal reference into named groups. The second is the
 * linguistic errors dictionary, which maps wrong phrases to correct ones and back, and whose
 * sorted list puts the longest wrong phrase first.
 */
using System.Linq;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.LinguisticErrors;
using RalreLin.Common.LinkUnits;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// The dictionaries shipped as resources, loaded through JsonElementsContainer.
    /// </summary>
    public class DictionariesTests
    {
        [Theory]
        [InlineData("zgodnie z art. 5 ust. 2 pkt 3 lit. a ustawy", "Artykul=5 Ustep=2 Punkt=3 Litera=a")]
        [InlineData("w § 4 rozporządzenia", "Paragraf=4")]
        public void LinkUnitsRegexReadsTheLevelsOfAReference(string text, string levels)
        {
            // Matches may include empty ones, so the first non-empty match is taken.
            var match = new LinkUnits.LinkUnits().CreateRegex().Matches(text)
                .Cast<System.Text.RegularExpressions.Match>().First(m => m.Length > 0);

            // Each "Group=value" pair names a regex group and its expected capture; for example,
            // "Artykul=5" requires the group Artykul to read "5".
            foreach (var level in levels.Split(' ').Select(l => l.Split('=')))
            {
                Assert.Equal(level[1], match.Groups[level[0]].Value);
            }
        }

        [Fact]
        public void LinguisticErrorsDictionaryCorrectsAndSortsLongestFirst()
        {
            var dictionary = new LinguisticErrorsDictionary();

            Assert.Equal("na podstawie", dictionary.GetCorrectWord("w oparciu o"));
            // GetWrongWord works in the reverse direction: given the correct word, it returns the
            // wrong one.
            Assert.Equal("poprzez", dictionary.GetWrongWord("przez"));
            var lengths = dictionary.GetSortedDictionary().Select(w => w.IncorrectValue.Length).ToList();
            // The IncorrectValue lengths of the sorted list must never increase from one entry to
            // the next.
            Assert.Equal(lengths.OrderByDescending(l => l), lengths);
        }
    }
}
