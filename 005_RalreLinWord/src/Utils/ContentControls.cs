using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Enums;
using System.Collections.Generic;
using System.Linq;

namespace RalreLin.Word.Utils
{
    /// <summary>
    /// Reads and edits RalreLin content controls through Open XML, and checks their tags through
    /// NetOffice. A control's type is given by the prefix of its tag.
    /// </summary>
    public class ContentControls
    {
        public string GetTagName(SdtElement sdtElement, ContentControlType type)
        {
            string tag = GetTag(sdtElement);

            // Assumes the tag starts with the prefix for the type, because the prefix length is
            // cut off without checking. Returns null when the control has no tag.
            return tag?.Substring(TagData.GetTagNamePrefix(type).Length);
        }

        /// <summary>
        /// Check if content control element is of specified RalreLin type.
        /// </summary>
        public bool IsOfType(SdtElement sdtElement, ContentControlType type)
        {
            string tag = GetTag(sdtElement);

            return IsOfType(tag, type);
        }

        /// <summary>
        /// Check if content control element is of specified RalreLin type.
        /// </summary>
        public bool IsOfType(NetOffice.WordApi.ContentControl contentControl, ContentControlType type)
        {
            string tag = GetTag(contentControl);

            return IsOfType(tag, type);
        }

        /// <summary>
        /// Return tag of content control element.
        /// </summary>
        public string GetTag(SdtElement sdtElement)
        {
            var tagElement = sdtElement.SdtProperties.GetFirstChild<Tag>();

            // Null when the properties hold no Tag element.
            return tagElement?.Val.Value;
        }

        /// <summary>
        /// Return tag of content control element.
        /// </summary>
        public string GetTag(NetOffice.WordApi.ContentControl contentControl)
        {
            return contentControl.Tag;
        }

        public string GetElementTagParameter(SdtElement element, string parameterName)
        {
            if (element == null)
                return null;

            // Returns null when the tag does not parse as TagData.
            if (!TagData.TryParse(GetTag(element), out TagData tag))
                return null;

            return tag[parameterName];
        }

        /// <summary>
        /// Get value stored inside content control.
        /// </summary>
        /// <param name="sdtElement">Content control element.</param>
        public string GetInnerText(SdtElement sdtElement)
        {
            // A control holding any drawing counts as empty, even if it also holds text.
            if (sdtElement.Descendants<Drawing>().Any())
                return string.Empty;

            // All text pieces are joined with no separator, so paragraph and run breaks leave no
            // space in the result.
            return string.Join(string.Empty, sdtElement.Descendants<Text>().Select(x => x.InnerText));
        }

        /// <summary>
        /// Returns content control with specified tag.
        /// </summary>
        /// <param name="document">Document that will be searched trough</param>
        /// <param name="tag">SDT Tag</param>
        public SdtElement GetContentControl(WordProcessingDocumentWrapper document, string tag)
        {
            // The tag is matched on each control's own properties, so an outer control that holds a
            // matching nested control is not taken for it.
            return document.Content.Body.Descendants<SdtElement>().FirstOrDefault(x => GetTag(x) == tag);
        }

        public IEnumerable<SdtElement> GetContentControlsFromBody(WordProcessingDocumentWrapper document, ContentControlType type)
        {
            return document.Content.Body.Descendants<SdtElement>().Where(x => IsOfType(x, type));
        }

        /// <summary>
        /// Returns all content controls from document including headers and footers
        /// </summary>
        public IEnumerable<SdtElement> GetContentControlsFromDocument(WordProcessingDocumentWrapper document, ContentControlType type)
        {
            // Result order is body, then headers, then footers. Header and footer controls are
            // filtered here because those helpers return every control.
            var ret = new List<SdtElement>();

            var fromBody = GetContentControlsFromBody(document, type);
            if(fromBody != null)
                ret.AddRange(fromBody);

            // Null when the document has no header references.
            var fromHeaders = GetContentControlsFromHeaders(document);
            if(fromHeaders != null)
                ret.AddRange(fromHeaders.Where(x => IsOfType(x, type)));

            var fromFooters = GetContentControlsFromFooters(document);
            if(fromFooters != null)
                ret.AddRange(fromFooters.Where(x => IsOfType(x, type)));

            return ret;
        }

        public DocumentPartType GetContentControlLocation(SdtElement control)
        {
            // The root of the control's part tells the location, however deep the control sits,
            // such as inside a table cell or another control.
            DocumentPartType primaryLocation = DocumentPartType.Body;

            var root = control.Ancestors().LastOrDefault();

            if (root is Header)
                primaryLocation = DocumentPartType.Header;
            else if (root is Footer)
                primaryLocation = DocumentPartType.Footer;

            return primaryLocation;
        }

