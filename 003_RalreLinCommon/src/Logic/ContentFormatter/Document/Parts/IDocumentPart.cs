using System.Collections.Generic;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter.Document.Parts
{
    /// <summary>
    /// A node of a parsed document: it holds child parts and yields the building blocks that are
    /// written into Word.
    /// </summary>
    public interface IDocumentPart
    {
        string Id { get; set; }

        void AddPart(IDocumentPart part);

        void AddPartFirst(IDocumentPart part);

        List<IDocumentPart> GetParts();

        IDocumentPart GetElementById(string id);

        IEnumerable<BuildingBlock> GetBuildingBlocks();
    }
}
