using System.Text.RegularExpressions;
using RalreLin.Common.Services.LexApi;
using RalreLin.Common.Signatures;

namespace RalreLin.Common.Links;

/// <summary>
/// A judgment by its case signature ("I CSK 1/20") or by the place it was published ("OSNC
/// 2005, nr 1, poz. 5").
/// </summary>
public class LinkJudgmentSignature : LinkSignature
{
    public LinkJudgmentSignature()
    {
        Type = SignatureType.Orzeczenie;
    }

    public string CaseSignature { get; set; }

    public PublicationPlace PublicationPlace { get; set; }

    public override string ToString()
    {
        return PublicationPlace != null && string.IsNullOrEmpty(CaseSignature) ? PublicationPlace.ToString() : CaseSignature;
    }

    /// <summary>
    /// Groups named like the signature's properties fill them; groups PublisherName, Year,
    /// Issue and Position make it a signature by publication place.
    /// </summary>
    public override void SetPropertiesFromRegexp(Regex regex, Match match)
    {
        SetPropertiesFromRegexp(this, regex, match);

        if (!match.Groups["PublisherName"].Success)
        {
            return;
        }

        PublicationPlace = new PublicationPlace();
        SetPropertiesFromRegexp(PublicationPlace, regex, match);
        Type = SignatureType.OrzeczenieMiejscePublikacji;
    }
}
