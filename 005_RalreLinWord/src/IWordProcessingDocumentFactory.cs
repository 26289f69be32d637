/*
 * Builds a WordProcessingDocumentWrapper either from a NetOffice Range, with readOnly and
 * trimRange options, or from a whole Document.
 */
using System;
using NetOffice.WordApi;

namespace RalreLin.Word
{
    public interface IWordProcessingDocumentFactory
    {
        WordProcessingDocumentWrapper CreateDocument(Range range, bool readOnly = false, bool trimRange = true);
        WordProcessingDocumentWrapper CreateDocument(Document document, bool readOnly = false);
    }
}
