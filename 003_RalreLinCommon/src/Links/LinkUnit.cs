/*
 * Models a position in a legal text as five text levels, from Artykul down to Litera. A level's
 * value may carry a letter, a superscript index, or a dash range. A unit is parsed from an id like
 * art(5)ust(2) or copied from another unit. It can then be written as an API id, as the id of a
 * range's last unit, as a URL query, or as readable text. Every regex has a one-second timeout.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using RalreLin.Common.LinkUnits;

namespace RalreLin.Common.Links;

public class LinkUnit
{
    /// <summary>
    /// Markers around a superscript index, as in 5&lt;{X1X}&gt;; ToString prints this as 5(1).
    /// </summary>
    public const string SuperscriptStart = "<{X";
    public const string SuperscriptEnd = "X}>";
    
    public LinkUnit()
    {
    }

    public LinkUnit(string id)
    {
        // Clearing every property first means levels absent from id stay null.
        foreach (var property in GetType().GetProperties())
        {
            var thisProperty = GetType().GetProperty(property.Name);
            thisProperty.SetValue(this, null, null);
        }

        // The match starts at the beginning of id and every part is optional. Levels must come in
        // the order art, par, ust, pkt, lit, and anything after a part out of that order is
        // ignored. An id that starts with none of the prefixes leaves every level null.
        var match = UnitId.Match(id);
        var groups = match.Groups;

        // Inner group names such as Number have no matching property and are skipped.
        foreach (string name in UnitId.GetGroupNames())
        {
            var property = GetType().GetProperty(name);
            if (property == null)
            {
                continue;
            }

            string value = groups[name].Value;
            if (string.IsNullOrEmpty(value))
            {
                continue;
            }

            // Strips the prefix and the outer parentheses, then joins a parenthesized letter to
            // its number: pkt(3(a)) becomes 3(a), then 3a.
            value =
                Regex.Replace(value, "art|par|ust|pkt|lit", "", RegexOptions.None, TimeSpan.FromSeconds(1));
            value = value.Substring(1, value.Length - 2);
            value = Regex.Replace(value, @"(\d+)\(([a-z])\)", "$1$2", RegexOptions.None, TimeSpan.FromSeconds(1));
            property.SetValue(this, value, null);
        }
    }

    private static readonly string IndexStart = @"(?:<{X|\()";
    private static readonly string IndexEnd = @"(?:X}>|\))";
    private static readonly Regex NumberLetterRegex =
        new Regex($@"(?:(?<Number>\d+)(?<Letter>\(?[a-z]+\)?)?|(?<RomanNumber>^[XVLIC]+))(?<Index>{IndexStart}(?<IndexNumber>\d+)\(?(?<IndexLetter>[a-z]+)?\)?{IndexEnd})?",
            RegexOptions.None, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Matches what follows a Hyphen match, so on a range it captures the range's end.
    /// </summary>
    private static readonly Regex RangeEnd =
        new Regex($"{LinkUnits.LinkUnits.Hyphen}{NumberLetterRegex}", RegexOptions.None, TimeSpan.FromSeconds(1));
    
    private static readonly Regex UnitId =
        new Regex($@"(?<Artykul>art\({NumberLetterRegex}\))?(?<Paragraf>par\({NumberLetterRegex}\))?(?<Ustep>ust\({NumberLetterRegex}\))?(?<Punkt>pkt\({NumberLetterRegex}\))?(?<Litera>lit\({NumberLetterRegex}\))?",
            RegexOptions.None, TimeSpan.FromSeconds(1));
    
    /// <summary>
    /// Used by RomanToInteger, where an unlisted character throws KeyNotFoundException.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<char, int> RomanMap =
        new System.Collections.Generic.Dictionary<char, int>
        {
            { 'I', 1 },
            { 'V', 5 },
            { 'X', 10 },
            { 'L', 50 },
            { 'C', 100 },
            { 'D', 500 },
            { 'M', 1000 },
        };

    /// <summary>
    /// Clone given LinkUnit (correctly replacing dash (-) characters)
    /// </summary>
    /// <param name="unit">LinkUnit to clone</param>
    public LinkUnit(LinkUnit unit)
    {
        // Copies properties by name from the source's runtime type. Non-null values become strings
        // in which each Hyphen match is replaced by the plain dash that the range methods look
        // for.
        foreach (var property in unit.GetType().GetProperties())
        {
            var thisProperty = GetType().GetProperty(property.Name);
            object value = property.GetValue(unit, null);
            if (value != null)
            {
                value = Regex.Replace(value.ToString(), LinkUnits.LinkUnits.Hyphen, "-", RegexOptions.None,
                    TimeSpan.FromSeconds(1));
            }

            thisProperty.SetValue(this, value, null);
        }
    }

    public string Artykul { get; set; }
    public string Paragraf { get; set; }
    public string Ustep { get; set; }
    public string Punkt { get; set; }
    public string Litera { get; set; }

    /// <summary>
    /// True when any level is non-blank and contains a dash.
    /// </summary>
    public bool HasRange() => !(string.IsNullOrWhiteSpace(Artykul) ||
                                !Artykul.Contains(@"-")) ||
                              !(string.IsNullOrWhiteSpace(Paragraf) ||
                                !Paragraf.Contains(@"-")) ||
                              !(string.IsNullOrWhiteSpace(Ustep) ||
                                !Ustep.Contains(@"-")) ||
                              !(string.IsNullOrWhiteSpace(Punkt) ||
                                !Punkt.Contains(@"-")) ||
                              !(string.IsNullOrWhiteSpace(Litera) ||
                                !Litera.Contains(@"-"));
    
    /// <summary>
    /// Writes levels down to the first one holding a dash, writing that level as its range end and
    /// dropping deeper ones. For example, Artykul 3, Ustep 2-4 and Punkt 1 give art(3)ust(4),
    /// provided Hyphen matches the dash.
    /// </summary>
    public string GetLastUnitInRangeApiFormat()
    {
        var sb = new StringBuilder();

        // Build each unit only if the previous unit doesn't have a range
        AppendUnitForRange(sb, "art", Artykul);
        if (Artykul != null && Artykul.Contains("-")) return sb.ToString();

        AppendUnitForRange(sb, "par", Paragraf);
        if (Paragraf != null && Paragraf.Contains("-")) return sb.ToString();

        AppendUnitForRange(sb, "ust", Ustep);
        if (Ustep != null && Ustep.Contains("-")) return sb.ToString();

        AppendUnitForRange(sb, "pkt", Punkt);
        if (Punkt != null && Punkt.Contains("-")) return sb.ToString();

        AppendUnitForRange(sb, "lit", Litera);
        if (Litera != null && Litera.Contains("-")) return sb.ToString();

        return sb.ToString();
    }
    
    /// <summary>
    /// Blank levels add nothing. A dashed value is matched with RangeEnd so its end is written.
    /// </summary>
    private void AppendUnitForRange(StringBuilder builder, string unit, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            if (!value.Contains("-"))
            {
                AppendUnit(builder, unit, value);
            }
            else
            {
                AppendUnit(builder, unit, value, RangeEnd);
            }
        }
    }
    
    /// <summary>
    /// Writes art, par, ust, pkt and lit in that order. A letter is written as it is, lit(a); of a
    /// range a-c only its start, as for the other levels.
    /// </summary>
    public string ConvertLinkUnitsToApiIdFormat()
    {
        var sb = new StringBuilder();
        // On a range the first match is its start, so 5-7 gives art(5).
        if (!string.IsNullOrWhiteSpace(Artykul))
        {
            AppendUnit(sb, "art", Artykul);
        }

        if (!string.IsNullOrWhiteSpace(Paragraf))
        {
            AppendUnit(sb, "par", Paragraf);
        }

        if (!string.IsNullOrWhiteSpace(Ustep))
        {
            AppendUnit(sb, "ust", Ustep);
        }

        if (!string.IsNullOrWhiteSpace(Punkt))
        {
            AppendUnit(sb, "pkt", Punkt);
        }

        if (!string.IsNullOrWhiteSpace(Litera))
        {
            // Only the first run of lowercase letters is kept; a value with none gives lit().
            sb.Append("lit(").Append(Regex.Match(Litera, "[a-z]+", RegexOptions.None, TimeSpan.FromSeconds(1)).Value).Append(")");
        }

        return sb.ToString();
    }

    private void AppendUnit(StringBuilder builder, string name, string value) =>
        AppendUnit(builder, name, value, NumberLetterRegex);

    /// <summary>
    /// Writes name(...) from the first regex match, turning Roman numerals into integers. The
    /// letter goes in its own parentheses, and the index follows it, nested inside the letter's
    /// parentheses when a letter exists. For example, 3a gives art(3(a)), 5(1) gives art(5(1)), and
    /// 5a&lt;{X1X}&gt; gives art(5(a(1))). A value with no match gives art().
    /// </summary>
    private void AppendUnit(StringBuilder builder, string name, string value, Regex regex)
    {
        var matcher = regex.Match(value);

        builder.Append(name).Append("(");
        if (!string.IsNullOrWhiteSpace(matcher.Groups["Number"].Value))
        {
            builder.Append(matcher.Groups["Number"]);
        }

        if (!string.IsNullOrWhiteSpace(matcher.Groups["RomanNumber"].Value))
        {
            var number = RomanToInteger(matcher.Groups["RomanNumber"].Value);
            builder.Append(number);
        }

        bool hasLetter = false;
        if (!string.IsNullOrWhiteSpace(matcher.Groups["Letter"].Value))
        {
            builder.Append("(").Append(matcher.Groups["Letter"]).Append(")");
            hasLetter = true;
        }

        if (!string.IsNullOrWhiteSpace(matcher.Groups["Index"].Value))
        {
            if (hasLetter)
            {
                // Remove last ')'
                builder.Length--;
            }

            builder.Append("(").Append(matcher.Groups["IndexNumber"]);

            if (!string.IsNullOrWhiteSpace(matcher.Groups["IndexLetter"].Value))
            {
                builder.Append("(").Append(matcher.Groups["IndexLetter"]).Append(")");
            }

            builder.Append(")");
            if (hasLetter)
            {
                builder.Append(")");
            }
        }

        builder.Append(")");
    }
    
    /// <summary>
    /// Subtracts a symbol followed by a larger one and adds all others: XIV gives 10 - 1 + 5 = 14.
    /// </summary>
    private static int RomanToInteger(string roman)
    {
        var total = 0;
        for (var i = 0; i < roman.Length; i++)
        {
            if (i + 1 < roman.Length &&
                RomanMap[roman[i]] < RomanMap[roman[i + 1]])
            {
                total -= RomanMap[roman[i]];
            }
            else
            {
                total += RomanMap[roman[i]];
            }
        }

        return total;
    }

    /// <summary>
    /// Returns edp.api link with spezified unit
    /// </summary>
    /// <param name="url">i.e. "/api/eli/akt/DU/2025/123"</param>
    /// <returns></returns>
    public string UrlToEditorialUnit(string url)
    {
        // With no level set, the URL comes back unchanged. Otherwise the id is appended unescaped,
        // so art(5) gives url?unitId=art(5).
        string unit = ConvertLinkUnitsToApiIdFormat();
        if (!string.IsNullOrEmpty(unit))
        {
            return $"{url}?unitId={unit}";
        }

        return url;
    }

    public override string ToString()
    {
        // Builds text like "art. 5 ust. 2 pkt. 3a", turns superscript markers into parentheses,
        // and trims the leading space left when Artykul is blank.
        var result = string.Empty;
        if (!string.IsNullOrWhiteSpace(Artykul))
        {
            result = "art. " + Artykul;
        }

        if (!string.IsNullOrWhiteSpace(Paragraf))
        {
            result += " par. " + Paragraf;
        }

        if (!string.IsNullOrWhiteSpace(Ustep))
        {
            result += " ust. " + Ustep;
        }

        if (!string.IsNullOrWhiteSpace(Punkt))
        {
            result += " pkt. " + Punkt;
        }

        if (!string.IsNullOrWhiteSpace(Litera))
        {
            result += " lit. " + Litera;
        }

        result = result.Replace(SuperscriptStart, "(").Replace(SuperscriptEnd, ")");
        return result.Trim();
    }
}
