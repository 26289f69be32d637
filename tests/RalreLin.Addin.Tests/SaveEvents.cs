using System;
using NetOffice.WordApi;
using RalreLin.Word;

namespace RalreLin.Addin.Tests
{
    /// <summary>
    /// Stands in for WordSaveEventsWrapper, which watches Word's Save As dialog through user32
    /// hooks that Mono lacks. Saved reports the save a test has just made, as the wrapper does once
    /// Word has written the file: isSaved from Document.Saved, not from the user interface, no
    /// autosave.
    /// </summary>
    internal sealed class SaveEvents : IWordSaveEventsWrapper
    {
        public event WordSaveEventsWrapper.BeforeSaveHandler BeforeSave;
        public event WordSaveEventsWrapper.AfterSaveHandler AfterSave;
        public event Action SaveCompleted;

        public void Saved(Document document, bool isFirstSave)
        {
            AfterSave?.Invoke(document, document.Saved, false, false, isFirstSave);
            SaveCompleted?.Invoke();
        }

        public void Dispose()
        {
        }
    }
}
