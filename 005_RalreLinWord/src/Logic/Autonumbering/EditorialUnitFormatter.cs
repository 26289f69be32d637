/*
 * Applies a Style to a content control in Open XML, always writing the run-level formatting into
 * the control's run properties. When the style also carries paragraph settings, a control not
 * sitting directly in the body is first moved into a paragraph of its own. Justification and left
 * indentation are then set on that paragraph.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.EditorialUnits;
using RalreLin.Word.Utils;
using System;
using System.Globalization;
using System.Linq;
using Style = RalreLin.Common.EditorialUnits.Style;

namespace RalreLin.Word.Logic.Autonumbering
{
    public class EditorialUnitFormatter : IEditorialUnitFormatter, IRalreLinSublogic
    {
        /// <summary>
        /// Twips per centimetre, used for indentation. For example, 1.5 cm becomes 1.5 * 567 =
        /// 850.5, written as the whole number 850.
        /// </summary>
        private const int CmConverter = 567;
        private readonly ContentControls _contentControls;

        public EditorialUnitFormatter()
        {
            _contentControls = new ContentControls();
        }

        public void SetStyle(SdtElement contentControl, Style style)
        {
            var runProperties = _contentControls.GetContentControlRunProperties(contentControl);
            SetContentControlStyle(style, runProperties);
            // Without paragraph settings, the control stays where it is in the document.
            if (style.ParagraphStyle == null)
            {
                return;
            }

            if (!(contentControl.Parent is Body))
            {
                MoveContentControlToNewParagraph(contentControl);
            }
            var paragraphProperties = _contentControls.GetContentControlParagraphProperties(contentControl);
            SetContentControlParagraphStyle(style, paragraphProperties);
        }

        private void SetContentControlStyle(Style style, RunProperties runProperties)
        {
            // Each property follows the same rule: set it when the style asks for it, otherwise
            // remove any existing one, so formatting from an earlier style does not remain.
            if (style.Bold)
            {
                runProperties.Bold = new Bold();
            }
            else if (runProperties.Descendants<Bold>().Any())
            {
                runProperties.Bold.Remove();
            }

            if (style.Underline)
            {
                runProperties.Underline = new Underline { Val = UnderlineValues.Single };
            }
            else if (runProperties.Descendants<Underline>().Any())
            {
                runProperties.Underline.Remove();
            }

            if (style.Italic)
            {
                runProperties.Italic = new Italic();
            }
            else if (runProperties.Descendants<Italic>().Any())
            {
                runProperties.Italic.Remove();
            }

            if (style.Color != null)
            {
                runProperties.Color = new Color { Val = style.Color };
            }
            else if (runProperties.Descendants<Color>().Any())
            {
                runProperties.Color.Remove();
            }

            if (style.FontSize != null)
            {
                // Open XML font sizes are in half-points, so a style size of 11 is written as 22,
                // for both the regular and the complex-script size.
                runProperties.FontSize = new FontSize { Val = (style.FontSize * 2).ToString() };
                runProperties.FontSizeComplexScript = new FontSizeComplexScript { Val = (style.FontSize * 2).ToString() };
            }
            else if (runProperties.Descendants<FontSize>().Any())
            {
                runProperties.FontSize.Remove();
                if (runProperties.FontSizeComplexScript != null)
                {
                    runProperties.FontSizeComplexScript.Remove();
                }
            }

            if (style.Font != null)
            {
                runProperties.RunFonts = new RunFonts { Ascii = style.Font, HighAnsi = style.Font, ComplexScript = style.Font };
            }
            else if (runProperties.Descendants<RunFonts>().Any())
            {
                runProperties.RunFonts.Remove();
            }
        }

        private void SetContentControlParagraphStyle(Style style, ParagraphProperties paragraphProperties)
        {
            if (style.ParagraphStyle.Justification != null)
            {
                // Enum.Parse matches the justification name case-sensitively and throws for a name
                // that is not a JustificationValues member.
                paragraphProperties.Justification = new Justification { Val = (JustificationValues)Enum.Parse(typeof(JustificationValues), style.ParagraphStyle.Justification) };
            }
            if (style.ParagraphStyle.LeftIndentation != null)
            {
                // Converting cm to dxa, which is how OpenXML represents left and right indentation;
                // the attribute takes whole twips only
                var indentation = (Math.Round(style.ParagraphStyle.LeftIndentation.Value * (double)CmConverter)).ToString(CultureInfo.InvariantCulture);
                // The new Indentation replaces any existing one, so the paragraph's other
                // indentation attributes are dropped; 2 cm becomes 1134.
                paragraphProperties.Indentation = new Indentation { Left = indentation };
            }
        }

        private void MoveContentControlToNewParagraph(SdtElement contentControl)
        {
            var parent = contentControl.Parent;
            // Paragraph properties are excluded so that index counts only content siblings.
            var elements = parent.ChildElements.Where(x => !(x is ParagraphProperties)).ToList();
            var index = elements.IndexOf(contentControl);

            // When the control is the first content child, the existing paragraph keeps it.
            // Otherwise a new paragraph after the parent receives it, and the earlier siblings
            // stay behind.
            var insertBefore = (index == 0) ? parent : parent.InsertAfterSelf(new Paragraph());
            var insertAfter = insertBefore.InsertAfterSelf(new Paragraph());

            // Example: children [pPr, runA, sdt, runB] give index 1. runA stays in the original
            // paragraph, sdt moves to a new paragraph, and runB moves to the one after that;
            // neither new paragraph has the original paragraph properties.
            for (var i = index + 1; i < elements.Count; i++)
            {
                elements[i].Remove();
                insertAfter.AppendChild(elements[i]);
            }

            contentControl.Remove();
            insertBefore.AppendChild(contentControl);
        }
    }
}
