/*
 * Helpers for moving, inspecting and restyling Open XML Text elements within their runs and
 * paragraphs.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;


namespace RalreLin.Word.Extensions
{
    public static class TextExtensions
    {
        public static void MoveAllPreviousElements(this Text text, OpenXmlElement moveToElement)
        {
            // The preceding siblings are copied to a list first, because removing each one changes
            // the sibling chain being read. They are then appended in their original order, after
            // any children moveToElement already has.
            var elementsBeforeHyperlink = text.ElementsBefore().ToList();

            for (int elementsBeforeHyperlinkIndex = 0; elementsBeforeHyperlinkIndex < elementsBeforeHyperlink.Count(); elementsBeforeHyperlinkIndex++)
            {
                elementsBeforeHyperlink[elementsBeforeHyperlinkIndex].Remove();
                moveToElement.AppendChild(elementsBeforeHyperlink[elementsBeforeHyperlinkIndex]);
            }
        }

        public static bool IsPreviousElementOfType<T>(this Text text) where T : OpenXmlElement
        {
            // Only an exact type match counts for the direct sibling. Failing that, the sibling
            // just before the parent is searched for any descendant of T, though that sibling
            // itself is not tested.
            OpenXmlElement previousElement = text.ElementsBefore().LastOrDefault();

            if (previousElement != null && previousElement.GetType() == typeof(T))
                return true;
            else
            {
                if (text.Parent != null)
                {
                    OpenXmlElement parentPreviousElement = text.Parent.ElementsBefore().LastOrDefault();

                    if (parentPreviousElement != null)
                    {
                        var descendants = parentPreviousElement.Descendants<T>();

                        if (descendants.Any())
                            return descendants.Any();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copy a run property to another element
        /// </summary>
        public static void CopyRunProperties(this Text textElement, params Run[] runs)
        {
            // copy the properties information from the hyperlink Text element
            var runProperties = textElement.Parent.Elements<RunProperties>().FirstOrDefault(); // just 1 run prop, but lets work with enumerables

            // Each copy is built from OuterXml, so every run gets its own RunProperties, and it is
            // prepended because rPr belongs first in a run. Without RunProperties in the source
            // run, nothing changes.
            if (runProperties != null)
            {
                // copy some properties to the actual tracked item
                foreach (var run in runs)
                {
                    run.RemoveAllChildren<RunProperties>();
                    run.PrependChild(new RunProperties(runProperties.OuterXml));
                }

                // copy some properties to the now untracked whitelist item
                textElement.Parent.RemoveAllChildren<RunProperties>();
                textElement.Parent.PrependChild(new RunProperties(runProperties.OuterXml));
            }
        }

        /// <summary>
        /// Is last Text in paragraph
        /// </summary>
        public static bool IsLastInParagraph(this Text text)
        {
            Paragraph paragraph = ElementExtensions.Ascendant<Paragraph>(text);
            // Compares by reference against the last Text in document order, so a later Text in
            // another run of the same paragraph makes this false.
            var descendants = paragraph.Descendants<Text>();

            return descendants.Last() == text;
        }
    }
}
