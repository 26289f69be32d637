/*
 * Helpers over the Open XML element tree of a Word document. They find the nearest text nodes
 * around an element within its paragraph, test for neighbouring spaces, test whether an element
 * sits inside given types or a run styled Hyperlink, collect text, check complex field placement,
 * and splice replacement elements in. Most of them walk either the ancestors toward the Body or
 * the paragraph's flattened descendant list in document order.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RalreLin.Word.Extensions
{
    public static partial class ElementExtensions
    {
        private const string HyperlinkStyleName = "Hyperlink";
        public static Body GetBody(this OpenXmlElement element) => Ascendant<Body>(element);

        /// <summary>
        /// Flattens the paragraph's descendants in document order and scans backward from the
        /// element's position for the nearest Text, which may sit in an earlier run.
        /// </summary>
        public static Text PreviousTextInParagraph(this OpenXmlElement element)
        {
            Paragraph paragraph = Ascendant<Paragraph>(element);
            if (paragraph == null)
                return null;

            var paragraphDescendants = paragraph.Descendants().ToList();
            int index = paragraphDescendants.IndexOf(element);
            for (int idx = index - 1; idx >= 0; idx--)
            {
                if (paragraphDescendants[idx] is Text)
                    return paragraphDescendants[idx] as Text;
            }
            return null;
        }

        /// <summary>
        /// Uses the same flattening as PreviousTextInParagraph, but scans forward, returning the
        /// first Text after the element or null when none follows.
        /// </summary>
        public static Text NextTextInParagraph(this OpenXmlElement element)
        {
            Paragraph paragraph = Ascendant<Paragraph>(element);
            if (paragraph == null)
                return null;

            var paragraphDescendants = paragraph.Descendants().ToList();
            int index = paragraphDescendants.IndexOf(element);

            for (int idx = index + 1; idx < paragraphDescendants.Count; idx++)
            {
                if (paragraphDescendants[idx] is Text)
                    return paragraphDescendants[idx] as Text;
            }
            return null;
        }

        /// <summary>
        /// True when the nearest earlier Text ends with a space or the nearest later Text begins
        /// with one. For example, "see " before the element gives true, while empty or absent texts
        /// on both sides give false.
        /// </summary>
        public static bool NextOrLastCharacterIsSpace(this OpenXmlElement element)
        {
            Text previousText = element.PreviousTextInParagraph();
            Text nextText = element.NextTextInParagraph();

            if (previousText != null)
            {
                string previousTextContent = previousText.InnerText;
                if (previousTextContent.Length > 0 && previousTextContent[previousTextContent.Length - 1] == ' ')
                    return true;
            }

            if (nextText != null)
            {
                string nextTextContent = nextText.InnerText;
                if (nextTextContent.Length > 0 && nextTextContent[0] == ' ')
                    return true;
            }
            return false;
        }

        public static bool IsInsideElementOfType(this OpenXmlElement element, WordProcessingDocumentWrapper document, params Type[] types)
        {
            OpenXmlElement actualParent = element;

            bool isInElementOfType = false;
            // Climbs from the element itself up to, but not including, the Body, stopping at the
            // first level whose exact runtime type is listed.
            while (actualParent.GetType() != typeof(Body) && !isInElementOfType)
            {
                foreach (Type type in types)
                {
                    // The Hyperlink-style test looks at the starting element, not the current
                    // ancestor. So when Hyperlink is among the types and the element's run style
                    // is Hyperlink, the result is true at the first level checked.
                    if (actualParent.GetType() == type || (type == typeof(Hyperlink) && element.GetOriginalStyleName(document) == HyperlinkStyleName))
                    {
                        isInElementOfType = true;
                        break;
                    }
                }
                actualParent = actualParent.Parent;
            }

            return isInElementOfType;
        }

        public static string GetOriginalStyleName(this OpenXmlElement element, WordProcessingDocumentWrapper document)
        {
            Styles stylesData = document.Content.MainDocumentPart.StyleDefinitionsPart.Styles;
            // The closest preceding RunProperties sibling is read, as for a Text that follows its
            // run's rPr inside the run.
            RunProperties elementRpr = element.PreviousSibling<RunProperties>();
            if (elementRpr != null && elementRpr.RunStyle != null)
            {
                // First throws InvalidOperationException if no style has the run's style id or the
                // style has no name; any name other than Hyperlink yields an empty string.
                Style style = stylesData.Elements<Style>().First(x => x.StyleId.Value == elementRpr.RunStyle.Val.Value);
                string styleName = style.Elements<StyleName>().First().Val.Value;

                if (styleName == HyperlinkStyleName)
                    return styleName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Concatenates every Text descendant in document order without separators; for example,
        /// runs "Hel" and "lo" give "Hello". DeletedText is a separate element type, so it is not
        /// included.
        /// </summary>
        public static string GetVisibleText(this OpenXmlElement element)
        {
            var sb = new StringBuilder();

            foreach (var text in element.Descendants<Text>())
            {
                sb.Append(text.InnerText);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Check if the provided FieldCode is in a complex field
        /// </summary>
        /// <returns>boolean</returns>
        public static bool IsInComplexField(this FieldCode fieldCode)
        {
            // The FieldCode's parent is the Run, the complex field must come here in the following order:
            // 1. The first (previous) sibling Run contains a descending FieldChar with a type of FieldCharValues.Begin
            Run previousRun = fieldCode.Parent.PreviousSibling<Run>();
            // 2. The next sibling Run contains a descending FieldChar with a type of FieldCharValues.Separate
            //    (the field's result follows) or FieldCharValues.End
            Run nextRun = fieldCode.Parent.NextSibling<Run>();

            // Only the directly adjacent runs are checked, so the code run must sit right between
            // the Begin run and the Separate or End run.
            if (previousRun != null && nextRun != null &&
            previousRun.Descendants<FieldChar>().Any(x => x.FieldCharType == FieldCharValues.Begin) &&
            nextRun.Descendants<FieldChar>().Any(x => x.FieldCharType == FieldCharValues.Separate || x.FieldCharType == FieldCharValues.End))
            {
                return true;
            }

            return false;
        }

        public static void ReplaceWith(this OpenXmlElement element, IEnumerable<OpenXmlElement> contents)
        {
            // The element itself must be rejected because it is removed at the end, which would
            // drop that content too.
            if (contents.Any(e => e == element))
            {
                throw new InvalidOperationException("Could not replace element with itself.");
            }

            var paragraph = element
                .Ancestors<Paragraph>()
                .FirstOrDefault();
            var noParagraph = false;

            var lastElement = element;
            var process = element.Parent;

            // Without a Paragraph ancestor, the contents go into a new Paragraph inserted right
            // after the element, so the element ends up replaced by that paragraph.
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                element.InsertAfterSelf(paragraph);

                process = paragraph;
                noParagraph = true;
            }

            foreach (var content in contents)
            {
                // Open XML refuses to insert an element that already has a parent, so content is
                // detached first, even from elsewhere in this same tree.
                if (content.Parent != null)
                {
                    content.Remove();
                }
                if (noParagraph)
                {
                    process.AppendChild(content);
                }
                else
                {
                    // Chaining lastElement keeps the given order: contents A, B become element, A,
                    // B, and then just A, B once the element is removed.
                    lastElement.InsertAfterSelf(content);
                    lastElement = content;
                }
            }

            element.Remove();
        }

    }
}
