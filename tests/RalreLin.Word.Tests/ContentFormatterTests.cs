/*
 * Feeds XHTML fragments of acts and judgments to IContentFormatterLogic and checks the paragraphs
 * written into Word. InsertDocumentContent writes a whole act. InsertEditorialUnitContent writes
 * only the unit whose div id matches, such as art(5)ust(2). InsertJudgmentContent writes a header,
 * theses and the statement, into the active document or into one passed in. Most tests start with
 * the cursor on an empty middle line, so the output must land between "Początek" and "Koniec".
 * Tables are checked through a read-only OpenXml copy, including a schema validation pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml.Validation;
using NetOffice.WordApi;
using RalreLin.Common.Links;
using RalreLin.Word.Logic;
using Xunit;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Act and judgment content from the Lex API written into the document at the cursor.
    /// </summary>
    public class ContentFormatterTests : WordTest
    {
        /// <summary>
        /// Divs nest as the units do: the ustep divs sit inside the article 5 div. Each unit's
        /// label is its first span, and its id is what unit lookup matches.
        /// </summary>
        private const string Act =
            "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body>" +
            "<div class=\"a_hd\"><p class=\"name\">USTAWA</p><p class=\"day\">z dnia 23 kwietnia 1964 r.</p><p class=\"title\">Kodeks cywilny</p></div>" +
            "<div class=\"a_art\" id=\"art(1)\"><span>Art. 1. </span><span>Kodeks reguluje stosunki cywilnoprawne.</span></div>" +
            "<div class=\"a_art\" id=\"art(5)\"><span>Art. 5. </span>" +
            "<div class=\"a_ust\" id=\"art(5)ust(1)\"><span>1. </span><span>Treść ustępu pierwszego.</span></div>" +
            "<div class=\"a_ust\" id=\"art(5)ust(2)\"><span>2. </span><span>Treść ustępu drugiego.</span></div></div>" +
            "</body></html>";

        /// <summary>
        /// A document with an empty paragraph between two others, the cursor in it.
        /// </summary>
        private Document DocumentWithCursorOnAnEmptyLine()
        {
            // Paragraph marks split the text into three paragraphs, the middle one empty.
            var document = NewDocument("Początek\r\rKoniec");
            PlaceCursorBefore(document, "\rKoniec");
            return document;
        }

        /// <summary>
        /// Trims each paragraph and drops blank ones, so the assertions compare only paragraphs
        /// with text.
        /// </summary>
        private string[] Paragraphs(Document document) =>
            Text(document).Split('\r').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();

        [Fact]
        public void AnActOrOneOfItsUnitsIsWrittenAtTheCursor()
        {
            var act = DocumentWithCursorOnAnEmptyLine();
            Resolve<IContentFormatterLogic>().InsertDocumentContent(Act);
            var unit = DocumentWithCursorOnAnEmptyLine();
            // Writes only the div with id art(5)ust(2), with its label and text in one paragraph.
            Resolve<IContentFormatterLogic>().InsertEditorialUnitContent(Act, "art(5)ust(2)");

            Assert.Equal(new[]
            {
                "Początek", "USTAWA", "z dnia 23 kwietnia 1964 r.", "Kodeks cywilny", "Art. 1.", "Kodeks reguluje stosunki cywilnoprawne.",
                "Art. 5.", "1. Treść ustępu pierwszego.", "2. Treść ustępu drugiego.", "Koniec"
            }, Paragraphs(act));
            // The unit fills the empty line exactly; no extra paragraph appears around it.
            Assert.Equal("Początek\r2. Treść ustępu drugiego.\rKoniec\r", Text(unit));
        }

        [Fact]
        public void AJudgmentIsWrittenWithItsHeaderThesesAndStatement()
        {
            var document = NewDocument();
            // A thesis with status "Valid" gets the heading "Teza (obowiązujący)". One with a null
            // status gets a bare "Teza".
            var theses = new List<Thesis>
            {
                new Thesis("<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><p>Pierwsza teza.</p></body></html>", "Valid"),
                new Thesis("<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><p>Druga teza.</p></body></html>", null)
            };
            var header = new JudgmentHeader { Name = "Wyrok", Court = "Sądu Najwyższego", Date = new DateTime(2020, 5, 5), Signature = "I CSK 1/20" };

            Resolve<IContentFormatterLogic>().InsertJudgmentContent(
                "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><p>Sąd oddalił skargę.</p></body></html>", header, theses);

            // The header name is written in capitals and joined to the court by a line break (\v)
            // in one paragraph. The signature follows a "sygn. akt" prefix, and the statement
            // follows an "Opis stanowiska" heading.
            Assert.Equal(new[]
            {
                "WYROK\vSądu Najwyższego", "z dnia 5 maja 2020 r.", "sygn. akt I CSK 1/20", "Teza (obowiązujący)", "Pierwsza teza.",
                "Teza", "Druga teza.", "Opis stanowiska", "Sąd oddalił skargę."
            }, Paragraphs(document));
        }

        [Fact]
        public void ATableNestedInACellIsWrittenAtTheCursorAndATableIntoAGivenDocument()
        {
            var nested = DocumentWithCursorOnAnEmptyLine();
            Resolve<IContentFormatterLogic>().InsertDocumentContent(
                "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><table><tr><td><p>Zewnętrzna</p>" +
                "<table><tr><td><p>Wewnętrzna</p></td></tr></table><p>Za tabelą</p></td><td><p>Obok</p></td></tr></table></body></html>");
            var given = NewDocument();
            // With header and theses null and a target document given, only the statement heading
            // and the table are written, into that document.
            Resolve<IContentFormatterLogic>().InsertJudgmentContent(
                "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><table><tr><td><p>Strona</p></td><td><p>Kwota</p></td></tr></table></body></html>",
                null, null, given);

            var factory = Resolve<IWordProcessingDocumentFactory>();
            using (var wrapper = factory.CreateDocument(nested, true))
            {
                // The outer table is the only top-level table in the body.
                var outer = wrapper.Content.Body.Elements<Table>().Single();
                var cells = outer.Elements<TableRow>().First().Elements<TableCell>().ToList();
                // The inner table's text stays in the first cell, between the paragraphs before
                // and after it.
                Assert.Equal(new[] { "ZewnętrznaWewnętrznaZa tabelą", "Obok" }, cells.Select(c => c.InnerText));
                Assert.Single(cells[0].Elements<Table>());
                // No validation error points into table properties, so the tables written carry
                // valid tblPr content.
                Assert.DoesNotContain(new OpenXmlValidator().Validate(wrapper.WordProcessingDocument), e => e.Path.XPath.Contains("tblPr"));
            }
            Assert.Equal(new[] { "Opis stanowiska", "Strona", "Kwota" }, Paragraphs(given));
        }

        [Fact]
        public void AnUnknownUnitWritesNothingAndAMalformedJudgmentFails()
        {
            var document = DocumentWithCursorOnAnEmptyLine();
            var logic = Resolve<IContentFormatterLogic>();

            // No div has the id art(9), so nothing is written and the empty line stays.
            logic.InsertEditorialUnitContent(Act, "art(9)");

            Assert.Equal("Początek\r\rKoniec\r", Text(document));
            // The bare "&" makes the fragment malformed XML, so parsing throws XmlException.
            Assert.Throws<XmlException>(() => logic.InsertJudgmentContent("<p>Sąd & strony</p>", null, null));
        }
    }
}
