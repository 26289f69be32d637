using RalreLin.Word.Enums;
using NetOffice;
using NetOffice.WordApi.Enums;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace RalreLin.Word.Utils
{
    public class SuspendedEventsScope : IDisposable
    {
        private readonly IRalreLinDocument _document;
        /// <summary>
        /// Static, so the count is shared by every scope and every document. Only the first scope
        /// suspends events, and only the last one resumes them.
        /// </summary>
        private static int _refsCount;
        private bool _trackRevisions;
        private NetOffice.WordApi.Document _trackedDocument;

        public SuspendedEventsScope(IRalreLinDocument document)
        {
            _document = document;
            // Revision tracking is switched off by every scope, nested or not. Each scope restores
            // its saved value on the document it was opened on, so a nested scope on the same
            // document gives back the outer scope's "off" and the outer scope the original value.
            if (CanReadTrackRevisionProperty())
            {
                _trackedDocument = _document.CurrentDocument.Document;
                _trackRevisions = _trackedDocument.TrackRevisions;
                _trackedDocument.TrackRevisions = false;
            }

            if (_refsCount == 0)
            {
                _document.SuspendEvents();
            }

            Interlocked.Increment(ref _refsCount);
        }

        private bool CanReadTrackRevisionProperty()
        {
            try
            {
                // The read is only a probe: it throws when the property is unavailable, and its
                // value is unused.
                bool traceRevisions = _document.CurrentDocument.Document.TrackRevisions;
                // Protected documents, outline view and reading layout are skipped. A missing
                // document or window surfaces as COMException or NullReferenceException and also
                // gives false.
                return !_document.IsProtected &&
                       _document.CurrentDocument.Document.ActiveWindow.View.Type != WdViewType.wdOutlineView &&
                       !_document.CurrentDocument.Document.ActiveWindow.View.ReadingLayout;
            }
            catch (COMException)
            {
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Interlocked.Decrement(ref _refsCount);
            int refCount = _refsCount;
            if (_trackedDocument != null && CanReadTrackRevisionProperty())
            {
                _trackedDocument.TrackRevisions = _trackRevisions;
            }
            if (refCount == 0)
            {
                _document.ResumeEvents();
            }

        }
    }
}
