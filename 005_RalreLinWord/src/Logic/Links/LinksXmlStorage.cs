using System.Collections.Generic;
using System.Linq;
using RalreLin.Common.Links;
using RalreLin.Word.Keys;

namespace RalreLin.Word.Logic.Links
{
    /// <summary>
    /// Saves the current document's links in its custom XML and reads them back. The restored
    /// links carry no content controls; the caller maps them to the document's controls.
    /// </summary>
    public class LinksXmlStorage : ILinksXmlStorage, IRalreLinSublogic
    {
        private readonly IRalreLinDocument _ralreLinDocument;

        public LinksXmlStorage(IRalreLinDocument ralreLinDocument)
        {
            _ralreLinDocument = ralreLinDocument;
        }

        public void Save()
        {
            var wrapper = CreateWrapper();
            var part = wrapper.GetPart();
            wrapper.OverridePart(part, _ralreLinDocument.CurrentDocument.Links.ToList());
        }

        /// <summary>
        /// A document with no saved links gives an empty list. Links of one signature share it
        /// again, as they did when found.
        /// </summary>
        public List<DocumentLink> Restore()
        {
            CreateWrapper().GetPart(out var links);
            foreach (var signatureLinks in links.Where(l => l.Signature != null).GroupBy(l => l.Signature.Id))
            {
                signatureLinks.ToList().ForEach(l => l.Signature = signatureLinks.First().Signature);
            }

            return links;
        }

        private CustomXmlWrapper<List<DocumentLink>> CreateWrapper()
        {
            return new CustomXmlWrapper<List<DocumentLink>>(_ralreLinDocument.CurrentDocument.Document, VariableKeys.Links);
        }
    }
}
