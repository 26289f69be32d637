/*
 * Inserts, finds and deletes a Word hyperlink that sits just after a link's content control,
 * separated from it by one space and placed past a following dot if there is one. GetLinkRangeEnd
 * computes that position for both insertion and lookup, so a lookup only searches a short window
 * starting there. Removal deletes from one character before the hyperlink to its end, which also
 * takes out the inserted space. Each public method opens the application's document and disposes
 * it when done.
 */
namespace RalreLin.Word.Logic.Links
{
    using System.Collections.Generic;
    using System.Linq;

    using NetOffice.WordApi;

    using RalreLin.Common.Links;
    using RalreLin.Word.Properties;
    using RalreLin.Word.Utils;

    public class HyperlinkLogic : IHyperlinkLogic, IRalreLinSublogic
    {
        /// <summary>
        /// The display text of the inserted links, which the bulk check and removal below look for.
        /// </summary>
        private static readonly string LinkToLex = Resources.HyperlinkLogic_HyperlinkTextToDisplay;

        private readonly IApplication _application;

        public HyperlinkLogic(IApplication application)
        {
            _application = application;
        }

        public void InsertHyperlinkAfterLink(DocumentLink selectedLink)
        {
            using var document = _application.Document;

            using (new DisabledScreenUpdatingScope(_application))
            {
                // Starts one character past the control's end, plus one more if that character is
                // a dot. For example, a control ending at 40 gives 41, or 42 when the character at
                // 41 is ".".
                var linkEndRangeStart = GetLinkRangeEnd(document, selectedLink.ContentControl);

                var hyperlink = GetHyperlink(document, selectedLink, linkEndRangeStart);
                // A matching hyperlink already exists, so only the flag is set and no second copy
                // is inserted.
                if (hyperlink != null)
                {
                    selectedLink.Hyperlink = true;
                    return;
                }

                // The space is inserted first and the position then moves past it, so the
                // hyperlink starts after the space. RemoveHyperlink depends on this when it
                // deletes from Start - 1.
                Range addSpaceRange = document.Range(linkEndRangeStart, linkEndRangeStart);
                addSpaceRange.Text = " ";

                linkEndRangeStart++;

                Range hyperlinkRange = document.Range(linkEndRangeStart, linkEndRangeStart);
                // The same editorial-unit URL is used as both address and screen tip, because the
                // DocumentLink lookup matches on ScreenTip.
                document.Hyperlinks.Add(hyperlinkRange, selectedLink.Unit.UrlToEditorialUnit(selectedLink.Url), null, selectedLink.Unit.UrlToEditorialUnit(selectedLink.Url), Resources.HyperlinkLogic_HyperlinkTextToDisplay);
                selectedLink.Hyperlink = true;
            }
        }

        public Hyperlink GetHyperlink(Document document, DocumentLink link)
        {
            var linkEndRangeStart = GetLinkRangeEnd(document, link.ContentControl);

            return GetHyperlink(document, link, linkEndRangeStart);
        }

        public void RemoveHyperlink(DocumentLink link)
        {
            using var document = _application.Document;

            // With the flag unset, the method returns without searching the document.
            if (!link.Hyperlink)
            {
                return;
            }

            Hyperlink hyperlink = GetHyperlink(document, link);

            RemoveHyperlink(document, hyperlink);
        }

        public void RemoveHyperlink(ContentControl link)
        {
            using var document = _application.Document;

            Hyperlink hyperlink = GetHyperlink(document, link);
            RemoveHyperlink(document, hyperlink);
        }

        public bool AnyLinksToLexHyperlinksExists()
        {
            using var document = _application.Document;

            // Matches on display text only, so any hyperlink with that text counts, whatever its
            // address.
            return document.Hyperlinks.Any(h => h.TextToDisplay == LinkToLex);
        }

        public void RemoveLinksToLexHyperlinks()
        {
            using var document = _application.Document;

            // The matches are copied into a list before deleting, so the hyperlink collection is
            // not enumerated while it changes.
            List<Hyperlink> linksToLex = document.Hyperlinks.Where(h => h.TextToDisplay == LinkToLex).ToList();
            foreach (Hyperlink link in linksToLex)
            {
                RemoveHyperlink(document, link);
            }
        }

        private void RemoveHyperlink(Document doc, Hyperlink hyperlink)
        {
            // A null from a failed lookup is ignored, so callers can pass the lookup result
            // straight in.
            if (hyperlink != null)
            {
                // one space before the link is also added and needs to be deleted
                doc.Range(hyperlink.Range.Start - 1, hyperlink.Range.End).Delete();
            }
        }

        private int GetLinkRangeEnd(Document doc, ContentControl link)
        {
            var linkEndRangeStart = link.Range.End + 1;

            Range checkDotRange = doc.Range(linkEndRangeStart, linkEndRangeStart + 1);
            if (checkDotRange.Text == ".")
            {
                linkEndRangeStart++;            // link to a dot character is also extended
            }

            return linkEndRangeStart;
        }

        private Hyperlink GetHyperlink(Document doc, DocumentLink link, int rangeStart)
        {
            // The window covers one extra character plus the display text. For example, with a
            // start of 50 and a 10-character text, the end is 61. The method returns null when the
            // end would pass the story length.
            var rangeEnd = rangeStart + 1 + Resources.HyperlinkLogic_HyperlinkTextToDisplay.Length;

            if (rangeEnd > doc.Range().StoryLength)
            {
                return null;
            }

            Range linkHyperlinkRange = doc.Range(rangeStart, rangeEnd);
            // The screen tip may equal either the editorial-unit URL or the raw URL with a
            // trailing slash.
            return linkHyperlinkRange.Hyperlinks.FirstOrDefault(x => x.TextToDisplay == Resources.HyperlinkLogic_HyperlinkTextToDisplay && (x.ScreenTip == link.Unit.UrlToEditorialUnit(link.Url) || x.ScreenTip == link.Url + "/"));
        }

        private Hyperlink GetHyperlink(Document doc, ContentControl link)
        {
            var linkEndRangeStart = GetLinkRangeEnd(doc, link);

            var rangeEnd = linkEndRangeStart + 1 + Resources.HyperlinkLogic_HyperlinkTextToDisplay.Length;

            if (rangeEnd > doc.Range().StoryLength)
            {
                return null;
            }

            Range linkHyperlinkRange = doc.Range(linkEndRangeStart, rangeEnd);
            // Unlike the DocumentLink overload, this one matches on display text alone and does
            // not check the address.
            return linkHyperlinkRange.Hyperlinks.FirstOrDefault(x => x.TextToDisplay == Resources.HyperlinkLogic_HyperlinkTextToDisplay);
        }
    }
}
