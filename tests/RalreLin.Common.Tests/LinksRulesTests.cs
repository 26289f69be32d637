/*
 * Checks link rules that need no answer from the Lex API. These are marking links from their
 * signatures before any request, splitting a unit range into one link per unit, adapting a link
 * only when the document holds its unit, filling a synonym's signature parts, and filtering change
 * events to the link's unit. The adapters are built directly with new formatter and converter
 * objects instead of through the container.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using RalreLin.Common.Links;
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using RalreLin.Common.Services.LexApi.Adapters;
using RalreLin.Tests;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// Rules of links and of their check in Lex that hold without the Lex API.
    /// </summary>
    public class LinksRulesTests
    {
        /// <summary>
        /// The act has articles 4 to 7, and article 5 holds one paragraph. The range test expands
        /// over articles 5 to 7 of this act.
        /// </summary>
        private const string Act =
            "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body>" +
            "<div class=\"a_art\" id=\"art(4)\"><span>Art. 4. </span><span>a</span></div>" +
            "<div class=\"a_art\" id=\"art(5)\"><span>Art. 5. </span><span>b</span>" +
            "<div class=\"a_ust\" id=\"art(5)ust(1)\"><span>1. </span><span>c</span></div></div>" +
            "<div class=\"a_art\" id=\"art(6)\"><span>Art. 6. </span><span>d</span></div>" +
            "<div class=\"a_art\" id=\"art(7)\"><span>Art. 7. </span><span>e</span></div>" +
            "</body></html>";

        [Fact]
        public void LinksWithoutUsableSignatureAreMarkedWithoutAsking()
        {
            // LexApiUrl points at a free loopback port where no server is started, so any request
            // would fail. The finally block restores the setting.
            var previous = Settings.Default.LexApiUrl;
            Settings.Default.LexApiUrl = $"http://127.0.0.1:{Loopback.FreePort()}/api/";
            try
            {
                using (var container = CommonContainer.Build())
                {
                    var incorrect = new LinkActSignature();
                    incorrect.SetError("zła sygnatura");
                    // One link has no signature and the other has a signature carrying its own
                    // error.
                    IList<Link> links = new List<Link> { new DocumentLink(), new DocumentLink { Signature = incorrect } };

                    container.Resolve<ILexApiService>().VerifyAndUpdateLinksData(ref links);

                    // The link without a signature gets the ActNotFound message, the other keeps
                    // its signature's error, and both must be marked Incorrect.
                    Assert.Equal(Resources.LexApiService_ErrorMessage_ActNotFound, links[0].ErrorMessage);
                    Assert.Equal("zła sygnatura", links[1].ErrorMessage);
                    Assert.All(links, l => Assert.True(l.Incorrect));
                }
            }
            finally
            {
                Settings.Default.LexApiUrl = previous;
            }
        }

        [Fact]
        public void RangeBecomesOneLinkPerUnitOfItsLevel()
        {
            var adapter = new LinkAdapter(new SimpleContentFormatterLogic(), new HtmlConverter());
            var signature = new LinkActSignature { Publisher = "Dz.U.", Year = "2020", Position = "1740" };
            // The range is written with an en dash. Every resulting link must share the same
            // signature instance (Assert.Same) and stay a DocumentLink.
            var link = new DocumentLink { Signature = signature, Unit = new LinkUnit { Artykul = "5 – 7" } }.Clone();

            var units = adapter.GetLinksFromRange(Act, link).ToList();

            Assert.Equal(new[] { "art. 5", "art. 6", "art. 7" }, units.Select(u => u.Unit.ToString()));
            Assert.All(units, u => Assert.Same(signature, u.Signature));
            Assert.All(units, u => Assert.IsType<DocumentLink>(u));
        }

        [Theory]
        [InlineData("art(5)ust(1)", true)]
        [InlineData("art(9)", false)]
        [InlineData("", true)]
        public void LinkIsAdaptedOnlyWhenTheDocumentHasItsUnit(string unitId, bool adapted)
        {
            var adapter = new LinkAdapter(new SimpleContentFormatterLogic(), new HtmlConverter());
            // An empty id gives a LinkUnit with no levels, and the test expects such a link to be
            // adapted.
            var link = new DocumentLink { Unit = unitId.Length == 0 ? new LinkUnit() : new LinkUnit(unitId) };
            var result = new Dictionary<string, object> { { "nro", 123L }, { "version", 2L }, { "title", "Ustawa" }, { "documentMainType", "ACT" } };

            // Adapt returns true only when the link's unit is among the document's unit ids, so
            // "art(9)" gives false. In all three cases Nro and Version are copied from the result,
            // and the long 123 becomes the string "123".
            Assert.Equal(adapted, adapter.Adapt(result, new List<string> { "art(4)", "art(5)", "art(5)ust(1)" }, link));
            Assert.Equal("123", link.Nro);
            Assert.Equal(2L, link.Version);
        }

        [Theory]
        [InlineData("Dz.U.2020.1740 t.j.", "Dz.U.2020.1740")]
        [InlineData("Dz.U.1964.16.93", "Dz.U.1964.16.93")]
        public void SynonymGetsThePartsOfItsApiSignature(string apiSignature, string expected)
        {
            var signature = new LinkActSignature { SynonymNro = "16785996" };

            // A trailing " t.j." is dropped from the parts, while a signature with four
            // dot-separated parts keeps all of them.
            LinkActSignature.FillPartsOfActSignature(signature, apiSignature);

            Assert.Equal(expected, signature.ToString());
        }

        [Fact]
        public void UnitEventsConcernOnlyTheLinksUnit()
        {
            var events = Newtonsoft.Json.Linq.JArray.Parse(
                "[{\"date\":\"2021-03-01\",\"type\":\"UNIT_CHANGE\",\"unitId\":\"art(5)ust(2)\",\"actSignature\":\"Dz.U.2021.11\"}," +
                "{\"date\":\"2021-03-01\",\"type\":\"UNIT_CHANGE\",\"unitId\":\"art(6)\",\"actSignature\":\"Dz.U.2021.11\"}," +
                "{\"date\":\"2021-04-01\",\"type\":\"DOCUMENT_CHANGE\",\"actSignature\":\"Dz.U.2021.500\"}]").Cast<object>().ToList();
            var link = new DocumentLink { Unit = new LinkUnit("art(5)") };

            // Adapt runs twice on the same events, and the count must still be 2, so events
            // already present are not added again. The art(6) event does not concern art(5) and is
            // left out.
            new LinkChangesAdapter().Adapt(events, link);
            new LinkChangesAdapter().Adapt(events, link);

            Assert.Equal(2, link.Changes.Count);
            // New changes start unacknowledged, which makes HasUnacknowledgedChanges true.
            Assert.All(link.Changes, c => Assert.False(c.Acknowledged));
            Assert.True(link.HasUnacknowledgedChanges);
        }
    }
}
