using System.ComponentModel;

namespace RalreLin.Common.Links;

/// <summary>
/// Validity of an act or a thesis as the Lex API reports it (the names, ignoring case). The
/// colour marks it in the links pane and on the link in the document.
/// </summary>
public enum ObjectValidityType
{
    [Description("nieznany"), Color(RGB = "#000000")]
    Unknown,

    [Description("obowiązujący"), Color(RGB = "#008000")]
    Valid,

    [Description("oczekujący"), Color(RGB = "#FF8C00")]
    Pending,

    [Description("uchylony"), Color(RGB = "#C00000")]
    Repealed
}
