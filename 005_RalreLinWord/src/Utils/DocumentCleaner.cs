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
        /// True only when an end with the same id as the named start is also found among the
        /// element's descendants.
        /// </summary>
        private bool IsInBookmark(OpenXmlElement element, string bookmarkName)
        {
            var bookmarkStart = element.Descendants<BookmarkStart>().FirstOrDefault(x => x.Name == bookmarkName);
            if (bookmarkStart == null)
                return false;

            var bookmarkEnd = element.Descendants<BookmarkEnd>().FirstOrDefault(x => x.Id == bookmarkStart.Id);
            return bookmarkEnd != null;
        }
    }
}
