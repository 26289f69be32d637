/*
 * Opens the active Word document as one editable wrapper, published through the static
 * ActiveDocument, and allows only one such scope at a time. If Complete is not called before
 * Dispose, the wrapper is made read-only before disposal and the document's Saved flag is put back
 * to its value from construction.
 */
using NetOffice.WordApi;
using System;

namespace RalreLin.Word.Utils
{
	public class SingleWordProcessingDocumentScope : IDisposable
	{
		private readonly Document _document;
		private readonly Range _range;
		private bool _completed;
		private bool _saved;

		internal static WordProcessingDocumentWrapper ActiveDocument { get; private set; }

		public SingleWordProcessingDocumentScope(IApplication wordApplication)
		{
			if (ActiveDocument != null)
				throw new InvalidOperationException("Another document instance is in use.");

			_document = wordApplication.Document;
			_saved = _document.Saved;

			var wordProcessingDocumentFactory = new WordProcessingDocumentFactory(wordApplication);
			_range = _document.Range();
			ActiveDocument = wordProcessingDocumentFactory.CreateDocument(_range, readOnly: false, trimRange: true);
		}

		public void Complete()
		{
			_completed = true;
		}

		public void Dispose()
		{
			if (ActiveDocument == null)
				return;

			var activeDocument = ActiveDocument;
			// Cleared before disposing, so a second Dispose returns at once and a new scope can be
			// opened.
			ActiveDocument = null;

			activeDocument.ReadOnly = !_completed;
			activeDocument.Dispose();

			if (!_completed)
				_document.Saved = _saved;

			_document.Dispose();
			_range.Dispose();
		}
	}
}
