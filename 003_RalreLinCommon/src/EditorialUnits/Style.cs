/*
 * Character formatting (bold, underline, italic, color, optional font size, font name) plus
 * paragraph settings, all with private setters.
 */
namespace RalreLin.Common.EditorialUnits;

public class Style
{
    public bool Bold { get; private set; }
    public bool Underline { get; private set; }
    public bool Italic { get; private set; }
    public string Color { get; private set; }
    public float? FontSize { get; private set; }
    public string Font { get; private set; }
    public ParagraphStyle ParagraphStyle { get; private set; }
}
