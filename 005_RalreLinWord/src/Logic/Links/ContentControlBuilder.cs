/*
 * Wraps the document text of each link part in an inline content control inside a Word paragraph.
 * A call first splits the runs around the link's start and end texts. It then collects the
 * paragraph children spanning them and builds an SdtRun from trimmed copies of those children,
 * tagged with the part's type, id and formatting. The control is inserted after the first
 * collected child, which keeps only the text before the link; the other children lose their texts,
 * and a new run after the control carries the text after the link. The list overload handles parts
 * from last to first.
 */
using System.Collections.Generic;
using System.Linq;
using RalreLin.Common.Links;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Utils;
using RalreLin.Common.Extensions;

namespace RalreLin.Word.Logic.Links
{
    public class ContentControlBuilder : IContentControlBuilder, IRalreLinSublogic
    {
        /// <summary>
        /// Used only to read the Word version when deciding whether to hide the control's bounding
        /// box.
        /// </summary>
        private readonly IApplication _wordApplication;

        public ContentControlBuilder(IApplication wordApplication)
        {
            _wordApplication = wordApplication;
        }

        /// <summary>
        /// Edits the paragraph in place. TextRange positions count from the start of the whole
        /// document text, so subtracting a Text's StartPositionInDocumentText gives an index inside
        /// that Text.
        /// </summary>
        public void PutIntoContentControl(LinkPart linkPart)
        {
            // The steps below take the start text for the first text of its run and the end text
            // for the last, so a run they share with tabs, breaks or other texts is split first.
            IsolateText(linkPart.TextRange.StartText.OpenXmlText);
            IsolateText(linkPart.TextRange.EndText.OpenXmlText);

            var runs = GetElements(linkPart.TextRange.StartText.OpenXmlText, linkPart.TextRange.EndText.OpenXmlText);
            // A hyperlink in the middle of a range that starts and ends in plain runs leaves the
            // range unwrapped, but the run splits made above stay in the document.
            if (runs.Any(r => r is Hyperlink) && runs.First() is not Hyperlink && runs.Last() is not Hyperlink)
            {
                return;
            }
            
            var sdtRun = CreateLinkContentControl(linkPart, runs);
            // The control goes right after the first element, which is later cut down to the text
            // before the link.
            runs.First().InsertAfterSelf(sdtRun);

            if (!runs.Any(r => r is Hyperlink))
            {
                // This finds the copy of the first element's formatting that was placed in
                // SdtProperties, so the trailing run looks like the link's first run.
                var runProperties = sdtRun.Descendants<RunProperties>().FirstOrDefault();
                var textAfterRun = CreateTextAfterLinkContentControl(linkPart, runProperties);
                sdtRun.InsertAfterSelf(textAfterRun);
            }

            StylizeRuns(sdtRun, linkPart.Type);

            // A leading hyperlink keeps its text as it is; a plain first run is cut to the text
            // before the link.
            if (runs.First() is not Hyperlink)
            {
                EditTextBeforeLinkContentControl(linkPart, runs[0].Descendants<Text>().First());
            }

            // This must come last, because the cuts and the trailing run above read the start and
            // end Text elements that this step strips from their runs.
            RemoveTextsExceptFirst(runs);
        }

        public void PutIntoContentControl(List<LinkPart> linkParts)
        {
            // Going from the last part to the first means each call cuts a shared Text only at or
            // after its own start. The text before it, which earlier parts measure from, is still
            // whole when their turn comes.
            for (var i = linkParts.Count - 1; i >= 0; i--)
            {
                PutIntoContentControl(linkParts[i]);
            }
        }

        /// <summary>
        /// Gives the text a run of its own: what precedes and what follows it in its run moves into
        /// new runs with the same properties, placed just before and after that run.
        /// </summary>
        private void IsolateText(Text text)
        {
            if (text.Parent is not Run run)
            {
                return;
            }

            // For a run [rPr, tab, t1, br, t2] isolating t1 gives [rPr copy, tab], then [rPr, t1],
            // then [rPr copy, br, t2]. The run's own RunProperties is kept out of the moved
            // elements.
            var before = text.ElementsBefore().Where(e => e is not RunProperties).ToList();
            var after = text.ElementsAfter().ToList();
            foreach (var siblings in new[] { before, after }.Where(s => s.Count > 0))
            {
                var newRun = new Run();
                if (run.RunProperties != null)
                {
                    newRun.Append(run.RunProperties.CloneNode(true));
                }

                // Each element is detached first, since the SDK refuses to append an element that
                // still has a parent.
                siblings.ForEach(e => e.Remove());
                newRun.Append(siblings);
                // This is a reference check, which tells the two lists apart even when they hold
                // equal content.
                if (siblings == before)
                {
                    run.InsertBeforeSelf(newRun);
                }
                else
                {
                    run.InsertAfterSelf(newRun);
                }
            }
        }

