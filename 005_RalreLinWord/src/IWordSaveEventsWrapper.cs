/*
 * Declares before-save, after-save and completion events, using delegate types nested in
 * WordSaveEventsWrapper, and is disposable.
 */
using System;

namespace RalreLin.Word
{
    public interface IWordSaveEventsWrapper : IDisposable
    {
        event WordSaveEventsWrapper.BeforeSaveHandler BeforeSave;
        event WordSaveEventsWrapper.AfterSaveHandler AfterSave;
        event Action SaveCompleted;
    }
}
