/*
 * Highlights or unhighlights one link, optionally moving the cursor, styles or unstyles links, and
 * returns the LinksStyleLogic.Style for a link.
 */
using RalreLin.Common.Links;

namespace RalreLin.Word.Logic
{
    public interface ILinksStyleLogic : IRalreLinLogic
    {
        void HighlightLink(DocumentLink link, bool moveCursor);
        void RemoveHighlight(DocumentLink link);
        void StylizeLinks();
        void RemoveLinksStyle();
        void RemoveLinkStyle(DocumentLink documentLink);
        LinksStyleLogic.Style GetStyleForLink(DocumentLink link);
    }
}
