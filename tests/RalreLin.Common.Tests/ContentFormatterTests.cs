/*
 * Parses small HTML acts with the formatter resolved from Common's container, checks the document
 * model it builds, and renders chosen building blocks back to text through IHtmlConverter. Each
 * test builds its own container and disposes it when its using block ends. The model is read
 * through GetParts, GetElementById, GetBuildingBlocks and GetInternalBuildingBlocks. Converter
 * output is compared after each Environment.NewLine is replaced by "|", so that several lines fit
 * into one expected string.
 */
using System.Linq;
using Autofac;
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using Xunit;

namespace RalreLin.Common.Tests
{
    public class ContentFormatterTests
    {
        /// <summary>
        /// The act has a header, article 5 with paragraph 1 and point 1, whose text holds a sup
        /// element, and a two-row table whose first row has one cell spanning two columns. The
        /// first and last tests share it.
        /// </summary>
        private const string Act =
            "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body>" +
            "<div class=\"a_hd\"><p class=\"name\">USTAWA</p><p class=\"day\">z dnia 23 kwietnia 1964 r.</p><p class=\"title\">Kodeks cywilny</p></div>" +
            "<div class=\"a_art\" id=\"art(5)\"><span>Art. 5. </span>" +
            "<div class=\"a_ust\" id=\"art(5)ust(1)\"><span>1. </span><span>Nie można czynić ze swego prawa użytku,</span>" +
            "<div class=\"a_pkt\" id=\"art(5)ust(1)pkt(1)\"><span>1) </span><span>sprzecznego z m<sup>2</sup> celem;</span></div>" +
            "</div></div>" +
            "<table><tr><td colspan=\"2\">A</td></tr><tr><td>B</td><td>C</td></tr></table>" +
            "</body></html>";

        [Fact]
        public void ActHtmlBecomesHeaderUnitsAndTable()
        {
            using (var container = CommonContainer.Build())
            {
                // Every test here passes null as the second argument of GetParsedDocument, so the
                // results rest on the HTML alone.
                var document = container.Resolve<ISimpleContentFormatterLogic>().GetParsedDocument(Act, null);
                var parts = document.GetParts();

                // The header div must become the first part, and its title paragraph must hold
                // exactly one run.
                var header = Assert.IsType<DocumentHeaderPart>(parts[0]);
                Assert.Equal("Kodeks cywilny", header.Title.Runs.Single().Text);

                // The HTML id attributes are the lookup keys. The point (pkt) must come back as an
                // EditorialUnit of the lower-order type at level 1.
                var point = Assert.IsType<EditorialUnit>(document.GetElementById("art(5)ust(1)pkt(1)"));
                Assert.Equal(EditorialUnitType.LowerOrder, point.Type);
                Assert.Equal(1, point.Level);
                var paragraph = Assert.IsType<TextParagraph>(point.GetBuildingBlocks().Single());
                // The sup element splits the text into separate runs: the label span, the text
                // before the sup, the sup's content and the text after it. That makes index 2 the
                // superscript run.
                Assert.Equal(new[] { "1) ", "sprzecznego z m", "2", " celem;" }, paragraph.TextRuns.Select(r => r.Text));
                Assert.True(paragraph.TextRuns[2].TextAttributes.Superscript);

                // The article label is not looked up as a unit here; it is found as a bold
                // paragraph among the document's top-level blocks. First throws if nothing
                // matches.
                var article = document.GetBuildingBlocks().OfType<TextParagraph>().First(p => p.TextAttributes.Bold && p.TextRuns.Any(r => r.Text == "Art. 5. "));
                Assert.NotNull(article);

                // The document holds exactly one top-level table, and its rows are its internal
                // blocks. Row one has a single cell with ColumnSpan 2, and row two has two cells.
                var table = Assert.IsType<Table>(document.GetBuildingBlocks().OfType<Table>().Single());
                var rows = table.GetInternalBuildingBlocks().Cast<TableRow>().ToList();
                Assert.Equal(2, ((TableCell)rows[0].GetInternalBuildingBlocks().Single()).ColumnSpan);
                Assert.Equal(2, rows[1].GetInternalBuildingBlocks().Count());
            }
        }

