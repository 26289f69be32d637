/*
 * Word's application events arrive through the handlers that ConnectEvents attaches, and each
 * document is registered in _openedDocuments the first time it is created, opened or read as the
 * active document. Closing takes two steps: OnDocumentBeforeClose notes each close that was not
 * cancelled, and the next OnDocumentChange checks which of those documents have left Word's list,
 * then drops, unhooks and disposes them. Suspending events mutes the raised events but not this
 * bookkeeping. Save events have a second switch of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Word.Extensions;

namespace RalreLin.Word
{
    /// <summary>
    /// Turns Word's application and document events into the add-in's document events, keeps one
    /// IOpenedDocument for each open document, and answers for the active one. While events are
    /// suspended none of the events below is raised.
    /// </summary>
    public class RalreLinDocument : IRalreLinDocument
    {
        /// <summary>
        /// Word Open XML formats; a document never saved has no extension and counts as supported.
        /// </summary>
        private static readonly string[] SupportedExtensions = { ".docx", ".docm", ".dotx", ".dotm" };

        private readonly IApplication _application;
        /// <summary>
        /// One OpenedDocument for each document, matched with Equals. Entries are removed only by a
        /// close that OnDocumentChange detects.
        /// </summary>
        private readonly List<OpenedDocument> _openedDocuments = new List<OpenedDocument>();
        /// <summary>
        /// Documents whose close was not cancelled; the DocumentChange that follows tells them as
        /// closed once they have left Word's document list.
        /// </summary>
        private readonly List<Document> _closingDocuments = new List<Document>();

        /// <summary>
        /// Cleared when this document closes, so FocusNewestDocument then does nothing.
        /// </summary>
        private Document _newestDocument;
        /// <summary>
        /// Tells GetOpenedDocument whether a newly registered document needs its content control
        /// events hooked now, or whether ConnectEvents will hook it later.
        /// </summary>
        private bool _connected;
        private bool _eventsSuspended;
        private bool _saveEventHandlerSuspended;
        /// <summary>
        /// One-shot flag: the next enter event is swallowed and resets it.
        /// </summary>
        private bool _blockNextContentControlEntered;

        public event Action<Document> DocumentCreated;
        public event Action<Document> DocumentOpened;
        public event Action<Document> DocumentChanged;
        public event Action<Document> DocumentBeforeSave;
        /// <summary>
        /// Handlers get the document, isSaved and isFirstSave; OnAfterSave drops isUi and
        /// isAutoSave.
        /// </summary>
        public event Action<Document, bool, bool> DocumentSaved;
        public event Func<Document, bool?> DocumentBeforeClose;
        public event Action<Document> DocumentClosed;
        public event Action<Document, ContentControl> ContentControlBeforeDelete;
        public event Action<Document, ContentControl> ContentControlEntered;

        public RalreLinDocument(IApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Example: "C:\a\b.DOCX" gives ".DOCX", which is lowered to ".docx" and supported; ".doc"
        /// is not.
        /// </summary>
        public bool Supported => CurrentDocument != null && IsSupportedFormat(CurrentDocument.Document);

        public bool IsProtected => CurrentDocument != null &&
                                   CurrentDocument.Document.ProtectionType != WdProtectionType.wdNoProtection;

        /// <summary>
        /// The active document, or null when none is open.
        /// </summary>
        public IOpenedDocument CurrentDocument
        {
            get
            {
                // Reading CurrentDocument registers an active document not yet seen, so this
                // getter can add to _openedDocuments.
                var document = _application.Document;
                return document == null ? null : GetOpenedDocument(document);
            }
        }

        /// <summary>
        /// DocumentSaved comes from the save events wrapper (Word has no after-save event). The
        /// IoC module attaches it on each resolve made for an after-save behaviour; it is
        /// subscribed once.
        /// </summary>
        public void AttachSaveEvents(IWordSaveEventsWrapper saveEvents)
        {
            // Removing first keeps a single subscription when the same wrapper is attached again.
            // Removing a handler that was never added does nothing.
            saveEvents.AfterSave -= OnAfterSave;
            saveEvents.AfterSave += OnAfterSave;
        }

        public void ConnectEvents()
        {
            var word = _application.Word;
            word.NewDocumentEvent += OnNewDocument;
            word.DocumentOpenEvent += OnDocumentOpen;
            word.DocumentChangeEvent += OnDocumentChange;
            word.DocumentBeforeCloseEvent += OnDocumentBeforeClose;
            word.DocumentBeforeSaveEvent += OnDocumentBeforeSave;
            // Documents registered before connecting are hooked here; the ones registered later
            // are hooked by GetOpenedDocument.
            _openedDocuments.ForEach(d => ConnectDocumentEvents(d.Document));
            _connected = true;
        }

        public void DisconnectEvents()
        {
            var word = _application.Word;
            word.NewDocumentEvent -= OnNewDocument;
            word.DocumentOpenEvent -= OnDocumentOpen;
            word.DocumentChangeEvent -= OnDocumentChange;
            word.DocumentBeforeCloseEvent -= OnDocumentBeforeClose;
            word.DocumentBeforeSaveEvent -= OnDocumentBeforeSave;
            // The documents stay registered, so a later ConnectEvents hooks them again.
            _openedDocuments.ForEach(d => DisconnectDocumentEvents(d.Document));
            _connected = false;
        }

        public void SuspendEvents()
        {
            _eventsSuspended = true;
        }

        public void ResumeEvents()
        {
            _eventsSuspended = false;
        }

        public void SuspendSaveEventHandler()
        {
            _saveEventHandlerSuspended = true;
        }

        public void ResumeSaveEventHandler()
        {
            _saveEventHandlerSuspended = false;
        }

        /// <summary>
        /// Closes the given document, or the active one, dropping its unsaved changes.
        /// </summary>
        public void CloseDocumentWithoutSave(Document document = null)
        {
            (document ?? CurrentDocument.Document).Close(WdSaveOptions.wdDoNotSaveChanges);
        }

        /// <summary>
        /// Activates the document created or opened last.
        /// </summary>
        public void FocusNewestDocument()
        {
            _newestDocument?.Activate();
        }

        public void UndoClear()
        {
            CurrentDocument?.Document.UndoClear();
        }

        public void BlockNextContentControlEntered()
        {
            _blockNextContentControlEntered = true;
        }

        public void InvokeDocumentChangeHandler()
        {
            // Runs the close check, or DocumentChanged, without waiting for Word's event.
            OnDocumentChange();
        }

        public void ScreenUpdating(bool value)
        {
            _application.Word.ScreenUpdating = value;
        }

        private static bool IsSupportedFormat(Document document)
        {
            var extension = Path.GetExtension(document.FullName);
            return string.IsNullOrEmpty(extension) || SupportedExtensions.Contains(extension.ToLowerInvariant());
        }

        private OpenedDocument GetOpenedDocument(Document document)
        {
            var openedDocument = _openedDocuments.FirstOrDefault(d => d.Document.Equals(document));
            if (openedDocument != null)
            {
                return openedDocument;
            }

            openedDocument = new OpenedDocument(document);
            _openedDocuments.Add(openedDocument);
            // Hooked only while connected, so a document is never hooked twice.
            if (_connected)
            {
                ConnectDocumentEvents(document);
            }

            return openedDocument;
        }

        private void ConnectDocumentEvents(Document document)
        {
            document.ContentControlBeforeDeleteEvent += OnContentControlBeforeDelete;
            document.ContentControlOnEnterEvent += OnContentControlOnEnter;
        }

        private void DisconnectDocumentEvents(Document document)
        {
            document.ContentControlBeforeDeleteEvent -= OnContentControlBeforeDelete;
            document.ContentControlOnEnterEvent -= OnContentControlOnEnter;
        }

        private void OnNewDocument(Document document)
        {
            _newestDocument = document;
            GetOpenedDocument(document);
            Raise(DocumentCreated, document);
        }

        private void OnDocumentOpen(Document document)
        {
            _newestDocument = document;
            GetOpenedDocument(document);
            Raise(DocumentOpened, document);
        }

        private void OnDocumentChange()
        {
            // Snapshot of Word's open documents; a document whose close has finished is no longer
            // in it.
            var openDocuments = _application.Word.Documents.Cast<Document>().ToList();
            // A closing document still in Word's list stays in _closingDocuments and is checked
            // again at a later change.
            var closedDocuments = _closingDocuments.Where(d => !openDocuments.Any(d.Equals)).ToList();

            // DocumentChanged is raised only when no close completed. A change that completes
            // closes raises one DocumentClosed for each closed document instead.
            if (closedDocuments.Count == 0)
            {
                Raise(DocumentChanged, _application.Document);
                return;
            }

            foreach (var document in closedDocuments)
            {
                _closingDocuments.Remove(document);
                if (document.Equals(_newestDocument))
                {
                    _newestDocument = null;
                }

                var openedDocument = _openedDocuments.FirstOrDefault(d => d.Document.Equals(document));
                if (openedDocument != null)
                {
                    _openedDocuments.Remove(openedDocument);
                    // Unhooked before Dispose, which disposes the links and the Document wrapper.
                    DisconnectDocumentEvents(openedDocument.Document);
                    openedDocument.Dispose();
                }

                Raise(DocumentClosed, document);
            }
        }

        /// <summary>
        /// A handler's non-null answer sets cancel; with several handlers the last one's answer
        /// counts.
        /// </summary>
        private void OnDocumentBeforeClose(Document document, ref bool cancel)
        {
            // While events are suspended, handlers are not asked, and cancel keeps the value Word
            // passed in.
            if (!_eventsSuspended && DocumentBeforeClose != null)
            {
                var result = DocumentBeforeClose(document);
                if (result.HasValue)
                {
                    cancel = result.Value;
                }
            }

            // The close is noted even while events are suspended, so the later change still
            // removes the document.
            if (!cancel)
            {
                _closingDocuments.Add(document);
            }
        }

        private void OnDocumentBeforeSave(Document document, ref bool saveAsUi, ref bool cancel)
        {
            // Returns without changing saveAsUi or cancel, so Word saves as it would have.
            if (_saveEventHandlerSuspended)
            {
                return;
            }

            Raise(DocumentBeforeSave, document);
        }

        private void OnAfterSave(Document document, bool isSaved, bool isUi, bool isAutoSave, bool isFirstSave)
        {
            // Either switch mutes DocumentSaved.
            if (_eventsSuspended || _saveEventHandlerSuspended)
            {
                return;
            }

            DocumentSaved?.Invoke(document, isSaved, isFirstSave);
        }

        private void OnContentControlBeforeDelete(ContentControl control, bool inUndoRedo)
        {
            if (!_eventsSuspended)
            {
                // Handlers get the active document, which is null when none is open, not a
                // document taken from the control.
                ContentControlBeforeDelete?.Invoke(CurrentDocument?.Document, control);
            }
        }

        private void OnContentControlOnEnter(ContentControl control)
        {
            // Swallowed even while events are suspended. The flag resets, so only one enter is
            // blocked.
            if (_blockNextContentControlEntered)
            {
                _blockNextContentControlEntered = false;
                return;
            }

            if (!_eventsSuspended && ContentControlEntered != null)
            {
                // A handler may delete the control (a copied link's); the handlers after it are
                // not given the deleted control.
                foreach (Action<Document, ContentControl> handler in ContentControlEntered.GetInvocationList())
                {
                    handler(CurrentDocument?.Document, control);
                    try
                    {
                        // Reading Tag from a deleted control throws. The filter catches only that
                        // case; other exceptions propagate.
                        _ = control.Tag;
                    }
                    catch (Exception e) when (e.IsComObjectDeleted())
                    {
                        // Stops the loop, so the remaining handlers do not run for this enter.
                        return;
                    }
                }
            }
        }

        private void Raise(Action<Document> handler, Document document)
        {
            // This gate is shared by Created, Opened, Changed, BeforeSave and Closed.
            if (!_eventsSuspended)
            {
                handler?.Invoke(document);
            }
        }
    }
}
