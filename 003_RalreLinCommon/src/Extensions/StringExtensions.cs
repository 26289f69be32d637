using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RalreLin.Common.Extensions
{
    public static class StringExtensions
    {
        private const string SuperscriptStart = "<{X";
        private const string SuperscriptEnd = "X}>";

        /// <summary>
        /// Every position at which value starts in text, overlapping occurrences included.
        /// </summary>
        public static IEnumerable<int> AllIndexesOf(this string text, string value)
        {
            for (var index = text.IndexOf(value, System.StringComparison.Ordinal); index >= 0;
                 index = text.IndexOf(value, index + 1, System.StringComparison.Ordinal))
            {
                yield return index;
            }
        }

        /// <summary>
        /// Each character not allowed in a file name becomes replacement.
        /// </summary>
        public static string ReplaceInvalidCharsInFileName(this string fileName, string replacement)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var builder = new StringBuilder();

            foreach (var c in fileName ?? string.Empty)
            {
                if (invalid.Contains(c))
                    builder.Append(replacement);
                else
                    builder.Append(c);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Substring of a text with superscript markers ("&lt;{X" and "X}&gt;") in which start and
        /// length count only the other characters. The markers inside the range are kept: an
        /// opening marker just before the first character, a closing one just after the last.
        /// Example: "5&lt;{X1X}&gt; ust" with start 0 and length 2 gives "5&lt;{X1X}&gt;".
        /// </summary>
        public static string SubstringIgnoreSups(this string text, int start, int length)
        {
            var builder = new StringBuilder();
            var end = start + length;
            var position = 0;
            var i = 0;

            while (i < text.Length && position <= end)
            {
                if (string.CompareOrdinal(text, i, SuperscriptStart, 0, 3) == 0)
                {
                    if (position >= start && position < end)
                        builder.Append(SuperscriptStart);
                    i += 3;
                    continue;
                }

                if (string.CompareOrdinal(text, i, SuperscriptEnd, 0, 3) == 0)
                {
                    if (position > start && position <= end)
                        builder.Append(SuperscriptEnd);
                    i += 3;
                    continue;
                }

                if (position >= start && position < end)
                    builder.Append(text[i]);

                position++;
                i++;
            }

            return builder.ToString();
        }

        /// <summary>
        /// The address with one "/" at its end, so paths can be appended.
        /// </summary>
        internal static string WithTrailingSlash(this string url)
        {
            url = (url ?? string.Empty).Trim();
            return url.EndsWith("/") ? url : url + "/";
        }
    }
}
