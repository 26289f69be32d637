/*
 * Pairs the content controls of the Word document with link and signature objects by reading each
 * control's tag. It then removes controls that match no link, and drops links that were left
 * without a control. MapContentControlsToLinks walks the controls by 1-based index and passes each
 * one to MapContentControlToLinks, which either assigns and styles the control or records its
 * index. The recorded controls are deleted only after the walk, highest index first.
 * ClearInvalidLinks then prunes the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.LinkUnits;
using RalreLin.Common.Logging;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Keys;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.Links
{
    public class LinkToContentControlMapper : ILinkToContentControlMapper, IRalreLinSublogic
    {
        private readonly IRalreLinDocument _document;
        private readonly ILinksStyleLogic _linksStyleLogic;

        /// <summary>
        /// Indexes of controls that matched no link in the current pass. The list is rebuilt on
        /// every MapContentControlsToLinks call and is acted on only after the loop, so the indexes
        /// used inside the loop stay valid.
        /// </summary>
        private List<int> _contentControlsToDelete;

        /// <summary>
        /// Receives a percentage from 0 to 100.
        /// </summary>
        public event Action<int> ProgressChanged;

        public LinkToContentControlMapper(IRalreLinDocument document, ILinksStyleLogic linksStyleLogic)
        {
            _document = document;
            _linksStyleLogic = linksStyleLogic;
        }

        [LogTime]
        public void MapContentControlsToLinks(List<DocumentLink> links, List<DocumentLink> allLinks)
        {
            _contentControlsToDelete = new List<int>();

            // Word collections are 1-based. Count is read again on every iteration, and nothing is
            // deleted inside the loop, so index i keeps pointing at the same control.
            for (int i = 1; i <= _document.CurrentDocument.ContentControls.Count; i++)
            {
                // This wrapper is disposed after mapping, so the mapping methods fetch their own
                // wrapper by index when they store the control on a link or signature.
                using (ContentControl contentControl = _document.CurrentDocument.ContentControls[i])
                {
                    MapContentControlToLinks(contentControl, i, links, allLinks);
                }

                RaiseProgressChanged(i);
            }

            // Indexes were added in ascending order. Deleting from the highest down keeps the
            // lower recorded indexes pointing at the right controls, whereas ascending deletion
            // would shift them.
            _contentControlsToDelete.Reverse();
            DeleteContentControls(_contentControlsToDelete);
            ClearInvalidLinks(links);
        }

        private void MapContentControlToLinks(ContentControl contentControl, int index,
            List<DocumentLink> links, List<DocumentLink> allLinks)
        {
            // A control whose tag does not parse, or that has no link part type, is left
            // untouched.
            if (!TagData.TryParse(contentControl.Tag, out TagData tagData))
            {
                return;
            }

            string linkPartType = tagData[TagDataKeys.LinkPartType];
            if (linkPartType == null)
            {
                return;
            }

            string uid = tagData[TagDataKeys.Uid];
            // The Guid constructor throws on a null or badly formatted uid, which ends the whole
            // pass.
            Guid guid = new Guid(uid);

            if (linkPartType == LinkPartType.Signature.GetDescription())
            {
                // The signature is looked up among the mapped links first and then among all
                // links. The control is deleted only when neither list has it, and a signature
                // that already has a control keeps it.
                LinkSignature linkSignature = links.Select(s => s.Signature).FirstOrDefault(s => s != null && s.Id == guid);
                if (linkSignature == null)
                {
                    // workaround for cleaning errors on normal links that are signatures
                    linkSignature = allLinks.Select(s => s.Signature).FirstOrDefault(s => s != null && s.Id == guid);
                }

                if (linkSignature == null)
                {
                    _contentControlsToDelete.Add(index);
                }
                else if (linkSignature.ContentControl == null)
                {
                    // The link used for styling comes from the mapped list only, so a signature
                    // found only in allLinks is assigned the control but not styled.
                    MapContentControlToSignature(linkSignature, _document.CurrentDocument.ContentControls[index],
                        links.FirstOrDefault(l => l.Signature != null && l.Signature.Id == guid));
                }
            }
            else if (linkPartType == LinkPartType.EditorialUnit.GetDescription())
            {
                string linkIndex = tagData[TagDataKeys.Id];

                // The control is kept if its uid and index match a link in either list, but only
                // links in the mapped list receive it. When both lists are empty the control is
                // scheduled for deletion, and the call below has nothing to assign.
                IEnumerable<DocumentLink> newLinks = GetLinksByGuidAndIndex(links, guid, linkIndex);
                IEnumerable<DocumentLink> oldLinks = GetLinksByGuidAndIndex(allLinks, guid, linkIndex);
                // workaround for cleaning errors on normal links that are signatures
                if (newLinks.Count() == 0 && oldLinks.Count() == 0)
                {
                    _contentControlsToDelete.Add(index);
                }
                MapContentControl(_document.CurrentDocument.ContentControls[index],
                      newLinks);
            }
        }
        /// <summary>
        /// Gets links by given guid and index
        /// </summary>
        private IEnumerable<DocumentLink> GetLinksByGuidAndIndex(List<DocumentLink> links, Guid guid, string index)
        {
            // A link matches on its signature's Id when it has a signature, and on its own Id
            // otherwise. The index is compared as text, so Index 3 matches a tag Id of "3".
            return links.Where(l => ((l.Signature != null && l.Signature.Id == guid) || (l.Signature == null && l.Id == guid)) && l.Index.ToString() == index);
        }

        private void MapContentControlToSignature(LinkSignature signature, ContentControl contentControl,
            DocumentLink link)
        {
            signature.ContentControl = contentControl;
            // Only a link whose Unit renders as empty text gets the signature control styled.
            if (link != null && string.IsNullOrEmpty(link.Unit.ToString()))
            {
                signature.ContentControl.Stylize(_linksStyleLogic.GetStyleForLink(link));
            }
        }

        private void MapContentControl(ContentControl contentControl,
            IEnumerable<DocumentLink> links)
        {
            foreach (DocumentLink link in links)
            {
                // Several links can share one uid and index. Each one that has no control yet
                // takes this control, while links already mapped keep their earlier control.
                if (link.ContentControl == null)
                {
                    link.ContentControl = contentControl;
                    link.ContentControl.Stylize(_linksStyleLogic.GetStyleForLink(link));
                }
            }
        }

        private void DeleteContentControls(List<int> controlsIndexes)
        {
            foreach (int index in controlsIndexes)
            {
                ContentControl contentControl = _document.CurrentDocument.ContentControls[index];
                contentControl.RemoveStyle();
                contentControl.SafeDelete();
                contentControl.Dispose();
            }
        }

        private void RaiseProgressChanged(int index)
        {
            // With 120 controls, index 30 gives 30 * 100.0 / 120 = 25 percent. A document with
            // fewer than ten controls never raises the event.
            if (index % 10 == 0)
            {
                int progress = (int) (index * 100.0 / _document.CurrentDocument.ContentControls.Count);
                ProgressChanged?.Invoke(progress);
            }
        }

        private void ClearInvalidLinks(List<DocumentLink> links)
        {
            // The query is materialised with ToList first, because removing from links while
            // enumerating a query over it would throw.
            List<DocumentLink> linksWithoutContentControls = links
                .Where(l => l.ContentControl == null && l.Type == DocumentLinkType.Link).ToList();
            linksWithoutContentControls.ForEach(l => links.Remove(l));

            // A signature still without a control invalidates every link that references it: those
            // links are removed, and any control they did receive is deleted.
            List<LinkSignature> signaturesWithoutContentControls = links.Where(l =>
            l.Signature != null && l.Signature.ContentControl == null).Select(s => s.Signature).ToList();

            List<DocumentLink> signatureReferencesToRemove = links
                .Where(l => signaturesWithoutContentControls.Contains(l.Signature)).ToList();
            signatureReferencesToRemove.ForEach(l =>
            {
                links.Remove(l);
                l.ContentControl?.SafeDelete();
            });
        }
    }
}
