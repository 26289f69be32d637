using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using RalreLin.Common.Links;
using RalreLin.Word.Extensions;

namespace RalreLin.Word
{
    /// <summary>
    /// One open Word document with the links loaded for it. Links are kept in document order as
    /// LoadLinks gave them.
    /// </summary>
    public class OpenedDocument : IOpenedDocument
    {
        private List<DocumentLink> _links = new List<DocumentLink>();

        public OpenedDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public ContentControls ContentControls => Document.ContentControls;

        public IEnumerable<DocumentLink> Links => _links;

        public bool LinksLoaded { get; set; }

        /// <summary>
        /// Replaces the loaded links with a copy of the given list.
        /// </summary>
        public void LoadLinks(List<DocumentLink> links)
        {
            _links = new List<DocumentLink>(links);
        }

        public void RemoveLink(DocumentLink link)
        {
            _links.Remove(link);
        }

        public void RemoveAllLinks()
        {
            _links.Clear();
        }

        /// <summary>
        /// Drops the links whose content control is gone: never mapped, disposed, or deleted from
        /// the document.
        /// </summary>
        public void RemoveBrokenLinks()
        {
            _links.RemoveAll(IsBroken);
        }

        /// <summary>
        /// Controls are matched by tag, which holds the link part's uid and index.
        /// </summary>
        public bool LinksContainsControl(ContentControl control)
        {
            return _links.Any(l => l.ContentControl.Tag == control.Tag
                                   || l.Signature?.ContentControl != null && l.Signature.ContentControl.Tag == control.Tag);
        }

        /// <summary>
        /// True when no other loaded link shares this link's signature.
        /// </summary>
        public bool LastLink(DocumentLink link)
        {
            return _links.Count(l => l.Signature?.Id == link.Signature?.Id) == 1;
        }

        public void Dispose()
        {
            _links.ForEach(l => l.Dispose());
            Document.Dispose();
        }

        private static bool IsBroken(DocumentLink link)
        {
            try
            {
                return link.ContentControl == null || link.ContentControl.IsDisposed || link.ContentControl.Range == null;
            }
            catch (Exception e) when (e.IsComObjectDeleted())
            {
                return true;
            }
        }
    }
}
