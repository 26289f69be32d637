/*
 * Raises before-save and after-save events around Word document saves, including saves made
 * through the Save As dialog. When Word is visible, the constructor installs a
 * call-window-procedure hook on the current thread and subscribes to Word's DocumentBeforeSave.
 * For each save that is not an autosave, the handler turns background saving off, marks the
 * document unsaved and raises BeforeSave. It then starts a task that, for UI saves, finds the
 * dialog and waits for it to close, and then polls until the save finishes. A manual-reset event
 * makes each new save wait until the previous save's task has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using RalreLin.Common;
using RalreLin.Common.Logging;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using log4net;

namespace RalreLin.Word
{
    public class WordSaveEventsWrapper : IWordSaveEventsWrapper, IDisposable
    {
        /// <summary>
        /// isAutoSave is raised as false in every case here, because Reset is the only code that
        /// assigns _isAutoSave.
        /// </summary>
        public delegate void BeforeSaveHandler(Document document, bool isUi, bool isAutoSave, bool isFirstSave);

        public delegate void AfterSaveHandler(
            Document document, bool isSaved, bool isUi, bool isAutoSave, bool isFirstSave);

        private static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(WordSaveEventsWrapper));
        /// <summary>
        /// Compared exactly with the window text of dialogs owned by the active Word window; a
        /// dialog with any other title is not treated as the save dialog.
        /// </summary>
        private static readonly string[] Titles = { "Save As", "Zapisywanie jako", "Zapisz jako" };
        /// <summary>
        /// Captured when the type is first initialized, on that thread; used to post
        /// RaiseAfterSaveEvent from the worker task.
        /// </summary>
        private static readonly Dispatcher Dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Standard Windows class name for dialog boxes.
        /// </summary>
        private const string DialogClass = "#32770";
        private const string ComboBoxClassName = "ComboBox";
        private const string PdfFileFormatFilter = "*.pdf";
        private const string XpsFileFormatFilter = "*.xps";

        private const int WM_COMMAND = 0x0111;
        private const int WM_DESTROY = 0x0002;

        /// <summary>
        /// Starts signaled so the first save proceeds. It is reset when a non-autosave save starts
        /// and set again in the worker task's finally block.
        /// </summary>
        private readonly ManualResetEventSlim _singleEventMre = new ManualResetEventSlim(true);
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        private readonly IApplication _application;
        private readonly IRalreLinWindow _window;

        private Document _document;
        /// <summary>
        /// The user's Options.BackgroundSave value, held while the wrapper forces it off and
        /// written back by RestoreBackgroundSave.
        /// </summary>
        private bool _preservedBackgroundSave;

        private bool _isUi;
        private bool _isFirstSave;
        private bool _isAutoSave;
        /// <summary>
        /// Set by the hook when a file-format combo box shows PDF or XPS; it lets
        /// WaitForSaveToComplete finish without Document.Saved turning true.
        /// </summary>
        private bool _savedAsPdfOrXps;

        private IntPtr _dialogHandle;
        private IntPtr _hookHandle;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while the native hook holds a pointer to
        /// it.
        /// </summary>
        private NativeMethods.HookProc _hook;

        /// <summary>
        /// Both dialog flags are written by the hook procedure and read by the polling worker task.
        /// </summary>
        private bool _isDialogCanceled;
        private bool _isDialogDestroyed;
        /// <summary>
        /// Replaced for each save; cancelling it at the start of the next save ends the previous
        /// task's waiting loops.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        public event BeforeSaveHandler BeforeSave;
        public event AfterSaveHandler AfterSave;
        public event Action SaveCompleted;

        public WordSaveEventsWrapper(IApplication application, IRalreLinWindow window)
        {
            _application = application;
            _window = window;

            // With Word hidden, no hook or save subscription is installed, so no events are ever
            // raised.
            if (!_application.Word.Visible)
            {
                return;
            }

            AttachUiHooks();
            application.Word.DocumentBeforeSaveEvent += DocumentBeforeSave;
        }

        public void Dispose()
        {
            _application.Word.DocumentBeforeSaveEvent -= DocumentBeforeSave;

            // The hook handle is zero when the constructor returned early, so unhooking happens
            // only if a hook was installed.
            if (_hookHandle != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(_hookHandle);
            }

            _singleEventMre.Dispose();
        }

        private void AttachUiHooks()
        {
            // WH_CALLWNDPROC on the current thread id sees messages sent to windows of this
            // thread, which is how dialog commands and destruction are observed.
            _hook = SetDialogValuesFromWindowMessage;
            _hookHandle = NativeMethods.SetWindowsHookEx(
                NativeMethods.HookType.WH_CALLWNDPROC, _hook, IntPtr.Zero, (uint)AppDomain.GetCurrentThreadId());
        }

        private void DocumentBeforeSave(Document document, ref bool ui, ref bool cancel)
        {
            // Stops the previous task's loops first; Wait then blocks until that task's finally
            // sets the event.
            _cancellationTokenSource?.Cancel();

            _singleEventMre.Wait();
            _document = _application.Document;

            // Cleared before the autosave check, so an autosave does not carry over the flag from
            // an earlier save.
            _savedAsPdfOrXps = false;

            if (IsAutoSave(ui))
            {
                Logger.Debug("Autosave, skipping events.");
                return;
            }

            _singleEventMre.Reset();

            Reset();
            SetAndPreserveBackgroundSave();
            _isUi = ui;
            SetFirstSave();
            // Saved is forced to false so that it turns true only once Word finishes writing;
            // WaitForSaveToComplete polls for that change.
            MarkDocumentAsUnsaved();

            RaiseBeforeSaveEvent();

            _cancellationTokenSource = new CancellationTokenSource();

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Logger.Debug("Thread started.");
                    if (_isUi)
                    {
                        // Only UI saves wait for the dialog; other saves go straight to polling
                        // Document.Saved.
                        WaitForUiToComplete(_cancellationTokenSource.Token);
                    }

                    WaitForSaveToCompleteAndRaiseEvents(_cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                finally
                {
                    _singleEventMre.Set();
                    Logger.Debug("Thread finished.");
                }
            }, _cancellationTokenSource.Token);
        }

        private void SetFirstSave()
        {
            // A document with an empty or blank Path has never been written to disk, so for a new
            // document this gives true.
            _isFirstSave = _document != null && string.IsNullOrWhiteSpace(_document.Path);
        }

        private bool IsAutoSave(bool ui)
        {
            // Word 2013 and later expose Document.IsInAutosave; older versions are asked through
            // the late-bound WordBasic object below.
            if (_application.Version >= (float)WordVersion.Word2013)
            {
                return _document != null && _document.IsInAutosave;
            }

            // این روش برای نسخه های قدیمی ورد هست
            // https://docs.microsoft.com/en-us/office/vba/api/word.basic(object).isautosaveevent
            object wordBasic = null;
            try
            {
                wordBasic = NetOffice.Core.Default.Invoker.PropertyGet(_application.Word, "WordBasic");
                object isAutosaveObject = wordBasic.GetType().InvokeMember(
                    "IsAutosaveEvent", System.Reflection.BindingFlags.GetProperty, null, wordBasic, null);

                // Any result that is not a short becomes null and compares unequal to 1; for
                // example, 1 gives true and 0 gives false.
                int? isAutosave = isAutosaveObject as short?;
                return isAutosave == 1;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                if (wordBasic != null)
                {
                    Marshal.ReleaseComObject(wordBasic);
                }
            }

            Logger.Warn("Cannot determine if autosave.");
            // The first-save flag is taken for this save, and ui is this save's own. The throw
            // happens before the event is reset, so later saves are not blocked.
            SetFirstSave();
            // As a fallback, a never-saved document saved without UI counts as an autosave; every
            // other case throws out of the handler.
            if (_isFirstSave && !ui)
            {
                return true;
            }

            throw new NotSupportedException("Cannot determine if autosave.");
        }

        private void Reset()
        {
            // Clears the per-save flags; _isFirstSave is set again by SetFirstSave, and
            // _savedAsPdfOrXps was already cleared by the caller.
            _isAutoSave = _isUi = _isDialogCanceled = _isDialogDestroyed = false;
            _dialogHandle = IntPtr.Zero;
        }

        private void SetAndPreserveBackgroundSave()
        {
            using (var options = _application.Word.Options)
            {
                _preservedBackgroundSave = options.BackgroundSave;
                options.BackgroundSave = false;
            }
        }

        private void MarkDocumentAsUnsaved()
        {
            _document.Saved = false;
        }

        private void RaiseBeforeSaveEvent()
        {
            if (BeforeSave != null)
            {
                BeforeSave(_document, _isUi, _isAutoSave, _isFirstSave);
            }
        }

        private void WaitForUiToComplete(CancellationToken token)
        {
            // No dialog was found, either because the document became saved first or because the
            // token was cancelled, so there is no WM_DESTROY to wait for.
            if (!WaitAndSetUiHandle(token))
            {
                return;
            }

            // Spins in 1 ms steps until the hook sees WM_DESTROY for the dialog; this loop does
            // not check the token.
            while (!_isDialogDestroyed)
            {
                Thread.Sleep(1);
            }
        }

        private bool WaitAndSetUiHandle(CancellationToken token)
        {
            // Passed to EnumWindows as its lParam and compared with each candidate's parent, so
            // only dialogs owned by the active Word window match.
            var parentHwnd = _window.ActiveWindowHandle;

            bool isHandleFound = false;
            while (!isHandleFound && !token.IsCancellationRequested)
            {
                try
                {
                    // A true Saved value means the save finished before any dialog was found. COM
                    // errors from the read are ignored and the search continues.
                    if (_document.Saved)
                    {
                        break;
                    }
                }
                catch { }

                // Returning true continues the enumeration; returning false stops it at the
                // matching dialog.
                NativeMethods.EnumWindows((hwnd, param) =>
                {
                    var className = new StringBuilder(256);
                    NativeMethods.GetClassName(hwnd, className, 256);
                    if (className.ToString() != DialogClass)
                    {
                        return true;
                    }

                    var parent = NativeMethods.GetParent(hwnd);
                    if (param != parent)
                    {
                        return true;
                    }

                    var length = NativeMethods.GetWindowTextLength(hwnd);
                    // One extra character leaves room for the null terminator.
                    var windowText = new StringBuilder(length + 1);
                    NativeMethods.GetWindowText(hwnd, windowText, windowText.Capacity);
                    if (!Titles.Contains(windowText.ToString()))
                    {
                        return true;
                    }

                    _dialogHandle = hwnd;
                    isHandleFound = true;
                    return false;
                }, parentHwnd);

                Thread.Sleep(1);
            }

            return isHandleFound;
        }

        private IntPtr SetDialogValuesFromWindowMessage(int code, IntPtr wParam, IntPtr lParam)
        {
            // lParam points to a CWPSTRUCT describing a message sent to a window on this thread.
            var msg = (NativeMethods.CwpStruct)Marshal.PtrToStructure(lParam, typeof(NativeMethods.CwpStruct));
            if (msg.Hwnd != _dialogHandle)
            {
                return NativeMethods.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
            }

            if (msg.Message == WM_COMMAND)
            {
                // The high word is the notification code and the low word is the control id; for
                // example, wParam 0x00000002 gives high 0 and low 2.
                var high = (short)((long)msg.WParam >> 16);
                var low = (short)(long)msg.WParam;
                //Cancel button: notification 0, control id 2 (IDCANCEL)
                if (high == 0 && low == 2)
                {
                    _isDialogCanceled = true;
                }
                // Runs on every command sent to the dialog; once any check finds PDF or XPS, the
                // flag stays true for the rest of this save.
                CheckIfPdfOrXpsFileFormat(msg.Hwnd);
            }
            else if (msg.Message == WM_DESTROY)
            {
                _isDialogDestroyed = true;
            }

            // Every message is passed on to the next hook, whether or not it was inspected.
            return NativeMethods.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
        }

        private void WaitForSaveToCompleteAndRaiseEvents(CancellationToken token)
        {
            try
            {
                // False means the token was cancelled or no documents remain; the document wrapper
                // is then disposed and AfterSave is not raised.
                if (!WaitForSaveToComplete(token))
                {
                    _document.Dispose();
                    return;
                }

                Dispatcher.BeginInvoke((Action)RaiseAfterSaveEvent);
                _cancellationTokenSource = null;
            }
            finally
            {
                RestoreBackgroundSave();
            }
        }

        private bool WaitForSaveToComplete(CancellationToken token)
        {
            // If the user cancels the dialog, the loop ends and returns true, so AfterSave still
            // runs and reports whatever Saved then holds.
            while (!_isDialogCanceled)
            {
                try
                {
                    using (var documents = _application.Word.Documents)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return false;
                        }
                        // A count of zero means every document was closed, so the save cannot be
                        // confirmed.
                        if (documents.Count == 0)
                        {
                            return false;
                        }
                        if (_document.Saved || _savedAsPdfOrXps)
                        {
                            // Only the final return and this one come back true.
                            return true;
                        }
                    }
                }
                catch { }

                // COM errors, for example while Word is busy writing, are swallowed and the check
                // is retried after 1 ms.
                Thread.Sleep(1);
            }

            return true;
        }

        private void FindSaveDialogComboBoxes(IntPtr hWnd, List<IntPtr> comboBoxHandles)
        {
            // Walks the child windows depth first; the children of a combo box are not searched.
            var childHandle = NativeMethods.GetWindow(hWnd, NativeMethods.GetWindowRelationship.GW_CHILD);
            while (childHandle != IntPtr.Zero)
            {
                var className = new StringBuilder(256);
                NativeMethods.GetClassName(childHandle, className, 256);
                if (className.ToString() == ComboBoxClassName)
                {
                    comboBoxHandles.Add(childHandle);
                }
                else
                {
                    FindSaveDialogComboBoxes(childHandle, comboBoxHandles);
                }

                childHandle = NativeMethods.GetWindow(childHandle, NativeMethods.GetWindowRelationship.GW_HWNDNEXT);
            }
        }

        private void CheckIfPdfOrXpsFileFormat(IntPtr dialogHwnd)
        {
            var comboBoxHandles = new List<IntPtr>();
            FindSaveDialogComboBoxes(dialogHwnd, comboBoxHandles);
            foreach (var hwnd in comboBoxHandles)
            {
                var length = NativeMethods.GetWindowTextLength(hwnd);
                var windowText = new StringBuilder(length + 1);
                NativeMethods.GetWindowText(hwnd, windowText, windowText.Capacity);

                var text = windowText.ToString();
                // A filter entry is matched by its text, such as an entry listing *.pdf.
                if (text.Contains(PdfFileFormatFilter) || text.Contains(XpsFileFormatFilter))
                {
                    _savedAsPdfOrXps = true;
                    break;
                }
            }
        }

        private void RaiseAfterSaveEvent()
        {
            var afterSave = AfterSave;
            // Handlers are skipped if the document wrapper was already disposed.
            if (!_document.IsDisposed)
            {
                bool isSaved;
                try
                {
                    isSaved = _document.Saved;
                    if (afterSave != null)
                    {
                        afterSave(_document, isSaved, _isUi, _isAutoSave, _isFirstSave);
                    }
                    if (isSaved)
                    {
                        // Saved is read before the handlers run; if it was true, it is set back to
                        // true afterward, in case a handler changed the document.
                        _document.Saved = true;
                    }
                }
                catch (COMException) { }
            }

            // Posted to the instance dispatcher even when the handlers were skipped or a COM error
            // occurred, so SaveCompleted follows every AfterSave attempt.
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _document.Dispose();
                RaiseSaveCompleted();
            }));
        }

        private void RaiseSaveCompleted()
        {
            if (SaveCompleted != null)
            {
                SaveCompleted();
            }
        }

        private void RestoreBackgroundSave()
        {
            if (_application == null)
                return;
            using (var options = _application.Word.Options)
            {
                // Writes back the value saved by SetAndPreserveBackgroundSave for this save.
                options.BackgroundSave = _preservedBackgroundSave;
            }
        }
    }
}
