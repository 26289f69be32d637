using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using Autofac;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.Extensions;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// Rules the jobs rest on: numbering, unit ids, positions in text with superscripts, reading
    /// API fields, and where the services point.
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
            var format = numbering == NumberingType.None ? "–" : "{0}";
            Assert.Equal(expected, new EditorialUnit("x", "x", format, numbering).GenerateUnit(number));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(4000)]
        public void EditorialUnitNumbersOutOfRangeAreRefused(int number)
        {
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

        [Fact]
        public void ApiIdsBecomeUnits()
        {
            var unit = new Links.LinkUnit("art(5(a))ust(2)pkt(3)");
            Assert.Equal("art. 5a ust. 2 pkt. 3", unit.ToString());
        }

        [Theory]
        [InlineData("art. 5<{X1X}> ust. 2", 0, 6, "art. 5")]
        [InlineData("art. 5<{X1X}> ust. 2", 0, 7, "art. 5<{X1X}>")]
        [InlineData("art. 5<{X1X}> ust. 2", 6, 3, "<{X1X}> u")]
        public void SuperscriptMarkersDoNotCountInPositions(string text, int start, int length, string expected)
        {
            Assert.Equal(expected, text.SubstringIgnoreSups(start, length));
        }

        [Fact]
        public void ApiFieldsReadWithDefaults()
        {
            var result = new Dictionary<string, object> { { "nro", 16798613L }, { "version", "3" }, { "title", null } };

            Assert.Equal(16798613L, result.GetValueOrDefault<string, object, long>("nro", 0L));
            Assert.Equal(3L, result.GetValueOrDefault<string, object, long>("version", 0L));
            Assert.Null(result.GetValueOrDefault<string, object, long>("missing", null));
            Assert.Equal("brak", result.GetValueOrDefault<string, object, string>("title", "brak"));
        }

        [Fact]
        public void EveryServiceAddressDefaultsToThisComputer()
        {
            foreach (var property in typeof(Settings).GetProperties())
            {
                var value = property.GetCustomAttribute<DefaultSettingValueAttribute>()?.Value;
                if (value != null && value.StartsWith("http"))
                {
                    Assert.StartsWith("http://127.0.0.1:", value);
                }
            }
        }

        [Fact]
        public void AddressSourceWhereNothingListensIsAConnectionError()
        {
            using (var container = CommonContainer.Build())
            {
                var service = container.Resolve<IAddressApiService>();

                var error = Assert.Throws<ApiException>(() => service.GetStatus($"http://127.0.0.1:{LexStandIn.FreePort()}/adresy"));
                Assert.Equal(ApiErrorCode.ConnectionException, error.ErrorCode);
            }
        }
    }
}
