/*
 * Declares hyperlink handling for DocumentLink objects: inserting after a link, looking one up in
 * a Document, and removing by link or content control. A bool check and a matching bulk removal
 * cover a further hyperlink group.
 */
using RalreLin.Common.Links;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.Links
{
    public interface IHyperlinkLogic : IRalreLinSublogic
    {
        void InsertHyperlinkAfterLink(DocumentLink selectedLink);
        Hyperlink GetHyperlink(Document document, DocumentLink link);
        void RemoveHyperlink(DocumentLink link);
        void RemoveHyperlink(ContentControl link);
        bool AnyLinksToLexHyperlinksExists();
        void RemoveLinksToLexHyperlinks();
    }
}
