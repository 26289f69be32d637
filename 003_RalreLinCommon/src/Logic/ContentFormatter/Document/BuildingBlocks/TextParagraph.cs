/*
 * A paragraph building block that holds an ordered list of text runs and paragraph-level
 * attributes. When content is added, its runs are merged with the paragraph's attributes.
 */
using System.Collections.Generic;

namespace RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks
{
    public class TextParagraph : BuildingBlock
    {
        public List<TextRun> TextRuns { set; get; }

        public TextAttributes TextAttributes { set; get; }

        public bool Separator { set; get; }

        public int Indent { set; get; }

        /// <summary>
        /// Indent starts at 0 in every constructor.
        /// </summary>
        public TextParagraph(bool separator = false)
        {
            TextAttributes = TextAttributes.Default;
            TextRuns = new List<TextRun>();
            Separator = separator;
        }

        /// <summary>
        /// This constructor leaves Separator false. A null textAttributes makes AddContent and
        /// AddLineBreak use null attributes.
        /// </summary>
        public TextParagraph(TextAttributes textAttributes)
        {
            TextAttributes = textAttributes;
            TextRuns = new List<TextRun>();
        }

        public TextParagraph(TextAttributes attributes, Content content)
        {
            TextRuns = new List<TextRun>();
            TextAttributes = attributes;
            AddContent(content);
        }

        public void AddRun(TextRun textRun)
        {
            TextRuns.Add(textRun);
        }

        public void AddLineBreak()
        {
            // The line-break run shares the paragraph's TextAttributes object itself, so later
            // changes to either affect both.
            TextRuns.Add(new TextRun { TextAttributes = TextAttributes, LineBreak = true });
        }

        /// <summary>
        /// Changes each run's attributes object in place. For non-private runs, Bold becomes the OR
        /// of paragraph and run, Center, Justify and SmallFont are copied from the paragraph, and
        /// Superscript is kept. For example, a paragraph with Center true and Bold false, given a
        /// run with Bold and Superscript true, leaves the run bold, superscript and centred.
        /// Private runs are added unchanged.
        /// </summary>
        public void AddContent(Content content)
        {
            foreach (TextRun textRun in content.Runs)
            {
                if (textRun.TextAttributes.Private == false)
                {
                    textRun.TextAttributes.Bold = TextAttributes.Bold || textRun.TextAttributes.Bold;
                    textRun.TextAttributes.Center = TextAttributes.Center;
                    textRun.TextAttributes.Justify = TextAttributes.Justify;
                    textRun.TextAttributes.SmallFont = TextAttributes.SmallFont;
                }
                TextRuns.Add(textRun);
            }
        }

        /// <summary>
        /// A paragraph is a leaf, so it returns itself as its only block.
        /// </summary>
        public override IEnumerable<BuildingBlock> GetBuildingBlocks()
        {
            return new List<BuildingBlock> { this };
        }
    }
}
