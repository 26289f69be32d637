/*
 * Pairs one document link with a checked flag.
 */
namespace RalreLin.Common.Links;

public class AmbiguousDocumentLink
{
    public DocumentLink DocumentLink { get; set; }
    public bool IsChecked { get; set; }
}
