using System;
using System.Globalization;
using System.Xml.Serialization;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Extensions;

namespace RalreLin.Common.Links;

/// <summary>
/// What the Lex API says about a cited act: its title, validity and dates.
/// </summary>
public class LinkMetadata
{
    public string Title { get; set; }

    public ObjectValidityType Validity { get; set; }

    public DateTime? PublicationDate { get; set; }

    public DateTime? EntryIntoForceDate { get; set; }

    /// <summary>
    /// The validity's colour as Word writes colours: red + 256·green + 65536·blue.
    /// </summary>
    [XmlIgnore]
    public WdColor ValidityWdColor
    {
        get
        {
            var rgb = Validity.GetColorRGB().TrimStart('#');
            var red = int.Parse(rgb.Substring(0, 2), NumberStyles.HexNumber);
            var green = int.Parse(rgb.Substring(2, 2), NumberStyles.HexNumber);
            var blue = int.Parse(rgb.Substring(4, 2), NumberStyles.HexNumber);

            return (WdColor)(red + 256 * green + 65536 * blue);
        }
    }
}
