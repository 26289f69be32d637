// Stand-in for Word and the NetOffice wrappers (not served here): helpers over the
// WordprocessingML that the stand-in Word keeps (what counts as text, run formatting, colours).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal static class Markup
    {
        private static readonly Random Ids = new Random();

        public static OpenXmlElement ContentOf(SdtElement sdt)
        {
            return sdt?.ChildElements.FirstOrDefault(IsSdtContent);
        }

        public static bool IsSdtContent(OpenXmlElement element)
        {
            return element is SdtContentRun || element is SdtContentBlock || element is SdtContentCell || element is SdtContentRow;
        }

        /// <summary>The character Word shows for a run element other than text, if it takes a position.</summary>
        public static char? CharOf(OpenXmlElement element)
        {
            switch (element)
            {
                case TabChar _:
                case PositionalTab _:
                    return '\t';
                case Break br:
                    // A column break also yields '\v' here. Word reports a column break as
                    // character 14 in a range's text.
                    return br.Type != null && br.Type.Value == BreakValues.Page ? '\f' : '\v';
                case CarriageReturn _:
                    return '\v';
                case NoBreakHyphen _:
                    return '\u001e';
                case FootnoteReference _:
                case EndnoteReference _:
                case FootnoteReferenceMark _:
                case EndnoteReferenceMark _:
                    return '\u0002';
                case CommentReference _:
                    return '\u0005';
                case Drawing _:
                case Picture _:
                case EmbeddedObject _:
                case AlternateContent _:
                    return '\u0001';
                default:
                    return null;
            }
        }

        /// <summary>Elements that hold no text positions (properties, deleted text, field codes).</summary>
        public static bool IsWithoutText(OpenXmlElement element)
        {
            return IsProperties(element) || element is DeletedRun || element is MoveFromRun || element is FieldCode
                   || element is DeletedText || element is OpenXmlLeafElement;
        }

        public static bool IsProperties(OpenXmlElement element)
        {
            return element is ParagraphProperties || element is RunProperties || element is SdtProperties
                   || element is SdtEndCharProperties || element is TableProperties || element is TableRowProperties
                   || element is TableCellProperties || element is TableGrid || element is SectionProperties
                   || element is TablePropertyExceptions;
        }

        public static bool IsZeroWidth(OpenXmlElement element)
        {
            return element is BookmarkStart || element is BookmarkEnd || element is CommentRangeStart
                   || element is CommentRangeEnd || element is ProofError || element is PermStart || element is PermEnd;
        }

        /// <summary>A copy of the element without its content but with its properties.</summary>
        public static OpenXmlElement ShallowClone(OpenXmlElement element)
        {
            var clone = element.CloneNode(false);
            foreach (var child in element.ChildElements.Where(IsProperties))
            {
                clone.AppendChild(child.CloneNode(true));
            }

            return clone;
        }

        public static void NewSdtId(SdtElement sdt)
        {
            var properties = sdt?.SdtProperties;
            if (properties == null)
            {
                return;
            }

            var id = properties.GetFirstChild<SdtId>();
            if (id == null)
            {
                id = new SdtId();
                properties.AppendChild(id);
            }

            id.Val = NewId();
        }

        public static int NewId()
        {
            lock (Ids)
            {
                return Ids.Next(1, int.MaxValue);
            }
        }

        public static bool HasContent(OpenXmlElement paragraph)
        {
            return paragraph.Descendants().Any(e =>
                (e is Text t && t.Text.Length > 0) || e is SdtElement || (e.Parent is Run && CharOf(e).HasValue));
        }

        public static void SetParagraphProperties(W.Paragraph paragraph, ParagraphProperties properties)
        {
            paragraph.ParagraphProperties?.Remove();
            if (properties != null)
            {
                paragraph.PrependChild((ParagraphProperties)properties.CloneNode(true));
            }
        }

        /// <summary>
        /// The formatting new text takes: that of the run before the place, else the run after it
        /// (without the Hyperlink style, which Word does not carry on).
        /// </summary>
        public static RunProperties NeighbourRunProperties((OpenXmlElement Parent, OpenXmlElement Before) gap)
        {
            var paragraph = gap.Parent as W.Paragraph ?? gap.Parent.Ancestors<W.Paragraph>().FirstOrDefault();
            if (paragraph == null)
            {
                return null;
            }

            var runs = paragraph.Descendants<Run>().ToList();
            Run previous = null;
            Run next = null;
            foreach (var run in runs)
            {
                if (IsBefore(run, gap))
                {
                    previous = run;
                }
                else if (next == null)
                {
                    next = run;
                }
            }

            var source = (previous ?? next)?.RunProperties;
            if (source == null)
            {
                return null;
            }

            var properties = (RunProperties)source.CloneNode(true);
            if (properties.RunStyle?.Val?.Value == "Hyperlink")
            {
                properties.RunStyle = null;
            }

            return properties;
        }

        private static bool IsBefore(OpenXmlElement element, (OpenXmlElement Parent, OpenXmlElement Before) gap)
        {
            if (gap.Before != null)
            {
                return element.IsBefore(gap.Before) && !element.Ancestors().Contains(gap.Before);
            }

            return element.Ancestors().Contains(gap.Parent) || element.IsBefore(gap.Parent);
        }

        public static Run MakeRun(string text, RunProperties properties)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var run = new Run();
            if (properties != null)
            {
                run.AppendChild(properties.CloneNode(true));
            }

            var pending = new System.Text.StringBuilder();

            void Flush()
            {
                if (pending.Length > 0)
                {
                    run.AppendChild(new Text(pending.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    pending.Clear();
                }
            }

            foreach (char c in text)
            {
                switch (c)
                {
                    case '\t':
                        Flush();
                        run.AppendChild(new TabChar());
                        break;
                    case '\v':
                        Flush();
                        run.AppendChild(new Break());
                        break;
                    case '\f':
                        Flush();
                        run.AppendChild(new Break { Type = BreakValues.Page });
                        break;
                    default:
                        pending.Append(c);
                        break;
                }
            }

            Flush();
            return run;
        }

        public static RunProperties RunPropertiesOf(Run run)
        {
            if (run.RunProperties == null)
            {
                run.PrependChild(new RunProperties());
            }

            return run.RunProperties;
        }

        public static void RemoveOrphanBookmarks(OpenXmlElement root)
        {
            var starts = root.Descendants<BookmarkStart>().ToList();
            var ends = root.Descendants<BookmarkEnd>().ToList();
            var endIds = new HashSet<string>(ends.Select(e => e.Id?.Value));
            var startIds = new HashSet<string>(starts.Select(s => s.Id?.Value));
            foreach (var start in starts.Where(s => !endIds.Contains(s.Id?.Value)))
            {
                start.Remove();
            }

            foreach (var end in ends.Where(e => !startIds.Contains(e.Id?.Value)))
            {
                end.Remove();
            }
        }

        #region Colours and underlines

        /// <summary>"RRGGBB" or "auto" to Word's BGR colour.</summary>
        public static WdColor ColorFromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex == "auto" || hex.Length < 6)
            {
                return WdColor.wdColorAutomatic;
            }

            int red = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            int green = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            int blue = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            return (WdColor)(red + 256 * green + 65536 * blue);
        }

        public static string HexFromColor(WdColor color)
        {
            if (color == WdColor.wdColorAutomatic)
            {
                return "auto";
            }

            int value = (int)color;
            return string.Format("{0:X2}{1:X2}{2:X2}", value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF);
        }

        private static readonly Dictionary<WdUnderline, UnderlineValues> Underlines = new Dictionary<WdUnderline, UnderlineValues>
        {
            { WdUnderline.wdUnderlineNone, UnderlineValues.None },
            { WdUnderline.wdUnderlineSingle, UnderlineValues.Single },
            { WdUnderline.wdUnderlineWords, UnderlineValues.Words },
            { WdUnderline.wdUnderlineDouble, UnderlineValues.Double },
            { WdUnderline.wdUnderlineDotted, UnderlineValues.Dotted },
            { WdUnderline.wdUnderlineThick, UnderlineValues.Thick },
            { WdUnderline.wdUnderlineDash, UnderlineValues.Dash },
            { WdUnderline.wdUnderlineDotDash, UnderlineValues.DotDash },
            { WdUnderline.wdUnderlineDotDotDash, UnderlineValues.DotDotDash },
            { WdUnderline.wdUnderlineWavy, UnderlineValues.Wave },
            { WdUnderline.wdUnderlineDottedHeavy, UnderlineValues.DottedHeavy },
            { WdUnderline.wdUnderlineDashHeavy, UnderlineValues.DashedHeavy },
            { WdUnderline.wdUnderlineDotDashHeavy, UnderlineValues.DashDotHeavy },
            { WdUnderline.wdUnderlineDotDotDashHeavy, UnderlineValues.DashDotDotHeavy },
            { WdUnderline.wdUnderlineWavyHeavy, UnderlineValues.WavyHeavy },
            { WdUnderline.wdUnderlineDashLong, UnderlineValues.DashLong },
            { WdUnderline.wdUnderlineWavyDouble, UnderlineValues.WavyDouble },
            { WdUnderline.wdUnderlineDashLongHeavy, UnderlineValues.DashLongHeavy }
        };

        public static UnderlineValues ToOpenXml(WdUnderline underline)
        {
            return Underlines.TryGetValue(underline, out var value) ? value : UnderlineValues.Single;
        }

        public static WdUnderline FromOpenXml(UnderlineValues underline)
        {
            foreach (var pair in Underlines)
            {
                if (pair.Value == underline) return pair.Key;
            }

            return WdUnderline.wdUnderlineSingle;
        }

        #endregion
    }
}
