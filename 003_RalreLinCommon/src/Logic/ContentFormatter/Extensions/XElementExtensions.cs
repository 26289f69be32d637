/*
 * Reads XML attributes with fallbacks, so callers get an empty string or 0 instead of null or an
 * exception.
 */
using System.Xml.Linq;

namespace RalreLin.Common.Logic.ContentFormatter.Extensions
{
    public static class XElementExtensions
    {
        public static string GetAttribute(this XElement element, string attributeName)
        {
            var attr = element.Attribute(attributeName);
            if (attr == null)
                return string.Empty;
            return attr.Value;
        }

        /// <summary>
        /// A missing, empty or non-numeric attribute yields 0, e.g. colspan="abc" gives 0, because
        /// TryParse leaves 0 on failure.
        /// </summary>
        public static int GetIntAttribute(this XElement element, string attributeName)
        {
            var result = 0;
            int.TryParse(element.GetAttribute(attributeName), out result);
            return result;
        }
    }
}
