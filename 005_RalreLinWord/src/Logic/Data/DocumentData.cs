/*
 * Holds the plain data types that the linguistic-error, autonumbering and link logic share.
 * DocumentText maps one Open XML Text element to character offsets in the flattened document
 * strings. DocumentTextRange picks the texts that cover a pair of those offsets. LinguisticError
 * sorts by paragraph and then by start position. Only a few members do real work: building a
 * range, regenerating a content control's text, rewriting a tag's uid, and comparing errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.Links;
using RalreLin.Common.LinguisticErrors;
using RalreLin.Word.Enums;
using RalreLin.Word.Keys;
using RalreLin.Word.Utils;

namespace RalreLin.Word.Logic.Data
{
    /// <summary>
    /// A span of flattened document text given by two offsets, together with the DocumentText
    /// pieces in which that span starts and ends.
    /// </summary>
    public class DocumentTextRange
    {
        public DocumentText StartText { get; set; }
        public DocumentText EndText { get; set; }
        public int StartTextPosition { get; set; }
        public int EndTextPostion { get; set; }

        /// <summary>
        /// One loop walks the list from both ends. startText becomes the first text whose end
        /// offset is at or after startPos, and endText the last text that starts before endPos.
        /// Either stays null when nothing matches, for example with an empty list. Take texts
        /// [0,5), [5,10) and [10,15) with startPos 7 and endPos 10: both picks are the middle text.
        /// With startPos 5, the first text is chosen, because its end 5 is not less than 5.
        /// </summary>
        public static DocumentTextRange CreateFromTexts(List<DocumentText> textInstances, int startPos, int endPos)
        {
            DocumentText startText = null;
            DocumentText endText = null;
            
            for (var i = 0; i < textInstances.Count; i++)
            {
                var ascDocText = textInstances[i];
                var descDocText = textInstances[textInstances.Count - 1 - i];

                if (ascDocText.EndPositionInDocumentText >= startPos && startText == null)
                {
                    startText = ascDocText;
                }

                if (descDocText.StartPositionInDocumentText < endPos && endText == null)
                {
                    endText = descDocText;
                }
            }

            return new DocumentTextRange() {StartText = startText, StartTextPosition = startPos, EndText = endText, EndTextPostion = endPos};
        }
    }
    
    public class Attachment
    {
        public string Id { get; set; }
        public string DataId { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }

        public Attachment()
        {
            // Each instance gets a fresh GUID in braced form, upper-cased, and keeps it until the
            // setter overwrites it.
            Id = Guid.NewGuid().ToString("B").ToUpper();
        }
    }

    public class AttachmentData
    {
        public byte[] Data { get; set; }
    }

    public class ContentControl
    {
        public string TagName { get; set; }
        public string Text { get; set; }
        public DocumentPartType Location { get; set; }
    }

    public class AutonumberingTreeNode
    {
        public int CurrentLevel { get; set; }
        public int Index { get; set; }
        public List<AutonumberingTreeNode> Children { get; set; }
        public string Id { get; set; }
        public SdtElement ContentControlElement { get; set; }

        public AutonumberingTreeNode()
        {
        }

        public AutonumberingTreeNode(int currentLevel, int index, List<AutonumberingTreeNode> children, string id,
            SdtElement contentControlElement)
        {
            CurrentLevel = currentLevel;
            Index = index;
            Children = children;
            Id = id;
            ContentControlElement = contentControlElement;
        }

        /// <summary>
        /// Asks the unit to build the text for this node's Index, then writes it into
        /// ContentControlElement. The element must be set before this call.
        /// </summary>
        public void UpdateContentControlText(EditorialUnit unit)
        {
            // change content control text
            var text = unit.GenerateUnit(this.Index);
            var contentControls = new ContentControls();
            contentControls.SetContentControlText(this.ContentControlElement, text);
        }
        
        /// <summary>
        /// Uses the first Tag under the content control, so the element needs at least one. When
        /// the tag value does not parse as TagData, nothing changes. Otherwise the Uid key is set
        /// and the whole tag value is serialized back.
        /// </summary>
        public void SetUid(int value)
        {
            var tag = ContentControlElement.Descendants<Tag>()
                .First();
            if (!TagData.TryParse(tag.Val, out var tagData))
                return;
            tagData[TagDataKeys.Uid] = value
                .ToString();
            tag.Val = tagData
                .ToString();
        }
    }

    public class IgnoredLinguisticError
    {
        public string BookmarkName { get; set; }
        public string Phrase { get; set; }
    }

    /// <summary>
    /// Linguistic error data.
    /// </summary>
    public class LinguisticError : IComparable<LinguisticError>
    {
        /// <summary>
        /// Word with rule.
        /// </summary>
        public LinguisticErrorsDictionaryWord DictionaryWord { get; set; }

        /// <summary>
        /// Error phrase.
        /// </summary>
        public string ErrorPhrase { get; set; }

        /// <summary>
        /// Context before error phrase.
        /// </summary>
        public string ContextBefore { get; set; }

        /// <summary>
        /// Suggestion for error phrase.
        /// </summary>
        public string Suggestion { get; set; }

        /// <summary>
        /// Context after error phrase.
        /// </summary>
        public string ContextAfter { get; set; }

        /// <summary>
        /// Paragraph number.
        /// </summary>
        internal int ParagraphNumber { get; set; }

        /// <summary>
        /// Texts from paragraph with their start position.
        /// Positions are counted from the start of paragraph text.
        /// </summary>
        public List<Tuple<Text, int>> ParagraphTextsWithPositions { get; set; }

        /// <summary>
        /// Start position of error phrase. Counted from the paragraph start.
        /// </summary>
        public int ErrorStartPosition { get; set; }

        /// <summary>
        /// Orders errors by paragraph and then by start offset. For example, paragraph 2 at
        /// position 10 compared with paragraph 2 at position 4 gives 6, so the first one sorts
        /// later.
        /// </summary>
        public int CompareTo(LinguisticError other)
        {
            if (ParagraphNumber == other.ParagraphNumber)
            {
                return ErrorStartPosition - other.ErrorStartPosition;
            }

            return ParagraphNumber - other.ParagraphNumber;
        }
    }

    /// <summary>
    /// The start and end offsets are half-open and are filled from the current lengths of the plain
    /// and the formatted strings, so end equals start plus the text length in both. Ignored marks
    /// text that lies inside an ignore bookmark or a hyperlink.
    /// </summary>
    public class DocumentText
    {
        public int StartPositionInDocumentText { get; set; }
        public int EndPositionInDocumentText { get; set; }
        public int StartPositionInFormattedDocumentText { get; set; }
        public int EndPositionInFormattedDocumentText { get; set; }
        public bool Ignored { get; set; }
        public int ParagraphNumber { get; set; }
        public Text OpenXmlText { get; set; }
    }

    public class LinkPart
    {
        public LinkPartType Type { get; set; }
        public DocumentTextRange TextRange { get; set; }
        public Guid Guid { get; set; }
        public List<DocumentLink> Links { get; set; }
        public LinkSignature Signature { get; set; }
        public Match Match { get; set; }
        public string RawValue { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Formats the part as its type, a colon and its raw value.
        /// </summary>
        public override string ToString()
        {
            return $"{Type}: {RawValue}";
        }
    }
}
