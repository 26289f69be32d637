using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Common.Logic.ContentFormatter.Extensions;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    /// <summary>
    /// Base of every strategy: reads classes and turns inline markup into text runs.
    /// </summary>
    public abstract class GenericElementParserStrategy : IParseElementStrategy
    {
        /// <summary>
        /// Inline elements with these classes are menus or footnote bodies, not text.
        /// </summary>
        private static readonly string[] SkippedClasses = { "unit-menu__btn", "fn-cnt" };

        public abstract void ParseElement(XElement element, IDocumentPart parentPart);

        /// <summary>
        /// The class attribute, or an empty string when the element has none.
        /// </summary>
        protected string GetClass(XElement element)
        {
            return element.GetAttribute("class");
        }

        /// <summary>
        /// True when one of the element's space-separated classes equals className.
        /// </summary>
        protected bool HasClass(XElement element, string className)
        {
            return GetClass(element).Split(' ').Contains(className);
        }

        /// <summary>
        /// Null when the element has no child nodes at all. Otherwise the runs of its text, where
        /// b/strong give bold runs, sup superscript runs and br a line break; whitespace is
        /// collapsed to single spaces and dropped at the start. A trailing space stays, so a
        /// label such as "1) " keeps its distance from the text after it. Skipped markup gives no
        /// runs, so the result can be empty.
        /// </summary>
        protected Content ParseContent(XElement element)
        {
            if (!element.Nodes().Any())
            {
                return null;
            }

            var content = new Content();
            CollectRuns(element, content.Runs, false, false);
            content.Runs.RemoveAll(r => !r.LineBreak && string.IsNullOrEmpty(r.Text));

            var first = content.Runs.FirstOrDefault(r => !r.LineBreak);
            if (first != null)
            {
                first.Text = first.Text.TrimStart();
            }

            content.Runs.RemoveAll(r => !r.LineBreak && r.Text.Length == 0);
            return content;
        }

        protected IEnumerable<TextRun> CollectContentFromSubelement(XElement element)
        {
            var content = ParseContent(element);
            return content == null ? Enumerable.Empty<TextRun>() : content.Runs;
        }

        private void CollectRuns(XElement element, List<TextRun> runs, bool bold, bool superscript)
        {
            foreach (var node in element.Nodes())
            {
                if (node is XText text)
                {
                    var value = Regex.Replace(text.Value, @"\s+", " ", RegexOptions.None, System.TimeSpan.FromSeconds(1));
                    var run = new TextRun(value, superscript);
                    run.TextAttributes.Bold = bold;
                    runs.Add(run);
                    continue;
                }

                if (!(node is XElement child) || SkippedClasses.Any(c => HasClass(child, c)))
                {
                    continue;
                }

                switch (child.Name.LocalName)
                {
                    case "br":
                        runs.Add(new TextRun { LineBreak = true });
                        break;
                    case "b":
                    case "strong":
                        CollectRuns(child, runs, true, superscript);
                        break;
                    case "sup":
                        CollectRuns(child, runs, bold, true);
                        break;
                    default:
                        CollectRuns(child, runs, bold, superscript);
                        break;
                }
            }
        }
    }
}
