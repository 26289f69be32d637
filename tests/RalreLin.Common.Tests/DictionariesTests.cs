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
        [Fact]
        public void EditorialUnitsGenerateTheirNumbers()
        {
            var units = new EditorialUnits.EditorialUnits();

            Assert.Equal("Art. 12.", units.GetUnit("artykul").GenerateUnit(12));
            Assert.Equal("DZIAŁ IV", units.GetUnit("dzial").GenerateUnit(4));
            Assert.Equal("b)", units.GetUnit("litera").GenerateUnit(2));
            Assert.True(units.GetUnit("artykul").Style.Bold);
        }

        [Fact]
        public void LinkUnitsRegexReadsTheLevelsOfAReference()
        {
            var match = new LinkUnits.LinkUnits().CreateRegex().Matches("zgodnie z art. 5 ust. 2 pkt 3 lit. a ustawy")
                .Cast<System.Text.RegularExpressions.Match>().First(m => m.Length > 0);

            Assert.Equal("5", match.Groups["Artykul"].Value);
            Assert.Equal("2", match.Groups["Ustep"].Value);
            Assert.Equal("3", match.Groups["Punkt"].Value);
            Assert.Equal("a", match.Groups["Litera"].Value);
        }

        [Fact]
        public void ParagraphSignCountsAsUnitName()
        {
            var match = new LinkUnits.LinkUnits().CreateRegex().Matches("w § 4 rozporządzenia")
                .Cast<System.Text.RegularExpressions.Match>().First(m => m.Length > 0);

            Assert.Equal("4", match.Groups["Paragraf"].Value);
        }

        [Fact]
        public void LinguisticErrorsDictionaryCorrectsAndSortsLongestFirst()
        {
            var dictionary = new LinguisticErrorsDictionary();

            Assert.Equal("na podstawie", dictionary.GetCorrectWord("w oparciu o"));
            Assert.Equal("poprzez", dictionary.GetWrongWord("przez"));
            var lengths = dictionary.GetSortedDictionary().Select(w => w.IncorrectValue.Length).ToList();
            Assert.Equal(lengths.OrderByDescending(l => l), lengths);
        }
    }
}
