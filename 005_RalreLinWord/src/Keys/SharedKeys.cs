/*
 * Holds the prefix shared by tag names and variable key names.
 */
namespace RalreLin.Word.Keys
{
    public static class SharedKeys
    {
        public static readonly string Prefix = "LE_";
    }
}
