using System;
using System.Xml.Serialization;
using RalreLin.Common.Extensions;

namespace RalreLin.Common.Links;

/// <summary>
/// A thesis of a judgment: its XHTML content and its validity.
/// </summary>
public class Thesis
{
    public Thesis()
    {
    }

    /// <summary>
    /// An unknown or missing validity reads as Unknown.
    /// </summary>
    public Thesis(string content, string validity)
    {
        Content = content;
        Validity = Enum.TryParse(validity, true, out ObjectValidityType type) ? type : ObjectValidityType.Unknown;
    }

    /// <summary>
    /// A whole XHTML document whose body holds the thesis.
    /// </summary>
    public string Content { get; set; }

    public ObjectValidityType Validity { get; set; }

    /// <summary>
    /// "Teza (obowiązujący)"; without a known validity just "Teza".
    /// </summary>
    [XmlIgnore]
    public string Header => Validity == ObjectValidityType.Unknown
        ? Properties.Resources.Thesis_ThesisHeader
        : $"{Properties.Resources.Thesis_ThesisHeader} ({Validity.GetDescription()})";

    /// <summary>
    /// The content with the header as a bold first paragraph of its body.
    /// </summary>
    [XmlIgnore]
    public string ContentWithHeader
    {
        get
        {
            var header = $"<p xmlns=\"http://www.w3.org/1999/xhtml\"><b>{System.Security.SecurityElement.Escape(Header)}</b></p>";
            var content = Content ?? "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body></body></html>";
            var body = content.IndexOf("<body", StringComparison.Ordinal);
            var bodyEnd = body < 0 ? -1 : content.IndexOf('>', body);

            return bodyEnd < 0 ? header + content : content.Insert(bodyEnd + 1, header);
        }
    }
}
