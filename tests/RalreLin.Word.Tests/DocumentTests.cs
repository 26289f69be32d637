using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Links;
using RalreLin.Word.Logic.Links;
using Xunit;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// The Word wrappers the jobs stand on: the document events, the links kept in custom XML and
    /// the OpenXml copy of a document.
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
            Word.Documents.Open(Path.Combine(Folder, "a.docx"));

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

            ralreLinDocument.SuspendEvents();
            control.Range.Select();
            Save(document);
            ralreLinDocument.ResumeEvents();
            document.Range(0, 0).Select();
            ralreLinDocument.BlockNextContentControlEntered();
            control.Range.Select();
            document.Range(0, 0).Select();
            control.Range.Select();

            Assert.Equal(new[] { "entered" }, raised);
        }

        [Theory]
        [InlineData("a.docx", true)]
        [InlineData("a.doc", false)]
        public void OnlyWordOpenXmlDocumentsAreSupported(string fileName, bool supported)
        {
            Save(NewDocument("Ala ma kota"));
            Word.ActiveDocument.Close(WdSaveOptions.wdDoNotSaveChanges);
            File.Copy(Path.Combine(Folder, "a.docx"), Path.Combine(Folder, "a.doc"), true);
            Word.Documents.Open(Path.Combine(Folder, fileName));

            Assert.Equal(supported, Resolve<IRalreLinDocument>().Supported);
        }

        [Fact]
        public void LinksSavedInCustomXmlComeBackAfterSaveAndReopen()
        {
            var document = NewDocument("Zob. art. 5 Dz. U. z 2020 r. poz. 1740.");
            var link = new DocumentLink
            {
                Id = Guid.NewGuid(),
                Index = 1,
                Nro = "16798613",
                Signature = new LinkActSignature { Publisher = "Dz.U.", Year = "2020", Position = "1740" },
                Unit = new LinkUnit { Artykul = "5" }
            };
            Resolve<IRalreLinDocument>().CurrentDocument.LoadLinks(new List<DocumentLink> { link });

            Resolve<ILinksXmlStorage>().Save();
            Reopen(document);
            var restored = Resolve<ILinksXmlStorage>().Restore().Single();

            Assert.Equal(new object[] { link.Id, "16798613", "Dz.U.2020.1740", link.Unit.ToString() },
                new object[] { restored.Id, restored.Nro, restored.Signature.ToString(), restored.Unit.ToString() });
        }

        [Theory]
        [InlineData(false, false, "Ala ma psa\rDrugi akapit\r")]
        [InlineData(true, false, "Ala ma kota\rDrugi akapit\r")]
        [InlineData(false, true, "Ala ma psa\rDrugi akapit\r")]
        public void ChangesToTheOpenXmlCopyReachTheDocumentUnlessReadOnly(bool readOnly, bool range, string expected)
        {
            var document = NewDocument("Ala ma kota\rDrugi akapit");
            var factory = Resolve<IWordProcessingDocumentFactory>();

            using (var wrapper = range ? factory.CreateDocument(document.Content, readOnly) : factory.CreateDocument(document, readOnly))
            {
                var text = wrapper.Content.Body.Descendants<Text>().First(t => t.Text.Contains("kota"));
                text.Text = text.Text.Replace("kota", "psa");
            }

            Assert.Equal(expected, Text(document));
        }
    }
}
