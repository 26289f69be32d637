/*
 * One piece of text, or a line break, with its own formatting attributes.
 */
namespace RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks
{
    public class TextRun
    {
        public TextAttributes TextAttributes { set; get; }

        public string Text { set; get; }

        public bool LineBreak { set; get; }

        public TextRun()
        {
            TextAttributes = TextAttributes.Default;
        }

        public TextRun(string content, bool superscript = false)
            : this()
        {
            Text = content;
            // The chained constructor assigns a fresh Default instance, so setting Superscript
            // here affects only this run.
            TextAttributes.Superscript = superscript;
        }
    }
}
