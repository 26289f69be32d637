/*
 * Lists bookmark kinds, each carrying a short code in its Description attribute.
 */
using System.ComponentModel;

namespace RalreLin.Word.Enums
{
    public enum BookmarkType
    {
        [Description("I")] IgnoredError = 0 //Ignorowany błąd językowy
    }
}
