/*
 * Finds references in a Word document, wraps them in content controls and keeps their LexApi data
 * and change history current. FindLinksInDocument and FindLinksInSelection both run
 * FindLinksInRange, which searches signatures, then links, then merges the parts in document
 * order, builds content controls and fetches LexApi data. The caller then passes the result to one
 * of the MapLinksToContentControls methods, which attach controls and load the links into the
 * current document. Progress goes out through ProgressChanged as percentages, and cancellation is
 * polled through CancelledRequested until the content controls are built. A five-second timer
 * raises BigDocumentWarning if signature search is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.LinkUnits;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using RalreLin.Common.Services.LexApi;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Logic.Links;
using RalreLin.Word.Properties;
using RalreLin.Word.Utils;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Bookmark = NetOffice.WordApi.Bookmark;
using ContentControl = NetOffice.WordApi.ContentControl;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class LinksLogic : ILinksLogic, IRalreLinLogic, IProgressReporter
    {
        /// <summary>
        /// Percent values from 0 to 100: searches use 8 through 65, the mapping step 65 through 99,
        /// and 100 at the end.
        /// </summary>
        public event Action<int> ProgressChanged;
        public event Action<string> ProgressInfoChanged;
        public event Action BigDocumentWarning;
        /// <summary>
        /// Asked for through Cancelled(); with several handlers attached, only the last handler's
        /// result counts, as with any multicast delegate.
        /// </summary>
        public event Func<bool> CancelledRequested;
        /// <summary>
        /// Raised once content controls are about to be built, after which a search is no longer
        /// stopped.
        /// </summary>
        public event Action CancellationDisabled;

        /// <summary>
        /// Text marker put on both sides of the selection so the edges of the searched span survive
        /// edits made while links are wrapped.
        /// </summary>
        public const string MarkSelectionSymbol = "<findLinksInSelection>";
        public const string FindLinksInSelectionBookmarkName = "findLinksInSelection";

        /// <summary>
        /// Guards Timer_Elapsed, which runs on a timer thread and not on the thread doing the
        /// search.
        /// </summary>
        private readonly object _locker = new object();

        private readonly IApplication _application;
        private readonly ILexApiService _lexApiService;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly ILinksXmlStorage _linksXmlStorage;
        private readonly ISignaturesFinder _signaturesFinder;
        private readonly ILinksFinder _linksFinder;
        private readonly IContentControlBuilder _contentControlBuilder;
        private readonly ILinkToContentControlMapper _linkToContentControlMapper;
        private readonly ILinksRemovalLogic _linksRemovalLogic;
        private readonly IDateLogic _dateLogic;
        private readonly IHyperlinkLogic _hyperlinkLogic;
        private readonly IMetadataBuilder _metadataBuilder;
        private readonly ILinksStyleLogic _linksStyleLogic;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Set by the search thread once signature search finishes and read by the timer callback
        /// to decide whether to warn.
        /// </summary>
        private bool _documentLoaded;

        public LinksLogic(ILinksXmlStorage linksXmlStorage, IRalreLinDocument ralreLinDocument,
            ISignaturesFinder signaturesFinder, ILinksFinder linksFinder,
            IContentControlBuilder contentControlBuilder, IApplication application,
            ILinkToContentControlMapper linkToContentControlMapper,
            IDateLogic dateLogic, ILexApiService lexApiService, ILinksRemovalLogic linksRemovalLogic,
            IHyperlinkLogic hyperlinkLogic, IMetadataBuilder metadataBuilder, ILinksStyleLogic linksStyleLogic)
        {
            _linksXmlStorage = linksXmlStorage;
            _ralreLinDocument = ralreLinDocument;
            _signaturesFinder = signaturesFinder;
            _linksFinder = linksFinder;
            _contentControlBuilder = contentControlBuilder;

            _application = application;
            _linkToContentControlMapper = linkToContentControlMapper;
            _dateLogic = dateLogic;
            _lexApiService = lexApiService;
            _linksRemovalLogic = linksRemovalLogic;
            _hyperlinkLogic = hyperlinkLogic;
            _metadataBuilder = metadataBuilder;
            _linksStyleLogic = linksStyleLogic;

            // Forwards the signature finder's status text to this class's listeners, so the UI
            // sees its messages during long searches.
            _signaturesFinder.ProgressInfoChanged += RaiseProgressInfoChanged;
        }

        public void SaveLinksToDocumentXml()
        {
            _linksXmlStorage.Save();
        }

        public void RestoreSavedLinks()
        {
            // Events are held back while saved links are rebuilt, so restoring is not reported as
            // user edits.
            using (new SuspendedEventsScope(_ralreLinDocument))
            {
                List<DocumentLink> links = _linksXmlStorage.Restore();

                // The restored list is passed as both the links to map and the current links,
                // because nothing is loaded yet to compare against.
                _linkToContentControlMapper.MapContentControlsToLinks(links, links);

                _ralreLinDocument.CurrentDocument.LoadLinks(links);
            }
        }

        [EnableUndo]
        public void InsertHyperlinkAfterLink(DocumentLink selectedLink)
        {
            _hyperlinkLogic.InsertHyperlinkAfterLink(selectedLink);
        }

        [EnableUndo]
        public void InsertLinkMetadata(Link link)
        {
            _metadataBuilder.InsertLinkMetadata(link);
        }

        [LogTime]
        public void UpdateLinksData(DateTime dateFrom)
        {
            // Copies the current links so the list stays fixed while the document's own collection
            // changes below.
            List<Link> links = _ralreLinDocument.CurrentDocument.Links.Cast<Link>().ToList();

            if (links.Count == 0)
            {
                return;
            }

            // LexApi progress fills 0 to 50; for example p = 40 reports 20.
            UpdateLinksWithDataFromLexApi(links, _dateLogic.GetDocumentDate(), p => RaiseProgressChanged((int)(p * 50 / 100d)));

            // Any document link not found in the copied list is removed. The helper's ref only
            // rebinds its own parameter, so only changes the service makes to this same list
            // object show up here.
            List<DocumentLink> removedLinks = _ralreLinDocument.CurrentDocument.Links.Except(links.Cast<DocumentLink>()).ToList();

            _linksRemovalLogic.RemoveLinks(removedLinks);

            RaiseProgressChanged(55);

            List<DocumentLink> linksToUpdate = _ralreLinDocument.CurrentDocument.Links.ToList();

            // The three passes run in this order: cut changes after the document date, then
            // changes from dateFrom on, then clear every Acknowledged flag. The re-fetch below can
            // then add changes from dateFrom again without keeping stale acknowledgements.
            RemoveChangesNewerThanDocumentDate(linksToUpdate);
            RemoveChangesNewerThanDateFrom(linksToUpdate, dateFrom);
            UnacknowledgeAllChanges(linksToUpdate);

            // Change progress starts at 60; for example p = 20 reports 60 + 9 = 69.
            UpdateLinkChanges(linksToUpdate, dateFrom, p => RaiseProgressChanged(60 + (int)(p * 45 / 100d)));

            _linksStyleLogic.StylizeLinks();

            RaiseProgressChanged(100);
        }

        [LogTime]
        public Dictionary<Link, List<DocumentLink>> FindLinksInDocument()
        {
            using (new DisabledScreenUpdatingScope(_application))
            using (Document doc = _application.Document)
            {
                // All existing links are dropped first, because the whole document is searched
                // again and they would otherwise be found twice.
                _linksRemovalLogic.RemoveAllLinks();

                return FindLinksInRange(doc.Range());
            }
        }

        [LogTime]
        public Dictionary<Link, List<DocumentLink>> FindLinksInSelection(out int minIndex)
        {
            using (new DisabledScreenUpdatingScope(_application))
            using (Selection selection = _application.Selection)
            {
                try
                {
                    // Moves the selection's edges out of content controls whose tag has the
                    // autonumbering prefix before the markers go in.
                    selection.SkipIntersectedContentControls(TagData.GetTagNamePrefix(ContentControlType.Autonumbering));
                    // The markers go in before any link removal, so the range below already covers
                    // them.
                    MarkSelection(selection);

                    using (Range selectionRange = selection.Range)
                    {
                        // The index of the first removed link is handed back for
                        // GetReorderedLinks, which treats int.MaxValue as "no index".
                        minIndex = _linksRemovalLogic.RemoveLinksInRange(selectionRange);
                        return FindLinksInRange(selectionRange, true);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the marker text and the bookmark never
                    // stay in the document.
                    UnmarkSelection(selection);
                }
            }
        }

        public void MapLinksToContentControlsInDocument(List<DocumentLink> documentLinks)
        {
            // Progress is reported as 65 to 99 here, followed by 100 once the links are loaded.
            MapLinksToContentControls(documentLinks);

            _ralreLinDocument.CurrentDocument.LoadLinks(documentLinks);

            RaiseProgressChanged(100);
        }

        public void MapLinksToContentControlsInSelection(List<DocumentLink> documentLinks, int minIndex)
        {
            MapLinksToContentControls(documentLinks);

            // Selection results must be slotted among the links kept outside the selection, not
            // appended, so the order follows the document.
            List<DocumentLink> reorderedLinks = GetReorderedLinks(documentLinks, minIndex);

            _ralreLinDocument.CurrentDocument.LoadLinks(reorderedLinks);

            RaiseProgressChanged(100);
        }

        [LogTime]
        public void UpdateLinkChanges(List<DocumentLink> links)
        {
            // The start date is the stored date of the last change update, and the helper moves it
            // to today after a successful call.
            UpdateLinkChanges(links, _dateLogic.GetLinkChangesUpdateDate(), RaiseProgressChanged);
            _linksStyleLogic.StylizeLinks();
        }

        public bool IsSelectionEmpty()
        {
            using (Selection selection = _application.Selection)
            {
                // A selection of only spaces or line breaks also counts as empty.
                return string.IsNullOrWhiteSpace(selection.Text);
            }
        }

        public bool IsSelectionValid()
        {
            using (Selection selection = _application.Selection)
            {
                // Rejects a selection that only partly covers a table: a table at 100–200 with a
                // selection of 150–300 fails because 100 < 150.
                if (selection.Tables.Any(table => table.Range.Start < selection.Start || table.Range.End > selection.End))
                {
                    return false;
                }

                if (selection.Range.InlineShapes.Any())
                {
                    return false;
                }

                if (selection.Range.ShapeRange.Any())
                {
                    return false;
                }

                // Only a plain text selection in the main body passes, after the table,
                // inline-shape and shape checks above.
                return selection.Type == WdSelectionType.wdSelectionNormal && selection.IsInBody();
            }
        }

        public void MarkSelection(Selection selection)
        {
            // The markers must go in before the bookmark, so the bookmark spans them as well.
            InsertSymbolAfterBeforeSelection(selection);
            InsertBookmarkAfterBeforeSelection(selection, FindLinksInSelectionBookmarkName);
        }

        public void UnmarkSelection(Selection selection)
        {
            // Removes every marker from the selection's start to the document's end,
            // case-sensitively. Content controls made between the markers push the end marker
            // past the selection's end, so the selection alone may no longer hold it.
            using (Range range = selection.Document.Range(selection.Start, selection.Document.Content.End))
            {
                ReplaceTextInRange(range, MarkSelectionSymbol, string.Empty);
            }

            // Bookmarks are found by name, so every bookmark added with this name is removed, not
            // only the latest one.
            IEnumerable<Bookmark> bookmarks = selection.Document.Bookmarks.Where(x => x.Name == FindLinksInSelectionBookmarkName);

            foreach (Bookmark bookmark in bookmarks)
            {
                bookmark.Delete();
            }
        }

        public void MarkAmbiguousLinks(List<AmbiguousSignature> ambiguousSignatures, List<DocumentLink> currentLinks)
        {
            // For each ambiguous signature, the first candidate whose Nro matches a current link
            // is checked and the rest are left alone; if no candidate matches, none is checked.
            foreach (AmbiguousSignature ambiguous in ambiguousSignatures)
            {
                foreach (AmbiguousDocumentLink ambiguousDocument in ambiguous.Links)
                {
                    DocumentLink foundLink = currentLinks.FirstOrDefault(x => x.Nro == ambiguousDocument.DocumentLink.Nro);

                    if (foundLink == null)
                    {
                        continue;
                    }

                    ambiguousDocument.IsChecked = true;
                    break;
                }
            }
        }

        public void AdjustContentControls(List<DocumentLink> links)
        {
            // The one-second timeout makes a slow match throw RegexMatchTimeoutException, not
            // hang.
            Regex reg = new Regex(LinkUnits.Hyphen, RegexOptions.None, TimeSpan.FromSeconds(1));

            foreach (DocumentLink link in links)
            {
                // Only Document links are trimmed, and among those only links with no signature or
                // with an act signature.
                if (link.Type != LinkType.Document)
                {
                    continue;
                }
                if (link.Signature != null && !link.Signature.IsAct)
                {
                    continue;
                }
                
                var match = reg.Match(link.ContentControl.Range.Text);

                if (!match.Success)
                {
                    continue;
                }

                // Applies only when no other link shares this control's tag, since a shared
                // control covers more than one link and cannot be cut for just one of them.
                if (links.Count(l => l.ContentControl.Tag == link.ContentControl.Tag) == 1)
                {
                    // Cuts from the hyphen to the end: text of 20 characters with the match at
                    // index 12 drops 8 characters and keeps the first 12.
                    var numberOfCharactersToRemove = link.ContentControl.Range.Text.Count() - match.Index;
                    Range currentRange = link.ContentControl.Range;
                    // The new control is created before the old one is deleted, so the old
                    // control's range is still valid when the new range is computed.
                    ContentControl newContentControl = currentRange.ContentControls.Add(link.ContentControl.Type, _ralreLinDocument.CurrentDocument.Document.Range(currentRange.Start, currentRange.End - numberOfCharactersToRemove));
                    newContentControl.Appearance = WdContentControlAppearance.wdContentControlHidden;
                    // The tag is copied so the new control still maps to the same link.
                    newContentControl.Tag = link.ContentControl.Tag;
                    // Style comes off before the delete, so the text does not keep the link
                    // styling once the control is gone.
                    link.ContentControl.RemoveStyle();
                    link.ContentControl.SafeDelete();
                    link.ContentControl = newContentControl;
                    link.ContentControl.Stylize(_linksStyleLogic.GetStyleForLink(link));
                }
            }
        }

        private void MapLinksToContentControls(List<DocumentLink> documentLinks)
        {
            // When cancelled, returns without mapping or reporting progress, leaving the current
            // links untouched.
            if (Cancelled())
            {
                return;
            }

            // Mapper progress maps onto 65–99; for example p = 50 reports 65 + 17 = 82.
            Action<int> reportProgress = p => RaiseProgressChanged(65 + (int)(p * 34 / 100d));

            try
            {
                // The handler is attached for this call only and detached in finally, so repeated
                // mappings do not pile up handlers.
                _linkToContentControlMapper.ProgressChanged += reportProgress;
                // The second argument lists the links already in the document, which the mapper
                // gets alongside the new ones.
                _linkToContentControlMapper.MapContentControlsToLinks(documentLinks, _ralreLinDocument.CurrentDocument.Links.ToList());
            }
            finally
            {
                _linkToContentControlMapper.ProgressChanged -= reportProgress;
            }
            RaiseProgressChanged(99);
        }

        private Dictionary<Link, List<DocumentLink>> FindLinksInRange(Range range, bool isSelectionRange = false)
        {
            RaiseProgressChanged(8);
            RaiseProgressInfoChanged(Resources.LinksLogic_FindLinks_LoadDocument);
            // Cleared for each search, so the timer warns again on a big document.
            _documentLoaded = false;
            // The timer is started before the scope opens, so the five seconds include signature
            // search.
            StartAsyncTimedWork();
            Dictionary<Link, List<DocumentLink>> result;
            using (SingleWordProcessingDocumentScope scope = new SingleWordProcessingDocumentScope(_application))
            {
                FindSignatures(range, isSelectionRange);
                List<LinkPart> signatures = _signaturesFinder.LinksParts;
                // Set right after signature search, so the warning depends only on that step
                // taking over five seconds.
                _documentLoaded = true;

                RaiseProgressInfoChanged(Resources.LinksLogic_FindLinks_FindingLinks);
                FindLinksForSignatures(range, signatures);

                // This is the last point where cancellation is honoured. On this path scope.Complete()
                // is not called.
                if (Cancelled())
                {
                    return new Dictionary<Link, List<DocumentLink>>();
                }

                List<LinkPart> links = _linksFinder.LinkParts;

                // The merge keeps link and signature parts in one list in document order for the
                // content control builder.
                List<LinkPart> concatenatedLinks = ConcatLinkParts(signatures, links);

                // Links are copied into a new list because UpdateLinksData takes it by ref and the
                // result is read from its returned dictionary.
                IList<Link> extractedLinks = _linksFinder.DocumentLinks.Cast<Link>().ToList();

                RaiseCancellationDisabled();
                CreateContentControlsFromLinkParts(concatenatedLinks);

                RaiseProgressInfoChanged(Resources.LinksLogic_FindLinks_CheckInLex);
                Dictionary<Link, List<Link>> linksWithData =
                    _lexApiService.UpdateLinksData(ref extractedLinks, _dateLogic.GetDocumentDate());

                // Keys stay as returned; each value list is cast to DocumentLink for the callers.
                result = linksWithData.ToDictionary(pair => pair.Key,
                    pair => pair.Value.Cast<DocumentLink>().ToList());

                RaiseProgressInfoChanged(Resources.LinksLogic_FindLinks_CreatingLinksInDocument);
                RaiseCancellationDisabled();
                scope.Complete();
            }
            RaiseProgressChanged(65);
            return result;
        }

        private void UpdateLinkChanges(List<DocumentLink> links, DateTime dateFrom, Action<int> progressReporter)
        {
            // Today's date is read before the LexApi call, and it is stored only if the call does
            // not throw.
            DateTime date = DateTime.Now.Date;
            try
            {
                _lexApiService.ProgressChanged += progressReporter;
                _lexApiService.UpdateLinksChangesData(links.Cast<Link>().ToList(), dateFrom, _dateLogic.GetDocumentDate());
            }
            finally
            {
                _lexApiService.ProgressChanged -= progressReporter;
            }

            _dateLogic.SetLinkChangesUpdateDate(date);
        }

        private void FindSignatures(Range range, bool isSelectionRange)
        {
            _signaturesFinder.Find(range, isSelectionRange);

            // Synonym signatures are resolved before link search runs, so the links that follow
            // them get the full signature.
            FillSignatureForSynonyms();
            RaiseProgressChanged(9);
        }

        private void FillSignatureForSynonyms()
        {
            var synonymsParts = _signaturesFinder.LinksParts
                .Where(x => x.Signature is LinkActSignature signature && signature.IsSynonym);

            // With no document date, today is used to look up the synonym's signature.
            DateTime date = _dateLogic.GetDocumentDate() ?? DateTime.Now.Date;

            foreach (LinkPart part in synonymsParts)
            {
                try
                {
                    string synonymSignature = _lexApiService.GetSignature(((LinkActSignature)part.Signature).SynonymNro, date);
                    LinkActSignature.FillPartsOfActSignature(part.Signature, synonymSignature);
                }
                catch (UnauthorizedAccessException)
                {
                    part.Signature.SetError(Common.Properties.Resources.LexApiService_ErrorMessage_Unauthorized);
                }
            }
        }

        private void FindLinksForSignatures(Range range, List<LinkPart> signatures)
        {
            _linksFinder.Find(range, signatures);
            RaiseProgressChanged(11);
        }

        private List<LinkPart> ConcatLinkParts(List<LinkPart> signatures, List<LinkPart> links)
        {
            // OrderBy is stable, so parts starting at the same position keep links ahead of
            // signatures.
            List<LinkPart> result = links.Concat(signatures).OrderBy(x => x.TextRange.StartTextPosition).ToList();
            RaiseProgressChanged(12);
            return result;
        }

        private void UpdateLinksWithDataFromLexApi(IList<Link> links, DateTime? documentDate, Action<int> progressReporter)
        {
            try
            {
                _lexApiService.ProgressChanged += progressReporter;
                _lexApiService.VerifyAndUpdateLinksData(ref links, documentDate);
            }
            finally
            {
                _lexApiService.ProgressChanged -= progressReporter;
            }
        }

        public void RemoveInvalidLinkParts(List<Link> links, List<LinkPart> linkParts)
        {
            // Drops editorial-unit parts that no link contains; signature and document-reference
            // parts below are matched by the same signature object, not equal values.
            List<LinkPart> editorialUnits = linkParts
                .Where(part => part.Type == LinkPartType.EditorialUnit && links.All(l => !part.Links.Contains(l))).ToList();

            List<LinkPart> acts = linkParts.Where(part => part.Type == LinkPartType.Signature && links.All(l => !ReferenceEquals(l.Signature, part.Signature)))
                .ToList();

            List<LinkPart> docs = linkParts
                .Where(p => p.Type == LinkPartType.DocumentReference && links.All(l => !ReferenceEquals(l.Signature, p.Signature)))
                .ToList();

            // Removal happens after all three lists are built, so removing one kind does not
            // change which parts of another kind are picked.
            editorialUnits.ForEach(p => linkParts.Remove(p));
            acts.ForEach(p => linkParts.Remove(p));
            docs.ForEach(p => linkParts.Remove(p));

            RaiseProgressChanged(57);
        }

        private void CreateContentControlsFromLinkParts(List<LinkPart> linkParts)
        {
            _contentControlBuilder.PutIntoContentControl(linkParts);
            RaiseProgressChanged(62);
        }

        private void RaiseProgressChanged(int progress)
        {
            ProgressChanged?.Invoke(progress);
        }

        private void RaiseProgressInfoChanged(string info)
        {
            ProgressInfoChanged?.Invoke(info);
        }

        private void RaiseCancellationDisabled()
        {
            CancellationDisabled?.Invoke();
        }

        private bool Cancelled()
        {
            // Returns false when no handler is attached, so searches run to the end unless a
            // listener asks to stop.
            return CancelledRequested != null && CancelledRequested();
        }

        [LogTime]
        private List<DocumentLink> GetReorderedLinks(List<DocumentLink> newLinks, int minIdx)
        {
            List<DocumentLink> result = new List<DocumentLink>();
            // Starts from the links left in the document and inserts the new block at a single
            // spot.
            result.AddRange(_ralreLinDocument.CurrentDocument.Links);

            if (minIdx != int.MaxValue)
            {
                result.InsertRange(minIdx, newLinks);
                return result;
            }

            // Without a known index, the new block's position is worked out from its first and
            // last content control ranges.
            DocumentLink firstNewLink = newLinks.FirstOrDefault();
            DocumentLink lastNewLink = newLinks.LastOrDefault();
            if (firstNewLink == null || lastNewLink == null)
            {
                return result;
            }

            if (result.Count == 0)
            {
                result.AddRange(newLinks);
                return result;
            }

            using (Range firstCollectionRange = result[0].ContentControl.Range)
            using (Range firstNewRange = firstNewLink.ContentControl.Range)
            using (Range lastCollectionRange = result.Last().ContentControl.Range)
            using (Range lastNewRange = lastNewLink.ContentControl.Range)
            {
                // The block goes in front when all of it ends before the first existing link
                // starts, and at the end when all of it starts after the last existing link ends.
                if (firstCollectionRange.Start > firstNewRange.End)
                {
                    result.InsertRange(0, newLinks);
                    return result;
                }
                if (lastCollectionRange.End < lastNewRange.Start)
                {
                    result.AddRange(newLinks);
                    return result;
                }
            }

            // Otherwise the first new link's range is checked against each gap: existing links at
            // 10–20 and 50–60 with the first new link at 30–35 put the block at index 1. If no gap
            // fits, the list comes back without the new links.
            for (int i = 0; i < result.Count - 1; i++)
            {
                using (Range collectionRange = result[i].ContentControl.Range)
                using (Range newRange = firstNewLink.ContentControl.Range)
                using (Range nextRange = result[i + 1].ContentControl.Range)
                {
                    if (collectionRange.End < newRange.Start && newRange.End < nextRange.Start)
                    {
                        result.InsertRange(i + 1, newLinks);
                        return result;
                    }
                }
            }

            return result;
        }

        private void RemoveChangesNewerThanDocumentDate(List<DocumentLink> links)
        {
            foreach (Link link in links)
            {
                if (link.Changes == null)
                {
                    continue;
                }

                List<Change> changes =
                    link.Changes.Where(c => c.Date > (_dateLogic.GetDocumentDate() ?? DateTime.Now.Date)).ToList();
                changes.ForEach(c => link.Changes.Remove(c));
            }
        }

        private void RemoveChangesNewerThanDateFrom(List<DocumentLink> links, DateTime dateFrom)
        {
            foreach (Link link in links)
            {
                if (link.Changes == null)
                {
                    continue;
                }

                // The comparison is >=, so a change dated exactly dateFrom is removed too and
                // fetched again later.
                List<Change> changes = link.Changes.Where(c => c.Date >= dateFrom).ToList();
                changes.ForEach(c => link.Changes.Remove(c));
            }
        }

        private void UnacknowledgeAllChanges(List<DocumentLink> links)
        {
            foreach (Link link in links)
            {
                if (link.Changes == null)
                {
                    continue;
                }

                // Every remaining change is unacknowledged, including older ones kept by both
                // filters above.
                link.Changes.ForEach(c => c.Acknowledged = false);
            }
        }

        private void InsertSymbolAfterBeforeSelection(Selection selection)
        {
            selection.InsertAfter(MarkSelectionSymbol);
            selection.InsertBefore(MarkSelectionSymbol);
            // Each insert grows the selection to hold its marker, so both markers lie inside it
            // and the selection covers nothing beyond them.
        }

        private void InsertBookmarkAfterBeforeSelection(Selection selection, string bookmarkName)
        {
            selection.Application.ActiveDocument.Bookmarks.Add(bookmarkName, selection);
        }

        private void ReplaceTextInRange(Range range, string findText, string replace)
        {
            // Matches case, with no wildcards or whole-word rule, searching forward without
            // wrapping, and replaces every hit in the range.
            range.Find.Execute(findText, true, false, false, false, false, true, false, null, replace, WdReplace.wdReplaceAll);
        }

        private void StartAsyncTimedWork()
        {
            // Elapsed fires on a thread-pool thread, which is why the handler locks.
            _timer = new Timer(5 * 1000);
            _timer.Enabled = true;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_locker)
            {
                // The first elapse stops the timer, so at most one warning is raised per search.
                if (_timer.Enabled)
                {
                    _timer.Stop();
                    if (!_documentLoaded)
                    {
                        RaiseBigDocumentWarning();
                    }
                }
            }
        }

        private void RaiseBigDocumentWarning()
        {
            BigDocumentWarning?.Invoke();
        }
    }
}
