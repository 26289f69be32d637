namespace RalreLin.Common.Logic.ContentFormatter.Document.Parts
{
    /// <summary>
    /// Decides how an EditorialUnit part lays out its label and content.
    /// </summary>
    public enum EditorialUnitType
    {
        Article,
        Paragraph,
        HigherOrder,
        LowerOrder
    }
}