        private void StylizeRuns(SdtRun sdtRun, LinkPartType linkType)
        {
            // Other link types keep the formatting copied from the source runs.
            if (linkType != LinkPartType.EditorialUnit && linkType != LinkPartType.DocumentReference)
            {
                return;
            }
            
            foreach (var run in sdtRun.GetFirstChild<SdtContentRun>().Elements<Run>())
            {
                run.Stylize();
            }
        }

        private void EditTextBeforeLinkContentControl(LinkPart linkPart, Text text)
        {
            text.Space = SpaceProcessingModeValues.Preserve;
            // This keeps the text before the link. With the text starting at document position 100
            // and the link at 104, "see art. 5 now" becomes "see ", and Preserve keeps its
            // trailing space.
            text.Text = text.Text.Substring(0,
                linkPart.TextRange.StartTextPosition - linkPart.TextRange.StartText.StartPositionInDocumentText);
        }

        private Run CreateTextAfterLinkContentControl(LinkPart linkPart, RunProperties runProperties)
        {
            var run = new Run();
            if (runProperties != null)
            {
                runProperties = runProperties.CloneNode(true) as RunProperties;
                if (runProperties != null)
                {
                    run.Append(runProperties);
                }
            }

            // This takes what follows the link in the end text; in the same example, with the link
            // ending at 110, this gives " now".
            var text = new Text
            {
                Space = SpaceProcessingModeValues.Preserve,
                Text = linkPart.TextRange.EndText.OpenXmlText.Text.Substring(linkPart.TextRange.EndTextPostion -
                                                                             linkPart.TextRange.EndText
                                                                                 .StartPositionInDocumentText)
            };

            run.Append(text);
            return run;
        }

        private void RemoveTextsExceptFirst(List<OpenXmlElement> runs)
        {
            // The first element keeps only its first Text, which holds the prefix. The other
            // elements lose their direct Text children but stay in the paragraph.
            var texts = runs[0].Descendants<Text>().ToList();
            for (var i = 0; i < runs.Count; i++)
            {
                if (i != 0)
                {
                    runs[i].RemoveAllChildren<Text>();
                }
                else
                {
                    for (var j = 1; j < texts.Count(); j++)
                    {
                        texts[j].Remove();
                    }
                }
            }
        }

        private SdtRun CreateLinkContentControl(LinkPart linkPart, List<OpenXmlElement> contentControlRuns)
        {
            var sdtRun = new SdtRun();

            // For a hyperlink this finds the properties of its first inner run.
            var runProperties = contentControlRuns.First().Descendants<RunProperties>().FirstOrDefault();

            var sdtProperties = CreateSdtProperties(linkPart, runProperties);
            var contentRun = CreateContentRun(contentControlRuns);

            EditTextInLinkContentControl(linkPart, contentRun);

            sdtRun.Append(sdtProperties);
            sdtRun.Append(contentRun);
            return sdtRun;
        }

        private SdtProperties CreateSdtProperties(LinkPart linkPart, RunProperties runProperties)
        {
            var sdtProperties = new SdtProperties();
            if (runProperties != null)
            {
                sdtProperties.AppendChild(runProperties.CloneNode(true));
            }

            var tag = new Tag
            {
                Val = CreateLinkTagWithUid(linkPart, runProperties)
            };

            sdtProperties.Append(tag);
            // Every type except Others also gets a TemporarySdt.
            if (linkPart.Type != LinkPartType.Others)
            {
                var temporarySdt = new TemporarySdt();
                sdtProperties.Append(temporarySdt);
            }

            //Wymagane żeby wyłączyć wyświetlanie ramki
            if (_wordApplication.Version >= (float)WordVersion.Word2013)
            {
                sdtProperties.HideBoundingBox();
            }

            return sdtProperties;
        }

