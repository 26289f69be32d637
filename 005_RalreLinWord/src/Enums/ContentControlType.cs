using System.ComponentModel;


namespace RalreLin.Word.Enums
{
    /// <summary>
    /// Each member's two-letter code is held in its Description attribute; values run from 0 to 2.
    /// </summary>
    public enum ContentControlType
    {
        [Description("TE")] Template = 0, //[TE - TEMPLATE]
        [Description("AU")] Autonumbering = 1, //[AU - AUTONUMBERING]
        [Description("LI")] Links = 2 //[LI - LINKS]
    }
}
