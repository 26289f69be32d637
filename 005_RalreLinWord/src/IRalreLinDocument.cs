/*
 * Declares the document-level view of Word: support and protection flags, the current
 * IOpenedDocument, and events for document lifetime, saving and content controls. Paired calls
 * connect, disconnect, suspend and resume those events.
 */
using System;
using NetOffice.WordApi;
namespace RalreLin.Word
{
    public interface IRalreLinDocument
    {
        bool Supported { get; }
        bool IsProtected { get; }
        IOpenedDocument CurrentDocument { get; }

        event Action<NetOffice.WordApi.Document> DocumentCreated;
        event Action<NetOffice.WordApi.Document> DocumentOpened;
        event Action<NetOffice.WordApi.Document>  DocumentChanged;
        event Action<NetOffice.WordApi.Document> DocumentBeforeSave;
        event Action<NetOffice.WordApi.Document, bool, bool> DocumentSaved;
        /// <summary>
        /// Unlike the other events this one is a Func, so each handler returns a nullable bool that
        /// reaches whoever raises it.
        /// </summary>
        event Func<NetOffice.WordApi.Document, bool?> DocumentBeforeClose;
        event Action<NetOffice.WordApi.Document> DocumentClosed;
        event Action<NetOffice.WordApi.Document, NetOffice.WordApi.ContentControl> ContentControlBeforeDelete;
        event Action<NetOffice.WordApi.Document, NetOffice.WordApi.ContentControl> ContentControlEntered;

        void ConnectEvents();
        void DisconnectEvents();
        void SuspendEvents();
        void ResumeEvents();
        void SuspendSaveEventHandler();
        void ResumeSaveEventHandler();
        /// <summary>
        /// The document parameter defaults to null, so a call may omit it.
        /// </summary>
        void CloseDocumentWithoutSave(NetOffice.WordApi.Document document = null);
        void FocusNewestDocument();
        void UndoClear();
        void BlockNextContentControlEntered();
        void InvokeDocumentChangeHandler();
        void ScreenUpdating(bool value);
    }
}
