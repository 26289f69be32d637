using System.Collections.Generic;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter
{
    public interface IHtmlConverter
    {
        /// <summary>
        /// Writes building blocks as preview text: one line a paragraph, bold runs in &lt;b&gt;
        /// and superscript runs in &lt;sup&gt;, the tags the links pane renders.
        /// </summary>
        string Convert(IEnumerable<BuildingBlock> buildingBlocks);
    }
}
