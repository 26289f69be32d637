using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RalreLin.Common.Links;

/// <summary>
/// A reference in the document to a document of the Lex database, or to a unit of it: what the
/// signature cites, which unit, and what the Lex API reported about it.
/// </summary>
public class Link
{
    /// <summary>
    /// Links found for one signature share the Id; Index tells them apart.
    /// </summary>
    public Guid Id { get; set; }

    public int Index { get; set; }

    public DocumentLinkType Type { get; set; }

    public LinkSignature Signature { get; set; }

    /// <summary>
    /// The unit referred to; all levels empty means the whole document.
    /// </summary>
    public LinkUnit Unit { get; set; } = new LinkUnit();

    /// <summary>
    /// The document's number in the Lex database.
    /// </summary>
    public string Nro { get; set; }

    public long Version { get; set; }

    /// <summary>
    /// Address of the document in the Lex web application.
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// The cited text for the links pane, with &lt;b&gt;, &lt;sup&gt; and &lt;validity-…&gt; tags.
    /// </summary>
    public string PreviewText { get; set; }

    /// <summary>
    /// The date the document was checked for; null means today.
    /// </summary>
    public DateTime? PointInTime { get; set; }

    public bool HasThesis { get; set; }

    public List<Thesis> Thesises { get; set; }

    public List<Change> Changes { get; set; }

    public JudgmentHeader JudgmentHeader { get; set; }

    public LinkMetadata Metadata { get; set; }

    /// <summary>
    /// The version checked is older than the one in force.
    /// </summary>
    public bool IsVersionArchive { get; set; }

    /// <summary>
    /// The version checked is not in force yet.
    /// </summary>
    public bool IsVersionPending { get; set; }

    /// <summary>
    /// The publication with the publications of its amendments, as cited in a text.
    /// </summary>
    public string FormattedChanges { get; set; }

    /// <summary>
    /// The publication followed by "z późn. zm." when it has amendments.
    /// </summary>
    public string ShortQuote { get; set; }

    public bool Incorrect { get; set; }

    public string ErrorMessage { get; set; }

    public void SetError(string message)
    {
        Incorrect = true;
        ErrorMessage = message;
    }

    /// <summary>
    /// A copy with its own unit and list of changes, sharing the signature and the content
    /// control with this link. Hyphens in the unit become "-".
    /// </summary>
    internal Link CloneLink()
    {
        var clone = (Link)MemberwiseClone();
        clone.Unit = Unit == null ? new LinkUnit() : new LinkUnit(Unit);
        clone.Changes = Changes?.ToList();
        return clone;
    }

    /// <summary>
    /// The unit, e.g. "art. 5 ust. 2"; for a whole document its signature.
    /// </summary>
    public override string ToString()
    {
        var unit = Unit?.ToString();
        return string.IsNullOrEmpty(unit) ? Signature?.ToString() ?? string.Empty : unit;
    }
}
