using System;
using System.Globalization;

namespace RalreLin.Common.Links;

/// <summary>
/// The heading of a judgment: its kind, the court, the date and the case signature, e.g. "Wyrok
/// Sądu Najwyższego z dnia 5 maja 2020 r., sygn. akt I CSK 1/20".
/// </summary>
public class JudgmentHeader
{
    private static readonly CultureInfo Polish = new CultureInfo("pl-PL");

    public string Name { get; set; }
    public string Court { get; set; }
    public DateTime? Date { get; set; }
    public string Signature { get; set; }

    /// <summary>
    /// The date as in a heading: "5 maja 2020". Empty without a date.
    /// </summary>
    public string DateText => Date?.ToString("d MMMM yyyy", Polish) ?? string.Empty;

    public override string ToString()
    {
        return string.Format(Properties.Resources.JudgmentHeader_Text, Name, Court, DateText, Signature);
    }

    /// <summary>
    /// The heading with the kind and court in bold, for previews.
    /// </summary>
    public string ToFormattedString()
    {
        return string.Format(Properties.Resources.JudgmentHeader_TextHtmlFormat, Name, Court, DateText, Signature);
    }
}
