/*
 * Paragraph settings: an optional left indentation and a justification string, both set privately.
 */
namespace RalreLin.Common.EditorialUnits;

public class ParagraphStyle
{
    public float? LeftIndentation { get; private set; }
    public string Justification { get; private set; }
}
