namespace RalreLin.Common.EditorialUnits;

/// <summary>
/// How EditorialUnit.GenerateUnit writes the number: not at all, 1, I, a or A.
/// </summary>
public enum NumberingType
{
    None,
    Arabic,
    Roman,
    LowerLetters,
    UpperLetters
}
