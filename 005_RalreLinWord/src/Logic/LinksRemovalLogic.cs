/*
 * Removes document links and their Word content controls, keeping CurrentDocument's link list and
 * the controls in step. RemoveLink deletes a link's editorial-unit and signature controls only
 * when no other link still shares them, then drops the link from the list. RemoveLinks and
 * RemoveLinksInRange feed batches into RemoveLink; the latter does so by mapping the link content
 * controls in a range back to links. The two RemoveInvalidLinks methods work the other way: they
 * scan the document's controls for links tags with no matching link, or whose matching link's
 * control sits at a different range, and delete those controls.
 */
using System.Collections.Generic;
using System.Linq;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.Logging;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Links;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class LinksRemovalLogic : ILinksRemovalLogic, IRalreLinLogic
    {
        private readonly IApplication _application;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly IHyperlinkLogic _hyperlinkLogic;

        public LinksRemovalLogic(IApplication application, IRalreLinDocument ralreLinDocument, IHyperlinkLogic hyperlinkLogic)
        {
            _application = application;
            _ralreLinDocument = ralreLinDocument;
            _hyperlinkLogic = hyperlinkLogic;
        }

        public void RemoveLink(DocumentLink link, bool removeContentControl = true)
        {
            using (new DisabledScreenUpdatingScope(_application))
            {
                if (removeContentControl)
                {
                    // Counts are taken before the link leaves the list, so 1 means no other link
                    // shares this tag. Example: if two links share tag A, removing the first keeps
                    // the control; removing the second then finds a count of 1 and deletes it.
                    var sameEUCount = _ralreLinDocument.CurrentDocument.Links.Count(x => x.ContentControl.Tag == link.ContentControl.Tag);
                    if (sameEUCount == 1)
                    {
                        link.ContentControl.RemoveStyle();
                        _hyperlinkLogic.RemoveHyperlink(link);
                        // Style and hyperlink are removed before the control itself is deleted.
                        link.ContentControl.SafeDelete();
                    }

                    // When link.Signature is null the count compares null ids, but isSignatureLink
                    // is then false, so no signature control is touched.
                    var currentSignatures = _ralreLinDocument.CurrentDocument.Links.Count(x => x.Signature?.Id == link.Signature?.Id);
                    var isSignatureLink = link.Type == DocumentLinkType.SignatureLegislation && link.Signature != null;
                    if (currentSignatures == 1 && isSignatureLink)
                    {
                        link.Signature.ContentControl.SafeDelete();
                    }
                }

                // The link leaves the list even when removeContentControl is false; in that case
                // its controls stay in the document.
                _ralreLinDocument.CurrentDocument.RemoveLink(link);
            }
        }

        public int RemoveLinks(IEnumerable <DocumentLink> links)
        {
            // int.MaxValue is also the result when Links is null or when none of the given links
            // is in the list.
            int lowestIndex = int.MaxValue;
            if (_ralreLinDocument.CurrentDocument.Links == null)
                return lowestIndex;

            // Indexes come from this snapshot, taken before any removal, so they are not shifted
            // by earlier removals in the loop. Example: for links [a, b, c, d] and input {d, b},
            // indexes 3 and 1 are seen and 1 is returned.
            var listLinks = _ralreLinDocument.CurrentDocument.Links.ToList();
            using (new DisabledScreenUpdatingScope(_application))
            {
                // Copying the input forces a lazy sequence to be evaluated before RemoveLink
                // changes the link list.
                var linksToRemove = new List<DocumentLink>(links);
                foreach (var link in linksToRemove)
                {
                    int linkIndex = listLinks.IndexOf(link);
                    if (linkIndex != -1 && linkIndex < lowestIndex)
                    {
                        lowestIndex = linkIndex;

                    }

                    // Links that are not in the snapshot are still passed to RemoveLink.
                    RemoveLink(link);
                }
            }

            return lowestIndex;
        }

        public void RemoveAllLinks()
        {
            using (var document = _application.Document)
            {
                // The whole document range is used, so every link found through a links control in
                // the document is removed.
                RemoveLinksInRange(document.Range());
            }
        }

        [LogTime]
        public void RemoveInvalidLinks(ContentControl control)
        {
            using (var document = _application.Document)
            using (var contentControls = document.ContentControls)
            using (new DisabledScreenUpdatingScope(_application))
            {
                var invalidControls = new List<ContentControl>();
                foreach (var contentControl in contentControls)
                {
                    TagData tagData;
                    var isControl = TagData.TryParse(contentControl.Tag, out tagData);

                    if (!isControl) continue;
                    if (tagData.Type != ContentControlType.Links) continue;
                    // Only controls sharing the given control's tag are checked, which makes this
                    // the single-tag form of the overload below.
                    if (control.Tag != contentControl.Tag) continue;

                    // Editorial-unit parts are checked against link.ContentControl; any other part
                    // type is checked as a signature.
                    bool invalid = tagData[TagDataKeys.LinkPartType] == LinkPartType.EditorialUnit.GetDescription() ? InvalidEditorialUnit(contentControl) : InvalidSignature(contentControl);

                    if (!invalid) continue;
                    invalidControls.Add(contentControl);
                }

                // Deletion waits until the scan is over, so the ContentControls collection is not
                // changed while it is enumerated.
                if (invalidControls.Count == 0) return;
                foreach (var contentControl in invalidControls)
                {
                    contentControl.RemoveStyle();
                    _hyperlinkLogic.RemoveHyperlink(contentControl);
                    contentControl.SafeDelete();
                }
            }
        }

        [LogTime]
        public void RemoveInvalidLinks()
        {
            using (var document = _application.Document)
            using (var contentControls = document.ContentControls)
            using (new DisabledScreenUpdatingScope(_application))
            {
                var invalidControls = new List<ContentControl>();
                foreach (var contentControl in contentControls)
                {
                    TagData tagData;
                    var isControl = TagData.TryParse(contentControl.Tag, out tagData);

                    if (!isControl) continue;
                    if (tagData.Type != ContentControlType.Links) continue;

                    // Same test as the overload above, but applied to every links control in the
                    // document.
                    bool invalid = tagData[TagDataKeys.LinkPartType] == LinkPartType.EditorialUnit.GetDescription() ? InvalidEditorialUnit(contentControl) : InvalidSignature(contentControl);

                    if (!invalid) continue;
                    invalidControls.Add(contentControl);
                }

                if (invalidControls.Count == 0) return;
                foreach (var contentControl in invalidControls)
                {
                    contentControl.RemoveStyle();
                    _hyperlinkLogic.RemoveHyperlink(contentControl);
                    contentControl.SafeDelete();
                }
            }
        }

        public int RemoveLinksInRange(Range range)
        {
            var linksToRemove = new List<DocumentLink>();

            using (var contentControls = range.ContentControls)
            {
                foreach (var contentControl in contentControls)
                {
                    TagData tagData;
                    var isControl = TagData.TryParse(contentControl.Tag, out tagData);

                    if (!isControl) continue;
                    if (tagData.Type != ContentControlType.Links) continue;

                    // A links control whose part type is neither editorial unit nor signature adds
                    // no links.
                    string tagLinkPartType = tagData[TagDataKeys.LinkPartType];

                    if (tagLinkPartType == LinkPartType.EditorialUnit.GetDescription())
                    {
                        linksToRemove.AddRange(
                            _ralreLinDocument.CurrentDocument.Links.Where(l => l.ContentControl.Tag.Equals(contentControl.Tag))
                        );
                        continue;
                    }

                    if (tagLinkPartType == LinkPartType.Signature.GetDescription())
                    {
                        linksToRemove.AddRange(
                            _ralreLinDocument.CurrentDocument.Links.Where(l => l.Signature != null && l.Signature.ContentControl.Tag.Equals(contentControl.Tag))
                        );
                    }
                }
            }

            // A link can be reached through both its editorial-unit control and its signature
            // control in the same range, so duplicates are removed before the batch; the lowest
            // list index from RemoveLinks is returned.
            return RemoveLinks(linksToRemove.Distinct());
        }

        /// <summary>
        /// Checks if element is valid link's EU. Applicable only to simple links.
        /// </summary>
        /// <param name="contentControl"></param>
        /// <returns></returns>
        private bool InvalidEditorialUnit(ContentControl contentControl)
        {
            // A control is invalid when no link carries its tag, or when the first link with that
            // tag points at a control with a different range, such as a second control bearing the
            // same tag elsewhere.
            var link = _ralreLinDocument.CurrentDocument.Links.FirstOrDefault(x => x.ContentControl.Tag.Equals(contentControl.Tag));
            if (link == null)
                return true;

            return !link.ContentControl.RangeEquals(contentControl);
        }

        /// <summary>
        /// Checks if element is valid link's Signature. Applicable only to double links.
        /// </summary>
        /// <param name="contentControl"></param>
        /// <returns></returns>
        private bool InvalidSignature(ContentControl contentControl)
        {
            // Same rule applied to signature controls; links without a signature are skipped.
            var link = _ralreLinDocument.CurrentDocument.Links.FirstOrDefault(x => x.Signature != null && x.Signature.ContentControl.Tag.Equals(contentControl.Tag));
            if (link == null)
                return true;

            return !link.Signature.ContentControl.RangeEquals(contentControl);
        }
    }
}
