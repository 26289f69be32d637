/*
 * Checks document creation and copying in the add-in. One path opens a shipped template and fills
 * its tagged fields. Another path fills a hand-tagged field and keeps its formatting. The tests
 * also copy a document that has links and a numbering unit, and copy a saved template file into a
 * new document.
 */
using System;
using System.IO;
using System.Linq;
using NetOffice.WordApi.Enums;
using RalreLin.Word.Enums;
using RalreLin.Word.Logic;
using RalreLin.Word.Templates;
using RalreLin.Word.Utils;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// New documents from the shipped templates with their fields filled in, and copies of
    /// documents and template files.
    /// </summary>
    public class TemplatesTests : WordTest
    {
        [Fact]
        public void ATemplateOpensAsANewDocumentWhoseFieldsAreFilledIn()
        {
            var logic = Resolve<ITemplateLogic>();

            logic.LoadDocumentFile(TemplateType.Ugoda);
            var fields = logic.GetTemplateContentControls();
            // Each field gets its own tag name in brackets, so the text shows which field landed
            // where.
            fields.ForEach(f => f.Text = "[" + f.TagName + "]");
            logic.ReplaceContentControls(fields);

            Assert.Contains(fields, f => f.TagName == "Wierzyciel" && f.Location == DocumentPartType.Body);
            Assert.StartsWith("UGODA\rzawarta w dniu [Data zawarcia ugody] w [Miejscowość zawarcia ugody] pomiędzy:\r[Wierzyciel], adres:",
                Text(Word.ActiveDocument));
            // Filling replaces the controls with plain text, so none remain.
            Assert.Equal(0, Word.ActiveDocument.ContentControls.Count);
        }

        [Fact]
        public void AFilledFieldKeepsTheFormattingOfItsText()
        {
            var document = NewDocument("Wierzyciel: [nazwa]");
            var control = document.ContentControls.Add(WdContentControlType.wdContentControlRichText, Find(document, "[nazwa]"));
            // The template prefix is what makes GetTemplateContentControls pick this control up.
            control.Tag = TagData.GetTagNamePrefix(ContentControlType.Template) + "Wierzyciel";
            control.Range.Font.Color = WdColor.wdColorRed;
            var logic = Resolve<ITemplateLogic>();

            var fields = logic.GetTemplateContentControls();
            fields.ForEach(f => f.Text = "Jan Kowalski");
            logic.ReplaceContentControls(fields);

            Assert.Equal("Wierzyciel: Jan Kowalski\r", Text(document));
            // The replacement must take over the red of the bracketed text it replaced.
            Assert.Equal(WdColor.wdColorRed, Find(document, "Jan Kowalski").Font.Color);
        }

        [Fact]
        public void ACopyDropsTheUnitNumberingAndKeepsTheLinks()
        {
            var source = LinkedDocument();
            // Inserts an "artykul" editorial unit at the cursor, which NewDocument left at the
            // end.
            Resolve<IAutonumberingLogic>().InsertEditorialUnit(new Common.EditorialUnits.EditorialUnits().GetUnit("artykul"));

            Resolve<IDocumentCopyLogic>().OpenDocumentCopy();
            var copy = Word.ActiveDocument;

            Assert.NotEqual(source, copy);
            Assert.Equal(Text(source), Text(copy));
            Assert.Equal(new[] { "art. 5", "art. 7" }, Resolve<IRalreLinDocument>().CurrentDocument.Links.Select(l => l.ContentControl.Range.Text));
            // Only the two unit controls and the signature control are expected; the numbering
            // unit's control is not copied.
            Assert.Equal(3, copy.ContentControls.Count);
        }

        [Fact]
        public void ATemplateFileIsCopiedIntoANewDocumentAndAMissingOneIsRefused()
        {
            var path = Save(NewDocument("Wzór pisma\rTreść"), "wzor.docx");
            var logic = Resolve<IDocumentCopyLogic>();

            logic.CopyTemplateToCurrentDocument(path);

            // The saved source document plus the new copy.
            Assert.Equal(2, Word.Documents.Count);
            Assert.Equal("Wzór pisma\rTreść\r", Text(Word.ActiveDocument));
            // A path with no file behind it must throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => logic.CopyTemplateToCurrentDocument(Path.Combine(Folder, "brak.docx")));
        }
    }
}
