/*
 * Creates a new Word document holding a copy of the active one, or of a template file, by
 * replacing the new document's Open XML parts with the source's parts. OpenDocumentCopy snapshots
 * the current links first and copies the parts through wrappers from
 * _wordProcessingDocumentFactory. It then strips autonumbering content controls and ignored-error
 * bookmarks from the copy, writes the snapshot into the copy's links part, restores and restyles
 * links, and makes attachment paths absolute. CopyTemplateToCurrentDocument does only the part
 * copy, reading the template file directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Keys;
using RalreLin.Word.Utils;
using NetOffice.WordApi;
using Document = NetOffice.WordApi.Document;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class DocumentCopyLogic : IDocumentCopyLogic, IRalreLinLogic
    {
        /// <summary>
        /// Prefix shared by the bookmarks that mark ignored linguistic errors; any bookmark whose
        /// name starts with it is dropped from a copy.
        /// </summary>
        private static readonly string LinguisticErrorBookmarkName = "_" + SharedKeys.Prefix + Enums.BookmarkType.IgnoredError.GetDescription() + "_";

        private readonly IApplication _application;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;
        private readonly ILinksLogic _linksLogic;
        private readonly ILinksStyleLogic _linksStyleLogic;
        private readonly IAttachmentsLogic _attachmentsLogic;

        public DocumentCopyLogic(
            IApplication application,
            IRalreLinDocument document,
            IWordProcessingDocumentFactory wordProcessingDocumentFactory, 
            ILinksLogic linksLogic, 
            ILinksStyleLogic linksStyleLogic, 
            IAttachmentsLogic attachmentsLogic)
        {
            _application = application;
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
            _ralreLinDocument = document;
            _linksLogic = linksLogic;
            _linksStyleLogic = linksStyleLogic;
            _attachmentsLogic = attachmentsLogic;
        }

        public void OpenDocumentCopy()
        {
            // Snapshot of the source's links, taken before any new document exists; RestoreLinks
            // later writes this list into the copy.
            List<DocumentLink> oldDocumentLinks = _ralreLinDocument.CurrentDocument.Links.ToList();

            var sourceDocument = _application.Document;
            // Events are resumed only around Documents.Add and suspended again before the content
            // is replaced, so the part copy, cleanup and link restoration all run with events
            // suspended.
            _ralreLinDocument.ResumeEvents();

            var newDocument = _application.Word.Documents.Add();
            _ralreLinDocument.SuspendEvents();

            using (var sourceDocumentWrapper = _wordProcessingDocumentFactory.CreateDocument(sourceDocument, true))
            using (var destinationDocumentWrapper = _wordProcessingDocumentFactory.CreateDocument(newDocument, false))
            {
                // Cleanup runs on the destination only, after its parts have been replaced, so the
                // source document keeps its content controls and bookmarks.
                CopyContents(sourceDocumentWrapper.WordProcessingDocument, destinationDocumentWrapper.WordProcessingDocument);
                CleanupContent(destinationDocumentWrapper.WordProcessingDocument);
            }

            // Both steps work on the Word document after the Open XML wrappers have been disposed.
            RestoreLinks(newDocument, oldDocumentLinks);
            ChangeAttachmentsPathsToAbsolute(sourceDocument, newDocument);
        }

        public void CopyTemplateToCurrentDocument(string templatePath)
        {
            // A missing file is reported with the same ArgumentNullException as a null or empty
            // path.
            if (String.IsNullOrEmpty(templatePath) || !File.Exists(templatePath))
                throw new ArgumentNullException("templatePath", "'templatePath' can't be NULL or Empty and file must exist");

            // The template goes into a freshly added document, not the active one; opening it with
            // isEditable false leaves the template file unchanged.
            var newDocument = _application.Word.Documents.Add();
            using (var templateDocument = WordprocessingDocument.Open(templatePath, false))
            using (var destinationDocumentWrapper = _wordProcessingDocumentFactory.CreateDocument(newDocument, false))
            {
                CopyContents(templateDocument, destinationDocumentWrapper.WordProcessingDocument);
            }
        }

        private void CopyContents(WordprocessingDocument source, WordprocessingDocument destination)
        {
            // Destination parts are snapshotted into a list so that deleting them does not alter
            // the sequence being enumerated; every existing part is removed before copying.
            var partsToRemove = destination.Parts.ToList();
            foreach (var documentPart in partsToRemove)
            {
                destination.DeletePart(documentPart.OpenXmlPart);
            }

            foreach (var part in source.Parts)
            {
                // Each source part is added under its original relationship id, so references to
                // those ids in the copied XML still resolve.
                destination.AddPart(part.OpenXmlPart, part.RelationshipId);
            }
        }
        
        /// <summary>
        /// Here we wanna
        /// - remove autonumbering content controls 
        /// - remove anything linguistic errors related
        /// </summary>
        /// <param name="document"></param>
        private void CleanupContent(WordprocessingDocument document)
        {
            var mainDocument = document.MainDocumentPart.Document;
            var body = mainDocument.Body;
            RemoveAutonumberingContentControls(body);
            RemoveLinguisticErrorsBookmarks(body);
        }

        private void RemoveAutonumberingContentControls(Body body)
        {
            // Tags are collected up front because replacing content controls changes the
            // descendant tree during the loop.
            var tags = body.Descendants<Tag>().ToList();
            foreach (var tag in tags)
            {
                TagData tagData;
                // Tags that TagData cannot parse, and parsed tags of any other content control
                // type, are left untouched.
                var isRalreLinTag = TagData.TryParse(tag.Val.Value, out tagData);

                if (!isRalreLinTag)
                    continue;
                
                if (tagData.Type != Enums.ContentControlType.Autonumbering)
                    continue; 

                RemoveContentControlForTag(tag);
            }
        }

        private void RemoveContentControlForTag(Tag tag)
        {
            // A Tag sits in the control's properties element, whose parent is the content control
            // element itself.
            var contentControl = tag.Parent.Parent;
            var contentControlContent = contentControl.ExtractContent();

            // The control element is replaced by its extracted content, so the text stays in the
            // body without the control around it.
            contentControl.ReplaceWith(contentControlContent);
        }

        /// <summary>
        /// also removes 'End of linguistic error' bookmarks
        /// </summary>
        /// <param name="body"></param>
        private void RemoveLinguisticErrorsBookmarks(Body body)
        {
            var bookmarkStarts = body.Descendants<BookmarkStart>().ToList();
            foreach (var bookmarkStart in bookmarkStarts)
            {
                // Matching is by name prefix, so any bookmark whose name continues after the
                // prefix is also removed.
                if (!bookmarkStart.Name.Value.StartsWith(LinguisticErrorBookmarkName))
                    continue;

                // The matching end is looked up before the start is removed, and both are removed
                // so that no end without a start remains.
                var bookmarkEnd = bookmarkStart.GetBookmarkEnd();

                bookmarkStart.Remove();
                bookmarkEnd.Remove();
            }
        }

        private void RestoreLinks(Document document, List<DocumentLink> links)
        {
            // The links part is rewritten before RestoreSavedLinks runs, and existing link styling
            // is removed before StylizeLinks reapplies it, all with screen updating disabled.
            using (new DisabledScreenUpdatingScope(_application))
            {
                RecreateLinksXmlPart(document, links);
                _linksLogic.RestoreSavedLinks();
                _linksStyleLogic.RemoveLinksStyle();
                _linksStyleLogic.StylizeLinks();
            }
        }

        private void RecreateLinksXmlPart(Document document, List<DocumentLink> links)
        {
            var helper = new CustomXmlWrapper<List<DocumentLink>>(document, VariableKeys.Links);
            var part = helper.GetPart();
            helper.OverridePart(part, links);
        }

        private void ChangeAttachmentsPathsToAbsolute(Document sourceDocument, Document destinationDocument)
        {
            // Word reports an empty Path for a document that has never been saved; there is then
            // no source folder to pass on, so attachment paths are left as they are.
            if (String.IsNullOrEmpty(sourceDocument.Path))
                return;

            _attachmentsLogic.ConvertAllToAbsolutePaths(destinationDocument, sourceDocument.Path);
        }
    }
}
