using System.Linq;
using DocumentFormat.OpenXml;

namespace RalreLin.Word.Extensions
{
    public static partial class ElementExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T, or null when element has none. element itself is not
        /// counted.
        /// </summary>
        public static T Ascendant<T>(this OpenXmlElement element) where T : OpenXmlElement
        {
            return element.Ancestors<T>().FirstOrDefault();
        }
    }
}
