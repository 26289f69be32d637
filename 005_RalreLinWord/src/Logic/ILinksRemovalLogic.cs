/*
 * Declares link removal by single link, collection, all, invalid ones (optionally within one
 * control) or range. The collection and range variants return an int.
 */
using RalreLin.Common.Links;
using NetOffice.WordApi;
using System.Collections.Generic;

namespace RalreLin.Word.Logic
{
    public interface ILinksRemovalLogic : IRalreLinLogic
    {
        void RemoveLink(DocumentLink link, bool removeContentControl = true);
        int RemoveLinks(IEnumerable<DocumentLink> links);
        void RemoveAllLinks();
        void RemoveInvalidLinks(ContentControl control);
        void RemoveInvalidLinks();
        int RemoveLinksInRange(Range range);
    }
}
