/*
 * Drives IAutonumberingLogic the way a user would. Each unit is inserted at the selection, its
 * text is typed after it and a new paragraph is started, so the next unit lands on its own line.
 * Unit definitions come from one EditorialUnits catalogue, looked up by id (artykul, ustep,
 * punkt). Numbers are read back from the document's content controls, which hold the labels
 * autonumbering wrote. The tests cover numbering order, refused insertions, indentation and
 * renumbering after a deletion.
 */
using System;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.EditorialUnits;
using RalreLin.Word.Logic;
using Xunit;
using Indentation = DocumentFormat.OpenXml.Wordprocessing.Indentation;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Editorial units inserted from the ribbon or the units window, numbered by the
    /// autonumbering.
    /// </summary>
    public class AutonumberingTests : WordTest
    {
        /// <summary>
        /// Looked up by id through GetUnit; shared by every insertion in a test.
        /// </summary>
        private readonly EditorialUnits _units = new EditorialUnits();

        /// <summary>
        /// The text of each content control in document order, that is, the unit labels such as
        /// "Art. 2." or "1.".
        /// </summary>
        private string[] Numbers(Document document) =>
            document.ContentControls.Select(c => c.Range.Text).ToArray();

        private void InsertUnit(string id, string text)
        {
            Resolve<IAutonumberingLogic>().InsertEditorialUnit(_units.GetUnit(id));
            Word.Selection.TypeText(text);
            // The paragraph break ends the unit, so the next InsertUnit call starts a new one.
            Word.Selection.TypeParagraph();
        }

        [Fact]
        public void UnitsAreNumberedWhenInserted()
        {
            var document = NewDocument();

            InsertUnit("artykul", " Pierwszy.");
            InsertUnit("artykul", " Drugi.");
            InsertUnit("ustep", " Ustęp drugiego.");
            InsertUnit("ustep", " Drugi ustęp.");
            InsertUnit("artykul", " Trzeci.");

            // Articles run 1, 2, 3 across the document. The two ustep units under Art. 2 count 1
            // and 2 on their own, and the last article goes on at 3.
            Assert.Equal(new[] { "Art. 1.", "Art. 2.", "1.", "2.", "Art. 3." }, Numbers(document));
        }
    
        [Fact]
        public void AUnitGoesNeitherIntoAControlNorUnderAUnitWithOtherSubunits()
        {
            var document = NewDocument();
            InsertUnit("artykul", " Pierwszy.");
            InsertUnit("ustep", " Ustęp.");
            var logic = Resolve<IAutonumberingLogic>();

            var number = document.ContentControls[1].Range;
            // One character inside the first number's control: inserting there throws
            // InvalidOperationException.
            document.Range(number.Start + 1, number.Start + 1).Select();
            Assert.Throws<InvalidOperationException>(() => logic.InsertEditorialUnit(_units.GetUnit("artykul")));
            // The end of the first article's text. That article already has an ustep subunit, so a
            // punkt there fails with InvalidDataException, a different exception from the control
            // case.
            var end = Find(document, " Pierwszy.").End;
            document.Range(end, end).Select();
            Assert.Throws<InvalidDataException>(() => logic.InsertEditorialUnit(_units.GetUnit("punkt")));

            // The refused insertions leave the existing labels as they were.
            Assert.Equal(new[] { "Art. 1.", "1." }, Numbers(document));
        }

        [Fact]
        public void AnIndentedUnitIsIndentedByWholeTwips()
        {
            var document = NewDocument();
            InsertUnit("artykul", " Pierwszy.");
            InsertUnit("punkt", " Punkt pierwszy.");

            using (var wrapper = Resolve<IWordProcessingDocumentFactory>().CreateDocument(document, true))
            {
                // The body holds a single Indentation with one attribute, and its value is the
                // whole-number twip string "284", not a fraction.
                Assert.Equal(new[] { "284" }, wrapper.Content.Body.Descendants<Indentation>().SelectMany(i => i.GetAttributes()).Select(a => a.Value));
            }
        }

        [Fact]
        public void AUnitDeletedAfterOtherControlsWereDeletedRenumbersTheRest()
        {
            var document = NewDocument();
            InsertUnit("artykul", " Pierwszy.");
            InsertUnit("artykul", " Drugi.");
            InsertUnit("artykul", " Trzeci.");
            var logic = Resolve<IAutonumberingLogic>();
            // The test hooks the renumbering to the before-delete event itself, so deletions made
            // through the selection start it.
            Resolve<IRalreLinDocument>().ContentControlBeforeDelete += (d, c) => logic.RefreshAutonumberingAfterControlsDeleted(c);
            // A rich-text control around "Drugi" that is not a unit label. It is deleted first, so
            // the unit deletion comes after another control has already gone.
            var other = document.ContentControls.Add(WdContentControlType.wdContentControlRichText, Find(document, "Drugi")).Range;

            // The range reaches one character past each end, so the whole control sits inside the
            // deleted selection.
            document.Range(other.Start - 1, other.End + 1).Select();
            Word.Selection.Delete();
            // Deletes from the start through the first article's text and its paragraph mark,
            // removing Art. 1. The remaining articles should renumber from 2 and 3 to 1 and 2.
            document.Range(0, Find(document, " Pierwszy.").End + 1).Select();
            Word.Selection.Delete();
            document.Range(0, 0).Select();

            Assert.Equal(new[] { "Art. 1.", "Art. 2." }, Numbers(document));
        }
    }
}
