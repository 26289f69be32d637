/*
 * Pairs a NetOffice Document and its content controls with a DocumentLink collection. LoadLinks
 * fills that collection, the Remove members shrink it, and, being IDisposable, the wrapper is
 * disposed by its holder.
 */
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using RalreLin.Common.Links;

namespace RalreLin.Word
{
    public interface IOpenedDocument : IDisposable
    {
        Document Document { get; }
        ContentControls ContentControls { get; }
        IEnumerable<DocumentLink> Links { get; }
        bool LinksLoaded { get; set; }

        void LoadLinks(List<DocumentLink> links);
        void RemoveLink(DocumentLink link);
        void RemoveAllLinks();
        void RemoveBrokenLinks();
        bool LinksContainsControl(ContentControl control);
        bool LastLink(DocumentLink link);
    }
}