        /// <summary>
        /// Directly sets new text for element.
        /// </summary>
        public void SetContentControlText(SdtElement control, string newText)
        {
            // Only the first text element is replaced; any other text elements in the control keep
            // their text.
            var textElement = control.Descendants<Text>().FirstOrDefault();
            if (textElement == null)
                return;

            textElement.Text = newText;
        }

        /// <summary>
        /// Directly sets new tag for element.
        /// </summary>
        public void SetContentControlTag(SdtElement control, string newTag)
        {
            var tagElement = control.SdtProperties?.GetFirstChild<Tag>();
            if (tagElement == null)
            {
                tagElement = new Tag() { Val = newTag };

                var sdtProps = control.SdtProperties;
                if (sdtProps != null)
                    sdtProps.AppendChild(tagElement);
                else
                {
                    sdtProps = new SdtProperties();
                    sdtProps.AppendChild(tagElement);
                    control.AppendChild(sdtProps);
                }
            }

            // Also covers the new element, whose value was already set at creation.
            tagElement.Val = newTag;
        }

        /// <summary>
        /// Directly sets new tag parameter of contentControlData on sdt properties element.
        /// </summary>
        public void SetContentControlParameterTag(SdtElement element, string parameterName, string value)
        {
            // A tag that cannot be parsed leaves the control unchanged.
            if(!TagData.TryParse(GetTag(element), out TagData tag))
                return;

            tag[parameterName] = value;
            SetContentControlTag(element, tag.ToString());
        }

        /// <summary>
        /// Returns ParagraphProperties for specified SdtElement.
        /// Will set properties for parent element if needed.
        /// </summary>
        public ParagraphProperties GetContentControlParagraphProperties(SdtElement contentControl)
        {
            if (contentControl.Parent is Paragraph)
            {
                // Paragraph properties must be the first child of a paragraph, hence index 0 when
                // none exist.
                return contentControl.Parent.Descendants<ParagraphProperties>().FirstOrDefault() ?? contentControl.Parent.InsertAt(new ParagraphProperties(), 0);
            }

            // dynamic lets one variable hold either a run or a block content element for the
            // InsertAt below. First throws when the control has neither.
            dynamic sdtContent = contentControl.Descendants<SdtContentRun>().FirstOrDefault();
            if (sdtContent == null)
            {
                sdtContent = contentControl.Descendants<SdtContentBlock>().First();
            }

            return contentControl.Descendants<ParagraphProperties>().FirstOrDefault() ??
                sdtContent.InsertAt(new ParagraphProperties(), 0);
        }

        public RunProperties GetContentControlRunProperties(SdtElement contentControl)
        {
            // Throws when the control has no run. Run properties must be the first child of the
            // run, hence index 0.
            var contentControlRun = contentControl.Descendants<Run>().First();
            return contentControlRun.Descendants<RunProperties>().FirstOrDefault() ??
                contentControlRun.InsertAt(new RunProperties(), 0);
        }

        private IEnumerable<SdtElement> GetContentControlsFromHeaders(WordProcessingDocumentWrapper document)
        {
            var ret = new List<SdtElement>();
            var mainPart = document.WordProcessingDocument.MainDocumentPart;
            var mainDocument = mainPart.Document;

            if (!mainDocument.Descendants<HeaderReference>().Any())
                return null;

            // Each reference is read separately, so a part referenced by several sections
            // contributes its controls once per reference.
            foreach (var headerReference in mainDocument.Descendants<HeaderReference>())
            {
                var id = headerReference.Id.Value;
                var headerPart = (HeaderPart)mainPart.GetPartById(id);

                ret.AddRange(headerPart.Header.Descendants<SdtElement>());
            }

            return ret;
        }

        private IEnumerable<SdtElement> GetContentControlsFromFooters(WordProcessingDocumentWrapper document)
        {
            var ret = new List<SdtElement>();
            var mainPart = document.WordProcessingDocument.MainDocumentPart;
            var mainDocument = mainPart.Document;

            if (!mainDocument.Descendants<FooterReference>().Any())
                return null;

            foreach (var footerReference in mainDocument.Descendants<FooterReference>())
            {
                var id = footerReference.Id.Value;
                var footerPart = (FooterPart)mainPart.GetPartById(id);

                ret.AddRange(footerPart.Footer.Descendants<SdtElement>());
            }

            return ret;
        }

        private bool IsOfType(string tag, ContentControlType type)
        {
            var prefix = TagData.GetTagNamePrefix(type);

            if (string.IsNullOrEmpty(tag))
                return false;

            // Case-sensitive prefix match; a null or empty tag never matches any type.
            return tag.Length >= prefix.Length && tag.Substring(0, prefix.Length) == prefix;
        }
    }
}
