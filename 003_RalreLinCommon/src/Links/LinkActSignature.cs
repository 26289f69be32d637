using System.Text.RegularExpressions;
using System.Xml.Serialization;
using RalreLin.Common.Signatures;

namespace RalreLin.Common.Links;

/// <summary>
/// An act by its publication: journal, year, issue (older acts only) and position, written as
/// the Lex API writes signatures: Dz.U.2020.1740 or Dz.U.1964.16.93.
/// </summary>
public class LinkActSignature : LinkSignature
{
    private static readonly Regex ApiSignature =
        new Regex(@"^(?<Publisher>\D+?)(?<Year>\d{4})\.(?:(?<Number>\d+)\.)?(?<Position>\d+)", RegexOptions.None, System.TimeSpan.FromSeconds(1));

    public LinkActSignature()
    {
        Type = SignatureType.Akt;
    }

    /// <summary>
    /// The journal with its trailing dot, e.g. "Dz.U." or "M.P.".
    /// </summary>
    public string Publisher { get; set; }
    public string Year { get; set; }
    public string Number { get; set; }
    public string Position { get; set; }

    /// <summary>
    /// The nro of an act cited by its common name ("kodeks cywilny") instead of its
    /// publication; its parts are filled from the Lex API.
    /// </summary>
    public string SynonymNro { get; set; }

    [XmlIgnore]
    public bool IsSynonym => !string.IsNullOrEmpty(SynonymNro);

    public override string ToString()
    {
        var number = string.IsNullOrEmpty(Number) ? string.Empty : Number + ".";
        return $"{Publisher}{Year}.{number}{Position}";
    }

    public override void SetPropertiesFromRegexp(Regex regex, Match match)
        => SetPropertiesFromRegexp(this, regex, match);

    /// <summary>
    /// Fills an act signature's parts from a Lex API signature such as "Dz.U.2020.1740 t.j.";
    /// text after the first space is ignored. Other signatures, or text that is no act
    /// signature, leave the signature as it is.
    /// </summary>
    public static void FillPartsOfActSignature(LinkSignature signature, string apiSignature)
    {
        if (!(signature is LinkActSignature actSignature) || string.IsNullOrWhiteSpace(apiSignature))
        {
            return;
        }

        var match = ApiSignature.Match(apiSignature.Trim().Split(' ')[0]);
        if (!match.Success)
        {
            return;
        }

        actSignature.Publisher = match.Groups["Publisher"].Value;
        actSignature.Year = match.Groups["Year"].Value;
        actSignature.Number = match.Groups["Number"].Success ? match.Groups["Number"].Value : null;
        actSignature.Position = match.Groups["Position"].Value;
    }
}
