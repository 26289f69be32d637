using System;
using System.Linq;
using NetOffice.WordApi.Enums;
using RalreLin.Word.Logic;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Plain insertions: the section sign of the ribbon, text of the links pane at the cursor, in
    /// a footnote and in a new document.
    /// </summary>
    public class BasicLogicTests : WordTest
    {
        private string[] Footnotes(NetOffice.WordApi.Document document)
        {
            using (var copy = Resolve<IWordProcessingDocumentFactory>().CreateDocument(document, true))
            {
                return copy.WordProcessingDocument.MainDocumentPart.FootnotesPart.Footnotes
                    .Elements<DocumentFormat.OpenXml.Wordprocessing.Footnote>()
                    .Where(f => f.Id > 0).Select(f => f.InnerText.Trim()).ToArray();
            }
        }

        [Fact]
        public void TextGoesToTheCursorToAFootnoteAndToANewDocument()
        {
            var document = NewDocument("Przepis");
            var logic = Resolve<IBasicLogic>();

            logic.InsertText(" §");
            logic.InsertNewLine();
            logic.InsertText("1.");
            logic.InsertTextIntoFootnote("Dz. U. z 2020 r. poz. 1740");
            logic.CreateNewDocumentWithText("Nowy dokument");

            Assert.Equal("Przepis §\r1.\u0002\r", Text(document));
            Assert.Equal(new[] { "Dz. U. z 2020 r. poz. 1740" }, Footnotes(document));
            Assert.Equal(new[] { Text(document), "Nowy dokument\r" }, Word.Documents.Select(Text));
        }

        [Fact]
        public void TextTypedInAContentControlGoesAfterIt()
        {
            var document = NewDocument("art. 5 ustawy");
            var control = document.ContentControls.Add(WdContentControlType.wdContentControlText, Find(document, "art. 5"));
            document.Range(control.Range.Start + 2, control.Range.Start + 2).Select();

            Resolve<IBasicLogic>().InsertText("§");

            Assert.Equal("art. 5", control.Range.Text);
            Assert.Equal("art. 5§ ustawy\r", Text(document));
        }

        [Fact]
        public void AFootnoteCannotBeInsertedOutsideTheBody()
        {
            var document = NewDocument("Przepis");
            var logic = Resolve<IBasicLogic>();
            document.Footnotes.Add(document.Content, Type.Missing, "Przypis").Range.Select();

            Assert.Throws<InvalidOperationException>(() => logic.InsertTextIntoFootnote("Drugi"));
            Assert.Equal(new[] { "Przypis" }, Footnotes(document));
        }
    }
}
