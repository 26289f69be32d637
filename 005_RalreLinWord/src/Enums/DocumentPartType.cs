/*
 * Distinguishes body, header and footer parts, numbered from zero in that order.
 */
namespace RalreLin.Word.Enums
{
    public enum DocumentPartType
    {
        Body = 0,
        Header = 1,
        Footer = 2
    }
}
