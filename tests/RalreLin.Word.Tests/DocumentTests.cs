/*
 * Exercises IRalreLinDocument and IWordProcessingDocumentFactory. IRalreLinDocument raises Word's
 * document and content-control activity as its own events, can suspend them and can block the next
 * control-entered event. IWordProcessingDocumentFactory opens an OpenXml copy of a document or a
 * range. The tests record each raised event into a list to pin down its order, check that nested
 * SuspendedEventsScope objects restore revision tracking per document, and check that edits to a
 * writable copy reach Word when the wrapper is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Word.Utils;
using Xunit;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// The Word wrappers the jobs stand on: the document events and the OpenXml copy of a document.
    /// </summary>
    public class DocumentTests : WordTest
    {
        [Fact]
        public void WordsEventsComeAsTheDocumentEvents()
        {
            var ralreLinDocument = Resolve<IRalreLinDocument>();
            var raised = new List<string>();
            ralreLinDocument.DocumentCreated += d => raised.Add("created");
            ralreLinDocument.DocumentOpened += d => raised.Add("opened " + d.Name);
            ralreLinDocument.DocumentChanged += d => raised.Add("changed");
            ralreLinDocument.DocumentBeforeSave += d => raised.Add("before save");
            ralreLinDocument.DocumentClosed += d => raised.Add("closed");
            ralreLinDocument.ContentControlEntered += (d, c) => raised.Add("entered " + c.Tag);
            ralreLinDocument.ContentControlBeforeDelete += (d, c) => raised.Add("deleted " + c.Tag);

            var document = NewDocument("Ala ma kota");
            var control = document.ContentControls.Add(WdContentControlType.wdContentControlText, Find(document, "kota"));
            control.Tag = "T";
            control.Range.Select();
            Save(document);
            control.Delete();
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
            // Save(document) with no name wrote a.docx into the test folder, which is reopened
            // here.
            Word.Documents.Open(Path.Combine(Folder, "a.docx"));

            // Creating a document raises created and then changed. Selecting the control raises
            // entered with its tag. Reopening raises opened with the file name, followed by
            // another changed.
            Assert.Equal(new[] { "created", "changed", "entered T", "before save", "deleted T", "closed", "opened a.docx", "changed" }, raised);
        }

        [Fact]
        public void SuspendedEventsAndABlockedEnterAreNotRaised()
        {
            var ralreLinDocument = Resolve<IRalreLinDocument>();
            var document = NewDocument("Ala ma kota");
            var control = document.ContentControls.Add(WdContentControlType.wdContentControlText, Find(document, "kota"));
            var raised = new List<string>();
            ralreLinDocument.ContentControlEntered += (d, c) => raised.Add("entered");
            ralreLinDocument.DocumentBeforeSave += d => raised.Add("before save");

            // While events are suspended, neither the control entry nor the save is recorded.
            ralreLinDocument.SuspendEvents();
            control.Range.Select();
            Save(document);
            ralreLinDocument.ResumeEvents();
            document.Range(0, 0).Select();
            // Blocks only the next entry; after leaving the control, entering it again is
            // recorded. Only one entered event appears in all.
            ralreLinDocument.BlockNextContentControlEntered();
            control.Range.Select();
            document.Range(0, 0).Select();
            control.Range.Select();

            Assert.Equal(new[] { "entered" }, raised);
        }

        [Fact]
        public void EachSuspendedEventsScopeGivesBackTheRevisionTrackingOfItsOwnDocument()
        {
            var ralreLinDocument = Resolve<IRalreLinDocument>();
            var first = NewDocument("Pierwszy");
            first.TrackRevisions = true;
            // Each scope turns revision tracking off in the document active when it is created.
            // The outer scope covers the first document and the inner one the second.
            var outer = new SuspendedEventsScope(ralreLinDocument);
            var second = NewDocument("Drugi");
            second.TrackRevisions = true;
            var inner = new SuspendedEventsScope(ralreLinDocument);
            var suspended = new[] { first.TrackRevisions, second.TrackRevisions };

            inner.Dispose();
            // Disposed in reverse order of creation, each scope turns tracking back on in its own
            // document.
            outer.Dispose();

            Assert.Equal(new[] { false, false }, suspended);
            Assert.Equal(new[] { true, true }, new[] { first.TrackRevisions, second.TrackRevisions });
        }

        [Theory]
        [InlineData(false, false, "Ala ma psa\rDrugi akapit\r")]
        [InlineData(true, false, "Ala ma kota\rDrugi akapit\r")]
        [InlineData(false, true, "Ala ma psa\rDrugi akapit\r")]
        public void ChangesToTheOpenXmlCopyReachTheDocumentUnlessReadOnly(bool readOnly, bool range, string expected)
        {
            var document = NewDocument("Ala ma kota\rDrugi akapit");
            var factory = Resolve<IWordProcessingDocumentFactory>();

            // Disposing the wrapper writes edits back unless the copy is read-only. The third case
            // shows a copy of the whole content range writes back as well.
            using (var wrapper = range ? factory.CreateDocument(document.Content, readOnly) : factory.CreateDocument(document, readOnly))
            {
                var text = wrapper.Content.Body.Descendants<Text>().First(t => t.Text.Contains("kota"));
                text.Text = text.Text.Replace("kota", "psa");
            }

            Assert.Equal(expected, Text(document));
        }
    }
}
