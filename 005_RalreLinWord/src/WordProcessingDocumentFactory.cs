using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;
using RalreLin.Word.Utils;

namespace RalreLin.Word
{
    /// <summary>
    /// Opens Word ranges and documents as OpenXml packages. While a SingleWordProcessingDocumentScope
    /// is open every call returns the scope's document, so finders and builders work on one tree.
    /// The package of the last whole document is kept: opening that document again while its
    /// WordOpenXML is unchanged returns the same tree, so elements found through one wrapper can be
    /// changed through the next.
    /// </summary>
    public class WordProcessingDocumentFactory : IWordProcessingDocumentFactory
    {
        private readonly IApplication _application;

        private Document _keptDocument;
        private string _keptXml;
        private WordprocessingDocument _keptPackage;

        public WordProcessingDocumentFactory(IApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// trimRange leaves a closing paragraph mark out of the range, so that writing the package
        /// back does not add a paragraph.
        /// </summary>
        public WordProcessingDocumentWrapper CreateDocument(Range range, bool readOnly = false, bool trimRange = true)
        {
            if (SingleWordProcessingDocumentScope.ActiveDocument != null)
            {
                return SingleWordProcessingDocumentScope.ActiveDocument;
            }

            if (trimRange && range.End > range.Start && range.Text.EndsWith("\r"))
            {
                range = range.Document.Range(range.Start, range.End - 1);
            }

            var package = WordprocessingDocument.FromFlatOpcString(range.WordOpenXML);
            return new WordProcessingDocumentWrapper(package, range, readOnly, w => w.WordProcessingDocument.Dispose());
        }

        public WordProcessingDocumentWrapper CreateDocument(Document document, bool readOnly = false)
        {
            if (SingleWordProcessingDocumentScope.ActiveDocument != null)
            {
                return SingleWordProcessingDocumentScope.ActiveDocument;
            }

            var xml = document.WordOpenXML;
            if (!document.Equals(_keptDocument) || xml != _keptXml)
            {
                _keptPackage?.Dispose();
                _keptPackage = WordprocessingDocument.FromFlatOpcString(xml);
                _keptDocument = document;
                _keptXml = xml;
            }

            return new WordProcessingDocumentWrapper(_keptPackage, document.Content, readOnly,
                w => _keptXml = w.WordProcessingDocument == _keptPackage ? document.WordOpenXML : _keptXml);
        }
    }
}
