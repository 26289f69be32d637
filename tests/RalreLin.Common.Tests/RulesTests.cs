/*
 * Checks rules that need no container: how EditorialUnit turns a number into its label under each
 * numbering type and which numbers it refuses, and how LinkUnit converts unit levels to API ids
 * such as art(5)ust(2), to unit URLs and back to display text.
 */
using System;
using RalreLin.Common.EditorialUnits;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// Rules the jobs rest on: numbering and unit ids.
    /// </summary>
    public class RulesTests
    {
        [Theory]
        [InlineData(NumberingType.Roman, 1994, "MCMXCIV")]
        [InlineData(NumberingType.LowerLetters, 27, "aa")]
        [InlineData(NumberingType.UpperLetters, 26, "Z")]
        [InlineData(NumberingType.None, 7, "–")]
        public void EditorialUnitNumbers(NumberingType numbering, int number, string expected)
        {
            // None numbering takes a fixed format without {0}, so 7 never appears in its label.
            // The other types place the numeral into {0}. For example, 1994 in Roman is MCMXCIV,
            // 27 in lower letters wraps past z to "aa", and 26 in upper letters is Z.
            var format = numbering == NumberingType.None ? "–" : "{0}";
            Assert.Equal(expected, new EditorialUnit("x", "x", format, numbering).GenerateUnit(number));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(4000)]
        public void EditorialUnitNumbersOutOfRangeAreRefused(int number)
        {
            // Arabic numbering must refuse both 0 and 4000 with ArgumentException.
            Assert.Throws<ArgumentException>(() => new EditorialUnit("x", "x", "{0}", NumberingType.Arabic).GenerateUnit(number));
        }

        [Theory]
        [InlineData("5a", null, "art(5(a))")]
        [InlineData("5<{X1X}>", "2", "art(5(1))ust(2)")]
        [InlineData("XIV", null, "art(14)")]
        public void UnitsBecomeApiIds(string article, string paragraph, string expected)
        {
            var unit = new Links.LinkUnit { Artykul = article, Ustep = paragraph };
            Assert.Equal(expected, unit.ConvertLinkUnitsToApiIdFormat());
        }

        [Theory]
        [InlineData("b", "art(5)ust(1)pkt(2)lit(b)")]
        [InlineData("a-c", "art(5)ust(1)pkt(2)lit(a)")]
        public void LetterIsPartOfTheApiIdAndTheUnitUrl(string letter, string expected)
        {
            var unit = new Links.LinkUnit { Artykul = "5", Ustep = "1", Punkt = "2", Litera = letter };

            Assert.Equal(expected, unit.ConvertLinkUnitsToApiIdFormat());
            Assert.Equal("/api/eli/akt/DU/2025/123?unitId=" + expected, unit.UrlToEditorialUnit("/api/eli/akt/DU/2025/123"));
        }

        [Fact]
        public void ApiIdsBecomeUnits()
        {
            // In display text the point level is written as "pkt." with a dot.
            var unit = new Links.LinkUnit("art(5(a))ust(2)pkt(3)");
            Assert.Equal("art. 5a ust. 2 pkt. 3", unit.ToString());
        }
    }
}
