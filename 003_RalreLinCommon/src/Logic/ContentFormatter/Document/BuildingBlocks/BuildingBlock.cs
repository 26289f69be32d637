/*
 * Base type for every block that GetBuildingBlocks returns; it inherits child handling from
 * DocumentPartBase unchanged.
 */
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks
{
    public class BuildingBlock : DocumentPartBase
    {
    }
}
