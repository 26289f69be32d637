using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;

namespace RalreLin.Word.Utils
{
    internal class DocumentCleaner
    {
        /// <summary>
        /// Removes content control elements where the type is 'Link'.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="bookmarkName">Optional bookmark name. Only bookmarks contained within the range of the bookmark will be removed if specified</param>        
        public void RemoveInvalidLinkContentControls(WordProcessingDocumentWrapper document, string bookmarkName = null)
        {
            // The tags are copied into a list first, because controls are replaced during the loop
            // and the tree must not change while it is being enumerated lazily.
            var tags = document.Content.Body.Descendants<Tag>().ToList();
            foreach (var item in tags)
            {
                // find link placeholders
                if (!TagData.TryParse(item.Val.Value, out TagData tag) || tag.Type != ContentControlType.Links) continue;

                if (bookmarkName != null && !IsInBookmark(item, bookmarkName))
                    continue;

                // grab the parent whatever we are dealing with
                var control = item.Parent.Parent;

                // extract the value of the content control
                var value = control.ExtractContent();

                // remove the run properties which would usually take the SDT properties
                var runs = value.OfType<Run>().ToList();
                foreach (var run in runs)
                {
                    // at this point we have to let the SDT properties take precedence
                    // if we don't the content control will probably lose any custom formatting
                    if(run.RunProperties != null)
                        run.RunProperties.Remove();
                }

                // replace the content control with its value
                control.ReplaceWith(value);
            }
        }

        public void ClearLinguisticErrors(NetOffice.WordApi.Document document)
        {
        }

        /// <summary>
        /// True only when the element lies between the named start and the end with the same id,
        /// both found in the element's document.
        /// </summary>
        private bool IsInBookmark(OpenXmlElement element, string bookmarkName)
        {
            var root = element.Ancestors().Last();
            var bookmarkStart = root.Descendants<BookmarkStart>().FirstOrDefault(x => x.Name == bookmarkName);
            if (bookmarkStart == null)
                return false;

            var bookmarkEnd = root.Descendants<BookmarkEnd>().FirstOrDefault(x => x.Id?.Value == bookmarkStart.Id?.Value);
            return bookmarkEnd != null && element.IsAfter(bookmarkStart) && element.IsBefore(bookmarkEnd);
        }
    }
}
