using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public interface IParseElementStrategy
    {
        /// <summary>
        /// Turns one element of the act's XHTML into parts added to parentPart.
        /// </summary>
        void ParseElement(XElement element, IDocumentPart parentPart);
    }
}
