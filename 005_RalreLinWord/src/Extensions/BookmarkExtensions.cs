/*
 * Reads bookmarked text from an Open XML Wordprocessing body. GetBookmarkEnd finds the end element
 * paired with a start by matching Id. GetTextBetween takes that pair and walks the body's
 * descendants in document order between them.
 */
using System;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;

namespace RalreLin.Word.Extensions
{
    public static class BookmarkExtensions
    {
        public static BookmarkEnd GetBookmarkEnd(this BookmarkStart bookmark)
        {
            var body = bookmark.GetBody();
            return body.Descendants<BookmarkEnd>().FirstOrDefault(b => b.Id.Value.Equals(bookmark.Id.Value));
        }

        public static string GetTextBetween(
            this BookmarkStart bookmarkStart,
            BookmarkEnd bookmarkEnd)
        {
            if (!bookmarkStart.Id.Value.Equals(bookmarkEnd.Id.Value))
            {
                throw new ArgumentException("Bookmark end must match bookmark start.");
            }

            var sb = new StringBuilder();

            // SkipWhile drops everything before the matching start, and TakeWhile stops at the
            // matching end. The start is therefore kept and the end excluded, and only the Text,
            // Break and TabChar elements handled below contribute.
            var elementsBetweenBookmarks = bookmarkStart.GetBody().Descendants()
                .SkipWhile(el => !(el is BookmarkStart) || !((BookmarkStart)el).Id.Value.Equals(bookmarkStart.Id.Value))
                .TakeWhile(el => !(el is BookmarkEnd) || !((BookmarkEnd)el).Id.Value.Equals(bookmarkStart.Id.Value));

            foreach (var element in elementsBetweenBookmarks)
            {
                if (element is Break || element is TabChar)
                {
                    sb.Append(element is Break ? "\n" : "\t");
                }
                else if (element is Text)
                {
                    sb.Append(element.InnerText);
                }
            }

            return sb.ToString().Trim();
        }
    }
}
