/*
 * Flattens a Word document body into one string and records, for each text element, its paragraph
 * index and its inclusive start and end positions. Smart tags are unwrapped first and breaks and
 * tabs become spaces. Text inside content controls, text boxes and alternate content is blanked to
 * spaces of equal length. Superscript runs are wrapped in <{X and X}> markers. Positions leave out
 * marker characters, so the final rewrites, which move spaces past closing markers and join
 * neighbouring superscripts, do not shift them.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Logic.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;

namespace RalreLin.Word.Utils
{
    public class TextBuilder
    {
        public List<DocumentText> TextInstances { get; private set; }

        private const char NonBreakingSpaceCode = (char)160;
        private const char BreakingSpaceCode = (char)32;

        public string GetDocumentContent(WordProcessingDocumentWrapper document)
        {
            TextInstances = new List<DocumentText>();
            var builder = new StringBuilder();
            // Starts at -1 so the first paragraph is number 0.
            int paragraphNumber = -1;

            IEnumerable<OpenXmlElement> elements;
            RemoveSmartTags(document);
            elements = document.Content.Body.Descendants();

            foreach (var element in elements)
            {
                if (element is Paragraph)
                    paragraphNumber++;
                else if ((element is Break || element is TabChar))
                {
                    if (!element.NextOrLastCharacterIsSpace())
                        builder.Append(BreakingSpaceCode);
                }
                else if (element is Text)
                {
                    if (element.IsInsideElementOfType(document, _ignoredOpenXmlElements))
                        builder.Append(new string(BreakingSpaceCode, ((Text)element).InnerText.Length));
                    else
                    { 
                        TextInstances.Add(new DocumentText
                        {
                            ParagraphNumber = paragraphNumber,
                            StartPositionInDocumentText = builder.Length - NumberOfSuperscriptSigns(builder.ToString()),
                            EndPositionInDocumentText = builder.Length - NumberOfSuperscriptSigns(builder.ToString()) + ((Text)element).InnerText.Length - 1,
                            OpenXmlText = element as Text
                        });

                        builder.Append(GetTextFromTextElement(element as Text));
                    }
                   
                }
            }

            // The replacement keeps the same length, so recorded positions stay valid.
            builder = builder.Replace(NonBreakingSpaceCode, BreakingSpaceCode);

            var text = builder.ToString();

            // Moves spaces out of superscripts one step per pass, so <{X2 X}> becomes <{X2X}>
            // followed by a space.
            while (text.Contains(" X}>"))
				text = text.Replace(" X}>", "X}> ");
			// Joins adjacent superscripts: <{X1X}><{X2X}> becomes <{X12X}>.
			while (text.Contains("X}><{X"))
				text = text.Replace("X}><{X", "");

            return text;
        }

        public static int NumberOfSuperscriptSigns(string text)
        {
            var length = text.Length;
            // Counts marker characters, three per marker, not markers: <{X2X}> gives 6.
            var lengthAfter = text.Replace("<{X", "").Replace("X}>", "").Length;
            return length - lengthAfter;
        }
        /// <summary>
        /// Text inside these containers is blanked and not recorded.
        /// </summary>
        private readonly Type[] _ignoredOpenXmlElements = { typeof(SdtContentRun), typeof(SdtBlock), typeof(TextBoxContent), typeof(AlternateContent) };


		private void RemoveSmartTags(WordProcessingDocumentWrapper document)
        {
            // The smart tags are listed before editing so that removing nodes does not disturb the
            // query. Each r inside a smart tag is copied as a Run next to the tag's previous
            // sibling, and then the tag is removed.
            var smartTags = document.Content.Body.Descendants<OpenXmlUnknownElement>().Where(e => e.LocalName == "smartTag").ToList();
            foreach (var smartTag in smartTags)
            {
                if (smartTag != null)
                {
                    var runs = smartTag.Descendants<OpenXmlUnknownElement>().Where(e => e.LocalName == "r").ToList();
                    foreach (var run in runs)
                    {
                        var newRun = new Run(run.OuterXml);
                        var previousSibling = smartTag.PreviousSibling();
                        smartTag.Parent.InsertAfter(newRun, previousSibling);
                    }
                    smartTag.Remove();
                }
            }
        }

        private string GetTextFromTextElement(Text element)
        {
            var text = "";

            // Handle superscript.
            var run = element.Parent as Run;
            var verticalAlignment = run.RunProperties?.VerticalTextAlignment;
            var isSuperscript = verticalAlignment != null && (string)verticalAlignment.Val == "superscript";
            if (isSuperscript)
                text += "<{X";

            text += element.InnerText;

            // Handle superscript.
            if (isSuperscript)
                text += "X}>";

            // A newline ends each paragraph's last text, and it counts toward later positions.
            if (element.IsLastInParagraph())
                text += "\n";

            return text;
        }
	}
}
