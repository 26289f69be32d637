namespace RalreLin.Common.Links;

/// <summary>
/// Whether a link has a content control of its own or is its signature's control. The add-in's
/// parts name the two kinds by several names; each alias has its kind's value.
/// </summary>
public enum DocumentLinkType
{
    /// <summary>
    /// A reference to a unit of a document, in its own content control after the signature.
    /// </summary>
    Link = 0,
    Document = Link,
    Outgoing = Link,
    SignatureLegislation = Link,

    /// <summary>
    /// A reference to a whole document (a judgment, an act cited without units): the
    /// signature's content control is the link's.
    /// </summary>
    EditorialUnit = 1,
    Annexation = EditorialUnit,
    Valid = EditorialUnit
}

/// <summary>
/// The name one part of the add-in uses for DocumentLinkType.
/// </summary>
public static class LinkType
{
    public const DocumentLinkType Document = DocumentLinkType.Document;
}
