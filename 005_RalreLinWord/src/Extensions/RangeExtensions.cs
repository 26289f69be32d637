/*
 * Treats every character at or below space, including control characters, plus the non-breaking
 * space (160), as whitespace at the given index.
 */
using System;
using NetOffice.WordApi;

namespace RalreLin.Word.Extensions
{
    public static class RangeExtensions
    {
        // More characters defined in msdn https://msdn.microsoft.com/en-us/library/windows/desktop/dd317752(v=vs.85).aspx
        public static bool IsWhiteSpaceCharacter(this Range range, int index)
        {
            if (range.Text[index] <= ' ' || range.Text[index] == 160)
            {
                return true;
            }

            return false;
        }
    }
}
