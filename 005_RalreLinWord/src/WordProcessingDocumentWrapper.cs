using System;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;
using RalreLin.Word.Utils;

namespace RalreLin.Word
{
    /// <summary>
    /// A Word range or document opened as an OpenXml WordprocessingDocument from its WordOpenXML.
    /// Dispose writes the package back over the range with InsertXML unless ReadOnly is set.
    /// Made by IWordProcessingDocumentFactory.
    /// </summary>
    public class WordProcessingDocumentWrapper : IDisposable
    {
        private readonly Range _range;
        private readonly Action<WordProcessingDocumentWrapper> _disposed;
        private bool _isDisposed;

        internal WordProcessingDocumentWrapper(WordprocessingDocument wordProcessingDocument, Range range,
            bool readOnly, Action<WordProcessingDocumentWrapper> disposed)
        {
            WordProcessingDocument = wordProcessingDocument;
            _range = range;
            ReadOnly = readOnly;
            _disposed = disposed;
        }

        public WordprocessingDocument WordProcessingDocument { get; }

        /// <summary>
        /// The main document part's root element.
        /// </summary>
        public DocumentFormat.OpenXml.Wordprocessing.Document Content => WordProcessingDocument.MainDocumentPart.Document;

        public bool ReadOnly { get; set; }

        /// <summary>
        /// The document shared by an open SingleWordProcessingDocumentScope is written back only by
        /// the scope, which releases it before disposing it.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed || this == SingleWordProcessingDocumentScope.ActiveDocument)
            {
                return;
            }

            _isDisposed = true;
            if (!ReadOnly)
            {
                WordProcessingDocument.Save();
                _range.InsertXML(WordProcessingDocument.ToFlatOpcString());
            }

            _disposed(this);
        }
    }
}
