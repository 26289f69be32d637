/*
 * Applies and removes link styling on Word content controls, both through the live Word object
 * model (NetOffice ranges and fonts) and through Open XML elements. Highlight and Stylize push a
 * Style's colour, underline and shading onto the control's range. RemoveStyle and RemoveHighlight
 * undo that by restoring a style serialized into the control's tag, or Word's automatic defaults
 * when none is stored. Several of these return early on an empty range and log failures instead of
 * throwing. Other helpers hide the bounding box, delete a control, compare ranges and clone
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using RalreLin.Common.Links;
using OfficeOpenXml = DocumentFormat.OpenXml.Wordprocessing;
using log4net;
using RalreLin.Common.Logging;
using static RalreLin.Word.Logic.LinksStyleLogic;
using RalreLin.Word.Utils;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;

namespace RalreLin.Word.Extensions
{
    using Enums = NetOffice.WordApi.Enums;

    public static class ContentControlExtenstions
    {
        private static readonly ILog Logger = RalreLin.Common.Logging.Logger.GetLoggerInstance(typeof(ContentControlExtenstions));
        
        /// <summary>
        /// Hex colour that the Open XML Stylize writes for both the run text and its dotted
        /// underline.
        /// </summary>
        private static readonly string LightGreenHex = "36B04B";

        /// <exception cref="InvalidOperationException">Thrown if there's an insufficient permission</exception>
        public static void Highlight(this NetOffice.WordApi.ContentControl contentControl, Style style)
        {
            using (var range = contentControl.Range)
            {
                // Empty controls are left unstyled, and the using block still disposes the range.
                if (range.Text.Length == 0)
                {
                    return;
                }
                var font = range.Font;
                var color = style.Color;
                var underline = style.Underline;

                font.Underline = underline;
                font.UnderlineColor = color;
                font.Color = color;

                // Unlike Stylize, Highlight also sets the background shading; RemoveHighlight
                // later resets only this shading.
                range.Shading.BackgroundPatternColor = style.Highlight;
            }
        }

        public static void Stylize(this NetOffice.WordApi.ContentControl contentControl, Style style)
        {
            // Disposed controls are skipped, and any failure inside the styling block is logged
            // and swallowed rather than passed to the caller.
            if (contentControl.IsDisposed) return;

            try
            {
                using (var range = contentControl.Range)
                {
                    if (range.Text.Length == 0)
                    {
                        return;
                    }

                    var font = range.Font;

                    font.Color = style.Color;
                    font.Underline = style.Underline;
                    font.UnderlineColor = style.Color;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        public static void Stylize(this OpenXmlElement run)
        {
            // Takes the first RunProperties anywhere under the element, and builds a new one when
            // there is none. The exists flag records which case applies, so a new one is attached
            // only at the end.
            var runProperties = run.Descendants<OfficeOpenXml.RunProperties>().FirstOrDefault();

            var exists = runProperties != null;

            if (runProperties == null)
            {
                runProperties = new OfficeOpenXml.RunProperties();
            }

            var color = runProperties.Descendants<Color>().FirstOrDefault();

            if (color != null)
            {
                // Existing colours are removed before appending, so the properties keep a single
                // Color set to light green.
                runProperties.RemoveAllChildren<Color>();
            }

            var newColor = new Color() { Val = LightGreenHex };
            runProperties.Append(newColor);


            var underline = runProperties.Descendants<OfficeOpenXml.Underline>().FirstOrDefault();

            if (underline == null)
            {
                var newUnderline = new OfficeOpenXml.Underline() { Val = OfficeOpenXml.UnderlineValues.Dotted, Color = LightGreenHex };
                runProperties.Append(newUnderline);
            }
            else
            {
                // An underline without a colour attribute first gets an empty StringValue, because
                // the colour is assigned below through underline.Color.Value.
                if (underline.Color == null || !underline.Color.HasValue)
                {
                    underline.Color = new StringValue();
                }

                underline.Val = OfficeOpenXml.UnderlineValues.Dotted;
                underline.Color.Value = LightGreenHex;
            }

            if (!exists)
            {
                // New run properties go first in the element, where the Wordprocessing schema
                // places them.
                run.PrependChild(runProperties);
            }
        }

        public static void HideBoundingBox(this OfficeOpenXml.SdtProperties sdtPropperties)
        {
            // Appends a Word 2013 appearance element set to hidden; calling it twice appends a
            // second element.
            var appearance = new DocumentFormat.OpenXml.Office2013.Word.Appearance() { Val = DocumentFormat.OpenXml.Office2013.Word.SdtAppearance.Hidden };
            sdtPropperties.Append(appearance);
        }

        public static void HideBoundingBox(this NetOffice.WordApi.ContentControl contentControl)
        {
            contentControl.Appearance = Enums.WdContentControlAppearance.wdContentControlHidden;
        }

        /// <exception cref="InvalidOperationException">Thrown if there's an insufficient permission</exception>
        private static DocumentLinkStyle GetSavedStyle(this NetOffice.WordApi.ContentControl contentControl)
        {
            // Reads the TextStyle entry from the control's tag and decodes it from base64. Returns
            // null when the tag does not parse or the entry is empty.
            if (TagData.TryParse(contentControl.Tag, out var tagData))
            {
                var tagSerializedStyle = tagData[Keys.TagDataKeys.TextStyle];
                if (!string.IsNullOrEmpty(tagSerializedStyle))
                {
                    return DocumentLinkStyle.DeserializeBase64(tagSerializedStyle);
                }
            }
            return null;
        }

        public static void RemoveStyle(this NetOffice.WordApi.ContentControl contentControl)
        {
            if (contentControl.IsDisposed) return;
            try
            {
                using (var range = contentControl.Range)
                {
                    if (range.Text.Length == 0)
                    {
                        return;
                    }

                    var font = range.Font;
                    var savedStyle = contentControl.GetSavedStyle();
                    if (savedStyle != null)
                    {
                        // Saved numeric values are cast straight to Word's underline and colour
                        // enums, restoring underline, font colour, underline colour and shading as
                        // they were stored.
                        font.Underline = (Enums.WdUnderline)savedStyle.UnderlineType;
                        font.Color = (Enums.WdColor)savedStyle.FontColor;
                        font.UnderlineColor = (Enums.WdColor)savedStyle.UnderlineColor;
                        range.Shading.BackgroundPatternColor = (Enums.WdColor)savedStyle.BackgroundColor;
                    }
                    else
                    {
                        // With no saved style, every attribute falls back to no underline and
                        // automatic colours.
                        font.Underline = Enums.WdUnderline.wdUnderlineNone;
                        font.Color = Enums.WdColor.wdColorAutomatic;
                        font.UnderlineColor = Enums.WdColor.wdColorAutomatic;
                        range.Shading.BackgroundPatternColor = Enums.WdColor.wdColorAutomatic;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <exception cref="InvalidOperationException">Thrown if there's an insufficient permission</exception>
        public static void RemoveHighlight(this NetOffice.WordApi.ContentControl contentControl)
        {
            using (var range = contentControl.Range)
            {
                var font = range.Font;
                // Returns without change for an empty range or a font colour that is still
                // automatic. Only the shading reset below is inside the try, so errors while
                // reading the range propagate.
                if (range.Text.Length == 0 || font.Color == Enums.WdColor.wdColorAutomatic)
                {
                    return;
                }
                try
                {
                    var savedStyle = contentControl.GetSavedStyle();
                    var initialBgColor = savedStyle != null ?
                        (Enums.WdColor)savedStyle.BackgroundColor :
                        Enums.WdColor.wdColorAutomatic;
                    range.Shading.BackgroundPatternColor = initialBgColor;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
        }

        public static void SafeDelete(this NetOffice.WordApi.ContentControl contentControl)
        {
            try
            {
                // Only the COM error recognised by IsComObjectDeleted is swallowed, so deleting a
                // control Word has already removed does nothing; any other exception is rethrown.
                contentControl.Delete();
            }
            catch (Exception exception)
            {
                if (!exception.IsComObjectDeleted()) throw;
            }
        }

        /// <exception cref="InvalidOperationException">Thrown if there's an insufficient permission</exception>
        public static bool RangeEquals(this NetOffice.WordApi.ContentControl contentControl, NetOffice.WordApi.ContentControl other)
        {
            using (var contentControlRange = contentControl.Range)
            using (var otherRange = other.Range)
            {
                // Compares only start and end positions; both ranges are disposed afterwards.
                return contentControlRange.Start == otherRange.Start && contentControlRange.End == otherRange.End;
            }
        }

        public static List<OpenXmlElement> ExtractContent(this OpenXmlElement contentControl)
        {
            if (contentControl is OfficeOpenXml.SdtBlock block)
            {
                // Returns deep clones of the control's direct content children, so they can be
                // inserted elsewhere without detaching the originals. Any other element type
                // throws.
                return block.SdtContentBlock.Elements().Select(e => e.CloneNode(true)).ToList();
            }

            if (contentControl is OfficeOpenXml.SdtRun run)
            {
                return run.SdtContentRun.Elements().Select(e => e.CloneNode(true)).ToList();
            }

            throw new InvalidOperationException("Element has to be SdtRun or SdtBlock");
        }
    }
}
