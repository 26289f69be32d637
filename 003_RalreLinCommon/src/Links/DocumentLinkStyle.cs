/*
 * Stores a link's font, background and underline colors, plus its underline type, as Word
 * integers. They are read from Open XML run properties and carried as base64-encoded JSON. Each
 * color defaults to Word's automatic color and the underline type to 0. The run constructor
 * overwrites only what the run sets.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Text;

namespace RalreLin.Common.Links;

public class DocumentLinkStyle
{
    public int FontColor { get; set; } = unchecked((int)WdColor.wdColorAutomatic);
    public int BackgroundColor { get; set; } = unchecked((int)WdColor.wdColorAutomatic);
    public int UnderlineColor { get; set; } = unchecked((int)WdColor.wdColorAutomatic);
    public int UnderlineType { get; set; } = 0;

    public DocumentLinkStyle() { }

    public DocumentLinkStyle(RunProperties runProperties)
    {
        // A null run keeps all defaults.
        if (runProperties == null) return;

        if (runProperties.Underline != null && runProperties.Underline.Val != null)
        {
            // The Open XML value's name maps to a WdUnderline member by adding the wdUnderline
            // prefix, ignoring case, so "Double" becomes wdUnderlineDouble. "Wave" is renamed
            // because Word's member is Wavy. A name with no matching member makes Enum.Parse
            // throw.
            string type = runProperties.Underline.Val.Value.ToString();
            if (type == "Wave")
            {
                type = "Wavy";
            }
            UnderlineType = (int)Enum.Parse(typeof(WdUnderline), "wdUnderline" + type, true);
            // The underline color is read whenever an underline value exists; a missing or "auto"
            // color becomes automatic.
            UnderlineColor = (int)ConvertColorFromHexToWdColor(runProperties.Underline.Color);
        }

        if (runProperties.Shading != null && runProperties.Shading.Fill != null)
        {
            BackgroundColor = (int)ConvertColorFromHexToWdColor(runProperties.Shading.Fill.Value);
        }

        // "auto" is skipped so the default stays.
        if (runProperties.Color != null && runProperties.Color.Val != null && runProperties.Color.Val != "auto")
        {
            FontColor = (int)ConvertColorFromHexToWdColor(runProperties.Color.Val.Value);
        }
    }

    /// <summary>
    /// Serializes object to JSON and converts it to base64 string
    /// </summary>
    public string SerializeBase64()
    {
        // Every property is an integer, so the JSON is plain ASCII and the byte conversion loses
        // nothing.
        var json = JsonConvert.SerializeObject(this);
        var bytes = Encoding.ASCII.GetBytes(json);
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Deserializes object from JSON converted to base64 string
    /// </summary>
    public static DocumentLinkStyle DeserializeBase64(string base64)
    {
        // Any failure, such as null or invalid base64 or malformed JSON, yields a default style
        // instead of an exception.
        try
        {
            byte[] data = Convert.FromBase64String(base64);
            return JsonConvert.DeserializeObject<DocumentLinkStyle>(Encoding.ASCII.GetString(data));
        }
        catch (Exception)
        {
            return new DocumentLinkStyle();
        }
    }

    /// <summary>
    /// Converts hexColor to WdColor
    /// </summary>
    /// <param name="hexColor">ex. ffffff</param>
    private WdColor ConvertColorFromHexToWdColor(string hexColor)
    {
        // Reads RRGGBB and packs it with red in the low byte. For example, "FF8000" gives 255 +
        // 256×128 + 0 = 33023. Fewer than six characters or non-hex digits throw.
        if (hexColor == null || hexColor == "auto")
        {
            return WdColor.wdColorAutomatic;
        }

        int red = int.Parse(hexColor.Substring(0, 2),
            NumberStyles.HexNumber);
        int green = int.Parse(hexColor.Substring(2, 2),
            NumberStyles.HexNumber);
        int blue = int.Parse(hexColor.Substring(4, 2),
            NumberStyles.HexNumber);

        return (WdColor)(red + (256 * green) + (65536 * blue));
    }
}
