/*
 * Checks two attachment services taken from the container. IAttachmentsLogic writes numbered
 * hyperlinks to attachment files and rewrites their addresses between absolute and
 * document-relative forms. ICustomXmlAttachmentsLogic stores attachment bytes inside the document.
 * Each test creates real files under a zalaczniki subfolder of the test folder, acts through the
 * logic and compares the hyperlinks as "text -> address" strings. Numbers are read back from the
 * links already in the document, so GetNextHyperlinkNumber depends on what earlier steps inserted.
 */
using System;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Data;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Attachments: links "Załącznik nr N: title" to files, relative to the saved document, and
    /// attachment files kept inside the document.
    /// </summary>
    public class AttachmentsTests : WordTest
    {
        /// <summary>
        /// Creates the zalaczniki folder when it is missing and writes the file name as the file's
        /// content, so the logic gets a file that exists on disk; returns its absolute path.
        /// </summary>
        private string AttachmentFile(string name)
        {
            var path = Path.Combine(Folder, "zalaczniki", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Joins each hyperlink's display text and address into one string, in document order, so
        /// one assertion checks both the label and the target.
        /// </summary>
        private static string[] Links(Document document) =>
            document.Hyperlinks.Select(h => h.TextToDisplay + " -> " + h.Address).ToArray();

        [Fact]
        public void AttachmentsAreNumberedAndLinkedRelativeToTheSavedDocument()
        {
            var document = NewDocument("Umowa ");
            var logic = Resolve<IAttachmentsLogic>();
            var first = AttachmentFile("pełnomocnictwo 1.pdf");

            // The document has no folder yet, so the address stays absolute, as the first
            // assertion shows.
            logic.InsertAttachment(logic.GetNextHyperlinkNumber(), "Pełnomocnictwo", first);
            var unsaved = Links(document);
            // Only a saved document has a folder to be relative to; UpdateAttachmentsPaths then
            // rewrites the existing absolute address to zalaczniki/pełnomocnictwo 1.pdf, with a
            // forward slash.
            Save(document, "umowa.docx");
            logic.UpdateAttachmentsPaths();
            Word.Selection.TypeText(", ");
            // Inserted after the save, so this address is written relative at once.
            logic.InsertAttachment(logic.GetNextHyperlinkNumber(), "Wyciąg", AttachmentFile("wyciąg.pdf"));

            Assert.Equal(new[] { "Załącznik nr 1: Pełnomocnictwo -> " + first }, unsaved);
            Assert.Equal(new[]
            {
                "Załącznik nr 1: Pełnomocnictwo -> zalaczniki/pełnomocnictwo 1.pdf",
                "Załącznik nr 2: Wyciąg -> zalaczniki/wyciąg.pdf"
            }, Links(document));
            // Links 1 and 2 exist, so the next number is 3.
            Assert.Equal(3, logic.GetNextHyperlinkNumber());
        }

        [Fact]
        public void AttachmentPathsBecomeAbsoluteForACopyOfTheDocument()
        {
            var document = NewDocument("Umowa ");
            var logic = Resolve<IAttachmentsLogic>();
            var file = AttachmentFile("a.pdf");
            Save(document, "umowa.docx");
            // The document is saved first, so the link is stored relative to its folder.
            logic.InsertAttachment(1, "A", file);

            // Each relative address is resolved against the folder passed in, which gives back the
            // full path of a.pdf.
            logic.ConvertAllToAbsolutePaths(document, document.Path);

            Assert.Equal(new[] { "Załącznik nr 1: A -> " + file }, Links(document));
        }

        [Fact]
        public void AttachmentPathsBecomeAbsoluteInTheGivenDocumentWhileAnotherIsActive()
        {
            var document = NewDocument("Umowa ");
            var logic = Resolve<IAttachmentsLogic>();
            var file = AttachmentFile("a.pdf");
            Save(document, "umowa.docx");
            logic.InsertAttachment(1, "A", file);
            logic.UpdateAttachmentsPaths();
            // The new document becomes the active one, so the conversion must act on the document
            // it is given and not on the active one.
            NewDocument("Inny");

            logic.ConvertAllToAbsolutePaths(document, document.Path);

            Assert.Equal(new[] { "Załącznik nr 1: A -> " + file }, Links(document));
        }

        [Fact]
        public void AnAttachmentInAHyperlinkFieldIsCounted()
        {
            var document = NewDocument();
            // Writes the hyperlink as raw field characters (begin, instruction, separate, result,
            // end) rather than through Hyperlinks.Add. The logic still recognises it by its
            // "Załącznik nr 3" display text.
            document.Content.InsertXML(
                "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p>" +
                "<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r>" +
                "<w:r><w:instrText xml:space=\"preserve\"> HYPERLINK \"zalaczniki/a.pdf\" </w:instrText></w:r>" +
                "<w:r><w:fldChar w:fldCharType=\"separate\"/></w:r>" +
                "<w:r><w:t>Załącznik nr 3: A</w:t></w:r>" +
                "<w:r><w:fldChar w:fldCharType=\"end\"/></w:r>" +
                "</w:p></w:body></w:document>");
            var logic = Resolve<IAttachmentsLogic>();

            Assert.True(logic.DocumentContainsAttachments());
            // With one attachment numbered 3, the next number is 4. It follows the highest N
            // written and not the count of links, which would give 2.
            Assert.Equal(4, logic.GetNextHyperlinkNumber());
        }

        [Fact]
        public void ADocumentCannotBeAttachedToItselfNorAnEmptyPath()
        {
            var document = NewDocument("Umowa ");
            Save(document, "umowa.docx");
            var logic = Resolve<IAttachmentsLogic>();

            // The saved document's own full path is refused with InvalidOperationException. A path
            // of only whitespace is refused with ArgumentException.
            Assert.Throws<InvalidOperationException>(() => logic.InsertAttachment(1, "Ja", document.FullName));
            Assert.Throws<ArgumentException>(() => logic.InsertAttachment(1, "Nic", " "));
            // Neither failed call leaves a link behind.
            Assert.False(logic.DocumentContainsAttachments());
        }

        [Fact]
        public void AttachmentFilesAreKeptInTheDocumentUntilDeleted()
        {
            var document = NewDocument("Umowa");
            var logic = Resolve<ICustomXmlAttachmentsLogic>();
            var attachment = new Attachment { Name = "skan", Extension = ".pdf" };

            // Metadata and bytes are passed apart. The listed attachment later carries a DataId
            // that GetData resolves to the bytes.
            logic.Add(attachment, new AttachmentData { Data = new byte[] { 1, 2, 3 } });
            // Reading after Reopen shows that the attachment and its bytes survive reopening the
            // document, not just the in-memory state.
            Reopen(document);
            var kept = logic.GetAttachments().Single();
            var data = logic.GetData(kept.DataId).Data;
            logic.Delete(kept.Id);

            // The Id read back equals the one held by the Attachment object that was added, so the
            // id survives the round trip.
            Assert.Equal(new object[] { attachment.Id, "skan", new byte[] { 1, 2, 3 } }, new object[] { kept.Id, kept.Name, data });
            Assert.Empty(logic.GetAttachments());
        }
    }
}
