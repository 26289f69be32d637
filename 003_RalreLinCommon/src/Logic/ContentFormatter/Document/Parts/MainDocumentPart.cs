/*
 * Root container with no blocks of its own; its output is its children's blocks in order, from
 * DocumentPartBase.
 */
namespace RalreLin.Common.Logic.ContentFormatter.Document.Parts
{
    public class MainDocumentPart : DocumentPartBase
    {
    }
}
