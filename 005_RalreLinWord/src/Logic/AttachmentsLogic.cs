/*
 * Manages attachment links in the active Word document, meaning hyperlinks whose displayed text
 * starts with the attachment tag pattern. Counting and numbering read an Open XML snapshot built
 * by the factory. From it they collect runs inside hyperlink elements, runs with the Hyperlink
 * style and results of complex HYPERLINK fields, and keep those whose parent text matches the tag.
 * Inserting links and updating paths go through the live Word object model, which stores each
 * address relative to the document's own file when both share a URI scheme.
 * ConvertAllToAbsolutePaths turns relative addresses back into absolute ones against a base path
 * the caller supplies.
 */
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Exceptions;
using RalreLin.Word.Utils;
using NetOffice.WordApi;
using Document = NetOffice.WordApi.Document;
using Hyperlink = NetOffice.WordApi.Hyperlink;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class AttachmentsLogic : IAttachmentsLogic, IRalreLinLogic
    {
        #region Fields

        /// <summary>
        /// Matches displayed text that begins with the attachment prefix followed by one to six
        /// digits and a colon, the shape produced by AttachmentHyperlinkDisplayedText; the
        /// one-second timeout bounds each match.
        /// </summary>
        private static readonly Regex AttachmentTagRegex =
            new Regex(AttachmentTagRegexPattern, RegexOptions.Compiled | RegexOptions.ECMAScript, TimeSpan.FromSeconds(1));
        /// <summary>
        /// An address counts as absolute when it starts with a file, http, https or ftp scheme, or
        /// contains a letter followed by a colon as in a drive path; any other address is resolved
        /// against a base folder.
        /// </summary>
        private static readonly Regex AbsolutePathRegex =
            new Regex(AbsolutePathRegexPattern, RegexOptions.Compiled | RegexOptions.ECMAScript, TimeSpan.FromSeconds(1));

        #endregion
        
        #region Constants

        /// <summary>
        /// Displayed text of a new attachment link, where {0} is the attachment number and {1} its
        /// title.
        /// </summary>
        private const string AttachmentHyperlinkDisplayedText = "Załącznik nr {0}: {1}";
        private const string AttachmentTagRegexPattern = @"^Załącznik nr \d{1,6}:";
        /// <summary>
        /// Target frame passed to Hyperlinks.Add so the link opens in a new window.
        /// </summary>
        private const string TargetName = "_blank";
        private const string AbsolutePathRegexPattern = @"^((file|http|https|ftp)://)|[a-zA-z]\:";
        /// <summary>
        /// Text searched for in a complex field's code to recognise it as a hyperlink field.
        /// </summary>
        private const string AttachmentHyperlinkFieldCodeText = "HYPERLINK";
        private const string AttachmentHyperlinkStyleName = "Hyperlink";

        #endregion

        #region Attributes

        private readonly IApplication _wordApplication;
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;

        #endregion

        #region Constructors

        public AttachmentsLogic(IApplication wordApplication, IWordProcessingDocumentFactory wordProcessingDocumentFactory)
        {
            _wordApplication = wordApplication;
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
        }

        #endregion

        #region Methods

        #region Public methods

        public bool DocumentContainsAttachments()
        {
            return GetHyperLinks().Any();
        }

        /// <summary>
        /// Returns one more than the highest number among existing attachment links, or 1 when
        /// there are none. The number is the first run of digits in the parent's visible text, so
        /// links numbered 2 and 5 give 6.
        /// </summary>
        public int GetNextHyperlinkNumber()
        {
            var maxSequence = 1;
            var attachmentTags = GetHyperLinks();
            foreach (var attachment in attachmentTags)
            {
                var digit = Regex.Match(attachment.Parent.GetVisibleText(), @"\d+",
                    RegexOptions.None, TimeSpan.FromSeconds(1)).Value;
                var seqValue = int.Parse(digit) + 1;
                if (maxSequence < seqValue)
                {
                    maxSequence = seqValue;
                }
            }

            return maxSequence;
        }

        /// <summary>
        /// Rewrites every attachment link address relative to the active document's file. Relative
        /// addresses are first joined to the document's folder, so they are read as relative to the
        /// current location before being converted.
        /// </summary>
        public void UpdateAttachmentsPaths()
        {
            using (var document = _wordApplication.Document)
            {
                var hyperlinks = GetHyperlinksByTextToDisplay(document, AttachmentTagRegex);
                var documentPath = string.Concat(document.Path, Path.DirectorySeparatorChar, document.Name);
                foreach (var hyperlink in hyperlinks)
                {
                    var attachmentPath = hyperlink.Address;
                    if (!AbsolutePathRegex.IsMatch(attachmentPath))
                    {
                        attachmentPath = Path.Combine($"{document.Path}{Path.DirectorySeparatorChar}", attachmentPath);
                    }

                    var relativeHyperlink = GetRelativeAttachmentPath(documentPath, attachmentPath);
                    hyperlink.Address = relativeHyperlink;
                }
            }
        }

        /// <summary>
        /// Gathers into a list the hyperlinks whose TextToDisplay matches the regex; a hyperlink
        /// whose text cannot be read or matched, including a regex timeout, is skipped and the scan
        /// goes on.
        /// </summary>
        private IEnumerable<Hyperlink> GetHyperlinksByTextToDisplay(Document document, Regex regex)
        {
            var matchingHyperlinks = new List<Hyperlink>();

            foreach (Hyperlink hyperlink in document.Hyperlinks)
            {
                try
                {
                    if (regex.IsMatch(hyperlink.TextToDisplay))
                    {
                        matchingHyperlinks.Add(hyperlink);
                    }
                }
                catch
                {
                }
            }

            return matchingHyperlinks;
        }

        /// <summary>
        /// Replaces the selection with a new attachment link. The selection is left and cleared
        /// before the path is checked, so an empty path, or a path equal to the document's full
        /// path, throws after the selected content is gone. When the selection contains comments,
        /// no link is added.
        /// </summary>
        public void InsertAttachment(int attachmentNumber, string attachmentTitle, string attachmentPath)
        {


            using (var selection = _wordApplication.Selection)
            using (var document = _wordApplication.Document)
            {
                selection.LeaveContentControl();
                selection.Clear();
                var documentPath = string.Concat(document.Path, Path.DirectorySeparatorChar, document.Name);

                if (string.IsNullOrWhiteSpace(attachmentPath))
                {
                    throw new ArgumentException(
                        "Attachment filename cannot be empty", nameof(attachmentPath));
                }

                if (documentPath.Equals(attachmentPath))
                {
                    throw new InvalidOperationException("Actual document cannot be attached to itself.");
                }

                // Set relative path
                var relativeHyperlink = GetRelativeAttachmentPath(documentPath, attachmentPath);

                if (!selection.ContainsComments())
                {
                    try
                    {
                        document.Hyperlinks.Add(selection.Range, relativeHyperlink, null, null,
                        string.Format(AttachmentHyperlinkDisplayedText, attachmentNumber, attachmentTitle),
                        TargetName);
                    }
                    catch (COMException ex)
                    {
                        // COM errors that the extension judges irrelevant become
                        // InvalidWordOperationException; all others propagate unchanged.
                        if (ex.IsComExceptionIrrelevant())
                        {
                            throw new InvalidWordOperationException();
                        }

                        throw;
                    }
                }
            }
        }


        /// <summary>
        /// Works on the given document rather than the active one: relative attachment addresses
        /// are joined to basePath and absolute ones are written back unchanged. For example,
        /// basePath C:\Docs and address att\a.pdf give C:\Docs\att\a.pdf.
        /// </summary>
        public void ConvertAllToAbsolutePaths(Document document, string basePath)
        {
            var hyperlinks = GetHyperlinksByTextToDisplay(document, AttachmentTagRegex);
            foreach (var hyperlink in hyperlinks)
            {
                var attachmentPath = hyperlink.Address;
                if (!AbsolutePathRegex.IsMatch(attachmentPath))
                {
                    attachmentPath = Path.Combine($"{basePath}{Path.DirectorySeparatorChar}", attachmentPath);
                }

                hyperlink.Address = attachmentPath;
            }
        }

        public bool CanInsertAttachment()
        {
            using (var selection = _wordApplication.Selection)
            {
                return selection.IsInBody();
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Builds an Open XML view of the active document and keeps the hyperlink runs whose
        /// parent's visible text matches the attachment tag.
        /// </summary>
        private IEnumerable<Run> GetHyperLinks()
        {
            using (var document = _wordApplication.Document)
            using (var wordProcessingDocument = this._wordProcessingDocumentFactory.CreateDocument(document,true))
            {
                IEnumerable<Run> hyperlinks = GetHyperlinkRuns(wordProcessingDocument.Content);
                hyperlinks = hyperlinks.Where(x => AttachmentTagRegex.IsMatch(x.Parent.GetVisibleText()));
                return hyperlinks;
            }
        }

        private IEnumerable<Run> GetHyperlinkRuns(DocumentFormat.OpenXml.Wordprocessing.Document document)
        {
            var bodyRuns = document.Body.Descendants<Run>().ToList();
            var runs = new List<Run>();
            //take hyperlinks
            var internalHyperlinks = bodyRuns.FindAll(x => x.Parent is DocumentFormat.OpenXml.Wordprocessing.Hyperlink);
            runs.AddRange(internalHyperlinks);
            //take styled hyperlinks
            var xmlStyles = new XmlStyles(document);
            var styledRuns = xmlStyles.GetRunsByStyleName(AttachmentHyperlinkStyleName);
            runs.AddRange(styledRuns);

            //take complex hyperlinks
            var fieldCodes = document.Body.Descendants<FieldCode>();
            foreach (var fieldCode in fieldCodes)
            {
                if (fieldCode.IsInComplexField()
                    && fieldCode.Text.Contains(AttachmentHyperlinkFieldCodeText))
                {
                    // In a complex field, the run after the field-code run holds the separate
                    // field character, and the run after that holds the displayed result, which is
                    // taken here.
                    runs.Add(fieldCode.Parent.NextSibling<Run>().NextSibling<Run>());
                }
            }

            // A run can be found by more than one rule, such as a styled run inside a hyperlink
            // element, so duplicates are removed.
            return runs.Distinct();
        }

        /// <summary>
        /// Returns the attachment path relative to the document file; attachmentPath must be
        /// absolute for the Uri constructor. An unsaved document with an empty path returns the
        /// full unescaped attachment URI, and differing schemes, such as a file document and an
        /// http attachment, return the path as given. Example: C:\Docs\a.docx and C:\Docs\att\b.pdf
        /// give att/b.pdf.
        /// </summary>
        private string GetRelativeAttachmentPath(string documentPath, string attachmentPath)
        {
            var attachmentUri = new Uri(attachmentPath);

            using (var document = this._wordApplication.Document)
            {
                if (string.IsNullOrWhiteSpace(document.Path))
                {
                    return Uri.UnescapeDataString(attachmentUri.ToString());
                }
            }

            var documentUri = new Uri(documentPath);

            if (attachmentUri.Scheme != documentUri.Scheme)
            {
                return attachmentPath;
            }

            var relativeUri = documentUri.MakeRelativeUri(attachmentUri);
            return Uri.UnescapeDataString(relativeUri.ToString());
        }
        #endregion

        #endregion
    }
}