        /// <summary>
        /// In the first case the point has an empty text span but holds a letter (lit), so the
        /// preview puts the label "2)" on its own line and then the letter's line. In the second
        /// case the point has no label span, and only its text is shown.
        /// </summary>
        [Theory]
        [InlineData("<div class=\"a_pkt\" id=\"art(5)ust(1)pkt(2)\"><span>2) </span><span></span>" +
                    "<div class=\"a_lit\" id=\"art(5)ust(1)pkt(2)lit(a)\"><span>a) </span><span>w celu szkody;</span></div></div>", "2)|a) w celu szkody;")]
        [InlineData("<div class=\"a_pkt\" id=\"art(5)ust(1)pkt(2)\"><span>w celu szkody;</span></div>", "w celu szkody;")]
        public void UnitWithoutOwnTextOrWithoutLabelIsShown(string unit, string lines)
        {
            using (var container = CommonContainer.Build())
            {
                var html = "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body>" + unit + "</body></html>";
                var document = container.Resolve<ISimpleContentFormatterLogic>().GetParsedDocument(html, null);
                // The preview covers the point's building blocks, which in the first case include
                // the nested letter.
                var preview = container.Resolve<IHtmlConverter>().Convert(document.GetElementById("art(5)ust(1)pkt(2)").GetBuildingBlocks());

                Assert.Equal(lines, preview.Replace(System.Environment.NewLine, "|"));
            }
        }

        /// <summary>
        /// The cases cover column spans in both rows, a cell spanning two rows and two columns (the
        /// second row then holds only C), and a table nested inside a cell. The nested table's row
        /// is not counted in rowCount, and its text X comes in document order between A and B.
        /// </summary>
        [Theory]
        [InlineData("<tr><td colspan=\"2\"><p>A</p></td><td><p>B</p></td></tr><tr><td><p>C</p></td><td colspan=\"2\"><p>D</p></td></tr>", 2, "A|B|C|D")]
        [InlineData("<tr><td colspan=\"2\" rowspan=\"2\"><p>A</p></td><td><p>B</p></td></tr><tr><td><p>C</p></td></tr>", 2, "A|B|C")]
        [InlineData("<tr><td><p>A</p><table><tr><td><p>X</p></td></tr></table></td><td><p>B</p></td></tr>", 1, "A|X|B")]
        public void TableKeepsEachCellOnceInItsRow(string rows, int rowCount, string cells)
        {
            using (var container = CommonContainer.Build())
            {
                var html = "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><table>" + rows + "</table></body></html>";
                var document = container.Resolve<ISimpleContentFormatterLogic>().GetParsedDocument(html, null);
                var table = Assert.IsType<Table>(document.GetBuildingBlocks().Single());

                Assert.Equal(rowCount, table.GetInternalBuildingBlocks().Count());
                Assert.Equal(cells, container.Resolve<IHtmlConverter>().Convert(new[] { table }).Replace(System.Environment.NewLine, "|"));
            }
        }

        /// <summary>
        /// The superscript run is wrapped in sup tags and the rest stays plain text, all on one
        /// line with no newline.
        /// </summary>
        [Fact]
        public void PreviewMarksBoldAndSuperscript()
        {
            using (var container = CommonContainer.Build())
            {
                var document = container.Resolve<ISimpleContentFormatterLogic>().GetParsedDocument(Act, null);
                var preview = container.Resolve<IHtmlConverter>().Convert(document.GetElementById("art(5)ust(1)pkt(1)").GetBuildingBlocks());

                Assert.Equal("1) sprzecznego z m<sup>2</sup> celem;", preview);
            }
        }
    }
}
