/*
 * Declares link handling: finding links in the whole document or in the selection, mapping them to
 * content controls, saving them to document XML and restoring them, and updating link data and
 * changes. It also marks selections and ambiguous signatures and adjusts controls. Progress
 * reaches callers through IProgressReporter and this interface's own events.
 */
using RalreLin.Common.Links;
using System;
using System.Collections.Generic;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    public interface ILinksLogic : IRalreLinLogic, IProgressReporter
    {
        event Func<bool> CancelledRequested;
        event Action CancellationDisabled;
        event Action<string> ProgressInfoChanged;
        event Action BigDocumentWarning;

        void SaveLinksToDocumentXml();
        void RestoreSavedLinks();
        void InsertHyperlinkAfterLink(DocumentLink selectedLink);
        void UpdateLinksData(DateTime dateFrom);
        Dictionary<Link, List<DocumentLink>> FindLinksInDocument();
        /// <summary>
        /// minIndex comes back as an out value, and MapLinksToContentControlsInSelection also takes
        /// a minIndex.
        /// </summary>
        Dictionary<Link, List<DocumentLink>> FindLinksInSelection(out int minIndex);
        void MapLinksToContentControlsInDocument(List<DocumentLink> documentLinks);
        void MapLinksToContentControlsInSelection(List<DocumentLink> documentLinks, int minIndex);
        void UpdateLinkChanges(List<DocumentLink> links);
        void InsertLinkMetadata(Link link);
        bool IsSelectionEmpty();
        bool IsSelectionValid();
        void MarkSelection(Selection selection);
        void UnmarkSelection(Selection selection);
        void MarkAmbiguousLinks(List<AmbiguousSignature> ambiguousSignatures, List<DocumentLink> currentLinks);
        void AdjustContentControls(List<DocumentLink> links);
    }
}
