/*
 * Defines blocks that stay whole when a document is flattened into blocks: each reports only
 * itself and exposes its children separately.
 */
using System.Collections.Generic;

namespace RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks
{
    public class ComplexBuildingBlock : BuildingBlock
    {
        public override IEnumerable<BuildingBlock> GetBuildingBlocks()
        {
            // A parent flattening its children gets this one block, not the blocks inside it.
            return new List<BuildingBlock> { this };
        }

        public IEnumerable<BuildingBlock> GetInternalBuildingBlocks()
        {
            return base.GetBuildingBlocks();
        }
    }

    public class Table : ComplexBuildingBlock
    {
    }

    public class TableCell : ComplexBuildingBlock
    {
        /// <summary>
        /// Taken from the colspan attribute, so 0 means no colspan and is treated as one slot.
        /// </summary>
        public int ColumnSpan { get; set; }
        public bool VerticalMerge { get; set; }
        public bool FirstCellInMerge { get; set; }
    }
}