        private SdtContentRun CreateContentRun(List<OpenXmlElement> contentControlRuns)
        {
            var contentRun = new SdtContentRun();
            foreach (var run in contentControlRuns)
            {
                // Only RunProperties and Text survive in each copy. Preserve keeps edge spaces of
                // the cut fragments from being dropped. The children are listed first, as each
                // Remove would end a lazy walk.
                var clonedRun = run.CloneNode(true);
                var elements = clonedRun.Elements().ToList();
                foreach (var element in elements)
                {
                    if (element is RunProperties)
                    {
                        continue;
                    }

                    if (element is Text)
                    {
                        element.SetAttribute(new OpenXmlAttribute("xml:space", "http://www.w3.org/XML/1998/namespace",
                            "preserve"));
                    }
                    else
                    {
                        element.Remove();
                    }
                }

                contentRun.Append(clonedRun);
            }

            return contentRun;
        }

        private void EditTextInLinkContentControl(LinkPart linkPart, SdtContentRun contentRun)
        {
            var texts = contentRun.Descendants<Text>().ToList();
            if (texts.Count == 0)
            {
                return;
            }

            var firstText = texts.First();
            var lastText = texts.Last();

            var textRange = linkPart.TextRange;
            // A start before the start text is moved up to that text's first character. This
            // writes back into linkPart.TextRange, so the later cut of the text before the link
            // sees the moved value.
            if (textRange.StartTextPosition < textRange.StartText.StartPositionInDocumentText)
            {
                textRange.StartTextPosition +=
                    textRange.StartText.StartPositionInDocumentText - textRange.StartTextPosition;
            }

            // In the example, taking the text from index 104 − 100 = 4 gives "art. 5 now".
            firstText.Text = firstText.Text.Substring(textRange.StartTextPosition -
                                                      textRange.StartText.StartPositionInDocumentText);

            // With one text both ends fall inside it, so it is cut to the link length, 110 − 104 =
            // 6 characters, giving "art. 5". A text that is already no longer than that stays as
            // it is.
            if (texts.Count == 1)
            {
                var newTextLenght = textRange.EndTextPostion - textRange.StartTextPosition;
                if (lastText.Text.Length > newTextLenght)
                {
                    lastText.Text = lastText.Text.Substring(0, newTextLenght);
                }
            }
            else
            {
                // Otherwise the last copy holds the end text, cut at the end offset inside it.
                lastText.Text = lastText.Text.Substring(0, textRange.EndTextPostion -
                                                           textRange.EndText.StartPositionInDocumentText);
            }
        }
        
        private List<OpenXmlElement> GetElements(Text firstText, Text lastText)
        {
            var elements = new List<OpenXmlElement>();

            // Descendants runs in document order with parents before children, so the first match
            // is the paragraph's child that holds the text, such as a run or a hyperlink.
            var descendantElements = firstText.Ascendant<Paragraph>()
                .Descendants();

            var firstTextParent =
                descendantElements.First(x => x.Descendants().Any(y => y
                    .Equals(firstText)));
            var lastTextParent =
                descendantElements.First(x => x.Descendants().Any(y => y
                    .Equals(lastText)));

            elements.Add(firstTextParent);
            // Walks siblings from the first holder to the last, which assumes the last holder
            // follows the first at the same level.
            while (!elements.Last().Equals(lastTextParent))
            {
                elements.Add(elements.Last().NextSibling());
            }

            return elements;
        }

        /// <summary>
        /// The serialized TagData becomes the Tag value and carries the part's type description,
        /// Guid, Index and the Base64 form of its formatting.
        /// </summary>
        private string CreateLinkTagWithUid(LinkPart linkPart, RunProperties runProperties)
        {
            var tagData = new TagData
            {
                Type = ContentControlType.Links,
                [TagDataKeys.LinkPartType] = linkPart.Type.GetDescription(),
                [TagDataKeys.Uid] = linkPart.Guid.ToString(),
                [TagDataKeys.Id] = linkPart.Index.ToString(),
                [TagDataKeys.TextStyle] = new DocumentLinkStyle(runProperties).SerializeBase64()
            };

            return tagData.ToString();
        }
    }
}
