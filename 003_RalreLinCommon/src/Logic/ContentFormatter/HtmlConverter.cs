/*
 * Turns a tree of building blocks into the links pane's preview text. Collect walks the tree
 * depth-first and flattens complex blocks into the paragraphs they contain. ConvertParagraph
 * renders each paragraph's runs as a single line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter
{
    public class HtmlConverter : IHtmlConverter
    {
        /// <summary>
        /// Blank paragraphs are dropped; table cells are written one after another on their own
        /// lines. Text keeps its characters, only &lt; and &gt; become spaces, since the preview
        /// reads them as tags.
        /// </summary>
        public string Convert(IEnumerable<BuildingBlock> buildingBlocks)
        {
            var lines = new List<string>();
            Collect(buildingBlocks, lines);
            return string.Join(Environment.NewLine, lines);
        }

        private static void Collect(IEnumerable<BuildingBlock> buildingBlocks, List<string> lines)
        {
            foreach (var block in buildingBlocks)
            {
                // Blocks that are neither paragraphs nor complex blocks add nothing to the text.
                if (block is TextParagraph paragraph)
                {
                    var line = ConvertParagraph(paragraph);
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        lines.Add(line);
                    }
                }
                else if (block is ComplexBuildingBlock complex)
                {
                    Collect(complex.GetInternalBuildingBlocks(), lines);
                }
            }
        }

        private static string ConvertParagraph(TextParagraph paragraph)
        {
            var builder = new StringBuilder();

            foreach (var run in paragraph.TextRuns)
            {
                // A line break inside a paragraph becomes a space, so the paragraph stays on one
                // preview line.
                if (run.LineBreak)
                {
                    builder.Append(' ');
                    continue;
                }

                // Angle brackets are blanked before any tag is added, so only the converter's own
                // tags reach the preview. For example, "a<b" becomes "a b".
                var text = (run.Text ?? string.Empty).Replace('<', ' ').Replace('>', ' ');
                // Superscript wins over bold. A bold run of only spaces stays untagged, so no
                // empty <b> pair is written.
                if (run.TextAttributes.Superscript)
                    text = "<sup>" + text + "</sup>";
                else if (run.TextAttributes.Bold && text.Trim().Length > 0)
                    text = "<b>" + text + "</b>";

                builder.Append(text);
            }

            // Trimming drops spaces left at either end, including those that came from line
            // breaks.
            return builder.ToString().Trim();
        }
    }
}
