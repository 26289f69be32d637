/*
 * A row block that adds nothing beyond ComplexBuildingBlock.
 */
namespace RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks
{
    public class TableRow : ComplexBuildingBlock
    {
        public TableRow()
        {
        }
    }
}
