/*
 * A signature made of publisher, Kad and number. ToString joins Kad and Number with a dot, so Kad
 * "12" and Number "345" give "12.345". Regex filling is handed to the inherited helper with this
 * instance.
 */
using System.Text.RegularExpressions;

namespace RalreLin.Common.Links;

public class LinkActProjectSignature : LinkSignature
{
    public string Publisher { get; set; }
    public string Kad { get; set; }
    public string Number { get; set; }

    public override string ToString()
    {
        return $"{Kad}.{Number}";
    }

    public override void SetPropertiesFromRegexp(Regex regex, Match match)
        => SetPropertiesFromRegexp(this, regex, match);
}
