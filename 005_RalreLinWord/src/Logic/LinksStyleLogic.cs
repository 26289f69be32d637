/*
 * Chooses and applies the visual style of each link's content control: text colour, underline and
 * highlight. GetStyleForLink picks the style from the link's state, and StylizeLinks applies it to
 * every link in CurrentDocument with screen updating disabled. HighlightLink applies the chosen
 * style as a highlight and can move the cursor past the link. The remaining methods take styling
 * and highlighting off again.
 */
using RalreLin.Common.Links;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Utils;
using NetOffice.WordApi.Enums;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class LinksStyleLogic : ILinksStyleLogic, IRalreLinLogic
    {
        private readonly IApplication _application;
        private readonly IRalreLinDocument _ralreLinDocument;

        /// <summary>
        /// Packs the components into a Word colour, with red in the lowest byte and blue in the
        /// highest; Orange gives 220 + 256*137 + 65536*23 = 1542620.
        /// </summary>
        static WdColor WdColorRGB(int red, int green, int blue)
        {
            return (WdColor)(red + 256 * green + 65536 * blue);
        }

        private static readonly WdColor Orange = WdColorRGB(220, 137, 23);
        private static readonly WdColor LightGreen = WdColorRGB(54, 176, 75);
        private static readonly WdColor LightYellow = WdColorRGB(255, 255, 174);

        /// <summary>
        /// Bundle of the three attributes passed to Stylize and Highlight on a link's content
        /// control.
        /// </summary>
        public struct Style
        {
            public WdColor Color;
            public WdUnderline Underline;
            public WdColor Highlight;
        }

        /// <summary>
        /// Fixed styles selected by GetStyleForLink; all of them share the LightYellow highlight.
        /// </summary>
        public struct Styles
        {
            public static readonly Style Normal = new Style()
            {
                Color = LightGreen,
                Underline = WdUnderline.wdUnderlineDotted,
                Highlight = LightYellow
            };

            public static readonly Style Warning = new Style()
            {
                Color = Orange,
                Underline = WdUnderline.wdUnderlineWavy,
                Highlight = LightYellow
            };

            public static readonly Style Error = new Style()
            {
                Color = WdColor.wdColorRed,
                Underline = WdUnderline.wdUnderlineNone,
                Highlight = LightYellow
            };

            public static readonly Style Unknown = new Style()
            {
                Color = WdColorRGB(166, 166, 166),
                Underline = WdUnderline.wdUnderlineDotted,
                Highlight = LightYellow
            };

            public static readonly Style Pending = new Style() {
                Color = WdColorRGB(101, 172, 226),
                Underline = WdUnderline.wdUnderlineDotted,
                Highlight = LightYellow
            };

            public static readonly Style Archive = new Style() {
                Color = WdColorRGB(182, 122, 229),
                Underline = WdUnderline.wdUnderlineDotted,
                Highlight = LightYellow
            };
        }

        public LinksStyleLogic(IApplication application, IRalreLinDocument ralreLinDocument)
        {
            _application = application;
            _ralreLinDocument = ralreLinDocument;
        }

        public void HighlightLink(DocumentLink link, bool moveCursor)
        {
            link.ContentControl.Highlight(GetStyleForLink(link));

            if (!moveCursor)
            {
                return;
            }
            // The selection is placed after the link's range, and both COM wrappers are disposed
            // afterwards.
            using (var selection = _application.Selection)
            {
                using (var range = link.ContentControl.Range)
                {
                    selection.PlaceAfter(range);
                }
            }
        }

        public void RemoveHighlight(DocumentLink link)
        {
            // Controls that are already disposed are skipped, so a link whose control is gone does
            // not fail here.
            if (!link.ContentControl.IsDisposed)
            {
                link.ContentControl.RemoveHighlight();
            }
        }

        public void StylizeLinks()
        {
            var links = _ralreLinDocument.CurrentDocument.Links;
            using (new DisabledScreenUpdatingScope(_application))
            {
                foreach (var link in links)
                {
                    StylizeLink(link);
                }
            }
        }

        private void StylizeLink(DocumentLink link)
        {
            StylizeLink(link, GetStyleForLink(link));
        }

        private void StylizeLink(DocumentLink link, Style style)
        {
            link.ContentControl.Stylize(style);

            // The bounding box is hidden only from Word 2013 on; older versions keep it.
            if (_application.Version >= (float)WordVersion.Word2013)
            {
                link.ContentControl.HideBoundingBox();
            }
        }

        public Style GetStyleForLink(DocumentLink link)
        {
            // The first matching rule wins. Before links are loaded, every link gets Unknown; an
            // incorrect link that also has unacknowledged changes gets Error, not Warning.
            if (!_ralreLinDocument.CurrentDocument.LinksLoaded)
            {
                return Styles.Unknown;
            }

            if (link.Incorrect)
                return Styles.Error;

            if (link.HasUnacknowledgedChanges)
                return Styles.Warning;

            // Act or legislation-signature links are styled as archived or pending; otherwise they
            // take their metadata's validity colour with the usual dotted underline.
            if (link.Signature.IsAct || link.Signature.Type == Common.Signatures.SignatureType.SignatureLegislation) {
                if (link.IsVersionArchive) {
                    return Styles.Archive;
                } else if (link.IsVersionPending) {
                    return Styles.Pending;
                }
                return new Style()
                {
                    Color = link.Metadata.ValidityWdColor,
                    Underline = WdUnderline.wdUnderlineDotted,
                    Highlight = LightYellow
                };
            }

            // Links matching none of the rules above get the green Normal style.
            return Styles.Normal;
        }

        public void RemoveLinksStyle()
        {
            var links = _ralreLinDocument.CurrentDocument.Links;
            using (new DisabledScreenUpdatingScope(_application))
            {
                foreach (var link in links)
                {
                    link.ContentControl.RemoveStyle();
                }
            }
        }

        public void RemoveLinkStyle(DocumentLink documentLink)
        {
            using (new DisabledScreenUpdatingScope(_application))
            {
                // Only a COMException with this one error code is swallowed for a single link, and
                // any other error code is rethrown; RemoveLinksStyle has no such guard.
                try
                {
                    documentLink.ContentControl.RemoveStyle();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    if (ex.ErrorCode != -2147467259)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
