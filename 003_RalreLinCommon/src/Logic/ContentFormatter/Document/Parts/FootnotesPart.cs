/*
 * Collects footnotes separately from child parts and emits, in insertion order, the blocks inside
 * each footnote, so the footnote wrapper itself never appears in the output. Parts added through
 * AddPart are not emitted, because the base flattening is not called.
 */
using System.Collections.Generic;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter.Document.Parts
{
    internal class FootnotesPart : DocumentPartBase
    {
        /// <summary>
        /// Footnotes go here, not into the child list, so GetElementById does not search them.
        /// </summary>
        private readonly List<ComplexBuildingBlock> _foonotes;

        public FootnotesPart()
        {
            _foonotes = new List<ComplexBuildingBlock>();
        }

        public void AddFootnote(ComplexBuildingBlock footnote)
        {
            _foonotes.Add(footnote);
        }

        public override IEnumerable<BuildingBlock> GetBuildingBlocks()
        {
            var result = new List<BuildingBlock>();

            if (_foonotes.Count > 0)
                foreach (var footnote in _foonotes)
                    result.AddRange(footnote.GetInternalBuildingBlocks());

            return result;
        }
    }
}
