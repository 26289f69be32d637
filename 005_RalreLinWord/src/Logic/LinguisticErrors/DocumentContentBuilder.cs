/*
 * Walks every descendant of the document body once, in document order, and builds two strings side
 * by side: a plain one and a formatted one. It also fills a list of DocumentText records that map
 * each Text element to its offsets in both strings. Each element passes through paragraph
 * counting, then break and tab handling, then text appending, then bookmark tracking. The state
 * lives in fields, so a second call on the same instance continues from where the first one
 * stopped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Extensions;
using RalreLin.Word.Logic.Data;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    internal class DocumentContentBuilder
    {
        /// <summary>
        /// The offsets recorded in textInstances refer to the two strings returned here, so the
        /// list and the strings must come from the same call.
        /// </summary>
        public void GetDocumentContent(WordProcessingDocumentWrapper document, out string documentContent,
            out string formattedDocumentContent, List<DocumentText> textInstances)
        {
            foreach (var element in document.Content.Body.Descendants())
            {
                HandleParagraph(element);
                HandelWhitespace(element);
                HandleText(element, textInstances);
                HandleBookmark(element);
            }

            documentContent = _documentText.ToString();
            formattedDocumentContent = _formattedDocumentText.ToString();
            // This one-to-one character replacement keeps the formatted string's length unchanged,
            // so the recorded formatted offsets stay valid.
            formattedDocumentContent = formattedDocumentContent.Replace('\u00A0', ' ');
        }

        /// <summary>
        /// Only one matching bookmark is tracked at a time. Starts found while already inside one
        /// are skipped, and only the BookmarkEnd with the stored id ends the ignored region.
        /// </summary>
        private void HandleBookmark(OpenXmlElement element)
        {
            if (element is BookmarkEnd)
            {
                if (((BookmarkEnd) element).Id.Value == _bookmarkId)
                {
                    _inBookmark = false;
                }
            }
            else if (element is BookmarkStart && !_inBookmark &&
                     ((BookmarkStart) element).Name.ToString().StartsWith(LinguisticErrorsLogic.LinguisticErrorBookmarkName))
            {
                _inBookmark = true;
                _bookmarkId = ((BookmarkStart) element).Id.Value;
            }
        }

        /// <summary>
        /// Offsets are taken before appending. For example, with plain length 12, formatted length
        /// 10 and content "cat", the record spans 12–15 plain and 10–13 formatted.
        /// </summary>
        private void HandleText(OpenXmlElement element, List<DocumentText> textInstances)
        {
            if (!(element is Text))
                return;

            var content = element.InnerText;
            textInstances.Add(new DocumentText
            {
                Ignored = _inBookmark || element.Ascendant<Hyperlink>() != null,
                ParagraphNumber = _paragraphNumber,
                StartPositionInDocumentText = _documentText.Length,
                StartPositionInFormattedDocumentText = _formattedDocumentText.Length,
                EndPositionInFormattedDocumentText = _formattedDocumentText.Length + content.Length,
                EndPositionInDocumentText = _documentText.Length + content.Length,
                OpenXmlText = element as Text
            });

            _formattedDocumentText.Append(content);
            _documentText.Append(content);

            // A newline goes into both strings after a paragraph's last text and falls outside
            // that text's end offset. Paragraphs without any Text add no newline.
            if ((element as Text).IsLastInParagraph())
            {
                _documentText.Append("\n");
                _formattedDocumentText.Append("\n");
            }
        }

        /// <summary>
        /// The plain string always gets a newline or a tab here. The formatted string gets at most
        /// one space, and only outside ignored regions and hyperlinks, which is why the two sets of
        /// offsets drift apart.
        /// </summary>
        private void HandelWhitespace(OpenXmlElement element)
        {
            if (!(element is Break) && !(element is TabChar))
                return;

            if (!element.NextOrLastCharacterIsSpace() && !_inBookmark && element.Ascendant<Hyperlink>() == null)
            {
                _formattedDocumentText.Append(" ");
            }

            var whiteSpace = element is Break ? "\n" : "\t";
            _documentText.Append(whiteSpace);
        }

        private void HandleParagraph(OpenXmlElement element)
        {
            if (element is Paragraph)
            {
                _paragraphNumber++;
            }
        }

        /// <summary>
        /// Starts at -1 so that the first Paragraph met is numbered 0.
        /// </summary>
        private int _paragraphNumber = -1;
        private bool _inBookmark = false;
        private string _bookmarkId = string.Empty;
        private StringBuilder _documentText = new StringBuilder();
        private StringBuilder _formattedDocumentText = new StringBuilder();
    }
}
