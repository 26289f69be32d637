/*
 * Turns the add-in's requests into edits of the Word document through the application wrapper.
 * Short text is typed straight at the selection. HTML, editorial units and judgments are handed to
 * the content formatter, so a footnote insertion first moves the selection into a new footnote.
 * Every Word object taken from the wrapper sits in a using block and is disposed when the step
 * ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Links;
using RalreLin.Common.Logic.SendDocumentByEmail;
using RalreLin.Word.Extensions;
using RalreLin.Word.Properties;

namespace RalreLin.Word.Logic
{
    /// <summary>
    /// Plain insertions at the cursor, into a footnote or into a new document. HTML goes through
    /// the content formatter, which inserts at the selection.
    /// </summary>
    public class BasicLogic : IBasicLogic, IRalreLinLogic
    {
        private readonly IApplication _application;
        private readonly IContentFormatterLogic _contentFormatterLogic;

        public BasicLogic(IApplication application, IContentFormatterLogic contentFormatterLogic)
        {
            _application = application;
            _contentFormatterLogic = contentFormatterLogic;
        }

        public string GetSelectionText()
        {
            // The selection wrapper is disposed once its text has been read.
            using (var selection = _application.Selection)
            {
                return selection.Text;
            }
        }

        /// <exception cref="InvalidOperationException">Thrown when the selection is not in the document body.</exception>
        public void InsertTextIntoFootnote(string text)
        {
            using (var document = _application.Document)
            using (var selection = _application.Selection)
            {
                // The check runs before Add, so a selection outside the body throws and no
                // footnote is left behind.
                CheckFootnotePosition(selection);
                // Type.Missing leaves the reference mark unset, so Word numbers the footnote
                // itself; text becomes the footnote's text.
                document.Footnotes.Add(selection.Range, Type.Missing, text);
            }
        }

        public void InsertHtmlIntoFootnote(string html)
        {
            // Must come first: the formatter writes at the selection, which now lies inside the
            // new footnote.
            SelectNewFootnote();
            _contentFormatterLogic.InsertDocumentContent(html);
        }

        public void InsertEditorialUnitHtmlIntoFootnote(string html, DocumentLink link)
        {
            SelectNewFootnote();
            // The link's unit is converted to the API id format before the formatter gets it.
            _contentFormatterLogic.InsertEditorialUnitContent(html, link.Unit.ConvertLinkUnitsToApiIdFormat());
        }

        public bool CanInsertText()
        {
            using (var selection = _application.Selection)
            {
                // The same body test the footnote insertions apply before they add a footnote.
                return selection.IsInBody();
            }
        }

        /// <summary>
        /// Typed at the cursor, outside any content control, so a link's control is never changed.
        /// </summary>
        public void InsertText(string text)
        {
            using (var selection = _application.Selection)
            {
                selection.LeaveContentControl();
                selection.TypeText(text);
            }
        }

        public void InsertNewLine()
        {
            using (var selection = _application.Selection)
            {
                selection.TypeParagraph();
            }
        }

        public void InsertFullHtml(string html)
        {
            _contentFormatterLogic.InsertDocumentContent(html);
        }

        public void InsertFullHtml(string html, JudgmentHeader judgmentHeader, List<Thesis> thesises)
        {
            _contentFormatterLogic.InsertJudgmentContent(html, judgmentHeader, thesises);
        }

        /// <summary>
        /// Builds the judgment in a new document, saves it in its own temporary folder and closes
        /// it. The caller deletes the file when done.
        /// </summary>
        public string CreateTmpJudgmentFile(string judgmentContent, JudgmentHeader judgmentHeader,
            List<Thesis> thesises, ConvertFileType fileType)
        {
            // Each call gets a fresh folder named by a GUID in "N" format (32 hex digits, no
            // hyphens). Two calls can then both write the same fixed file name without clashing.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var isPdf = fileType == ConvertFileType.Pdf;
            // The extension follows the save format: Pdf gives ".pdf" and wdFormatPDF, and any
            // other ConvertFileType gives ".docx" and wdFormatXMLDocument.
            var path = Path.Combine(folder, Resources.Document + (isPdf ? ".pdf" : ".docx"));

            using (var documents = _application.Word.Documents)
            using (var document = documents.Add())
            {
                // The new document is passed explicitly, so the content goes into it and not into
                // the user's active document.
                _contentFormatterLogic.InsertJudgmentContent(judgmentContent, judgmentHeader, thesises, document);
                document.SaveAs2(path, isPdf ? WdSaveFormat.wdFormatPDF : WdSaveFormat.wdFormatXMLDocument);
                // The file has already been written by SaveAs2, so Close discards changes instead
                // of asking to save. The folder is not removed here.
                document.Close(WdSaveOptions.wdDoNotSaveChanges);
            }

            return path;
        }

        public void InsertEditorialUnitHtml(string html, DocumentLink link)
        {
            _contentFormatterLogic.InsertEditorialUnitContent(html, link.Unit.ConvertLinkUnitsToApiIdFormat());
        }

        public void InsertHtmlParagraphs(string html)
        {
            _contentFormatterLogic.InsertDocumentContent(html);
        }

        public void CreateNewDocumentWithText(string text)
        {
            using (var documents = _application.Word.Documents)
            using (var document = documents.Add())
            {
                // Range(0, 0) is the empty range at the start of the new document, so the text
                // becomes its content. No Close is called, so the document stays open for the
                // user.
                document.Range(0, 0).Text = text;
            }
        }

        /// <summary>
        /// Saves the active document as .docx beside the original file, which stays as it was.
        /// </summary>
        public void ConvertNotSupportedDocumentToDocx()
        {
            using (var document = _application.Document)
            {
                // Path.ChangeExtension swaps only the extension, for example C:\docs\memo.doc
                // gives C:\docs\memo.docx.
                document.SaveAs2(Path.ChangeExtension(document.FullName, ".docx"), WdSaveFormat.wdFormatXMLDocument);
            }
        }

        private void SelectNewFootnote()
        {
            using (var document = _application.Document)
            using (var selection = _application.Selection)
            {
                CheckFootnotePosition(selection);
                // The footnote is added with no text; selecting its range moves the cursor inside
                // it for the formatter.
                var footnote = document.Footnotes.Add(selection.Range);
                footnote.Range.Select();
            }
        }

        private static void CheckFootnotePosition(Selection selection)
        {
            // A failed check throws before any footnote is added.
            if (!selection.IsInBody())
            {
                throw new InvalidOperationException("A footnote can be inserted only in the document body.");
            }
        }
    }
}
