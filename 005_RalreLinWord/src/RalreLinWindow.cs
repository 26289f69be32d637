using System;
using NetOffice.WordApi;

namespace RalreLin.Word
{
    /// <summary>
    /// Word's active window: passes on window activation and tells when the active window handle
    /// changes. Word has no print preview events, so the ribbon raises them through the public
    /// raisers.
    /// </summary>
    public class RalreLinWindow : IRalreLinWindow
    {
        private readonly IApplication _application;
        private IntPtr _lastWindowHandle;

        public event Action<Window> WindowActivated;
        public event Action<IntPtr> WindowHandleUpdated;
        public event Action BeforePrintPreview;
        public event Action AfterPrintPreview;

        /// <summary>
        /// Subscribes to Word at once, so resolve it only after IApplication.SetApplication.
        /// </summary>
        public RalreLinWindow(IApplication application)
        {
            _application = application;
            _application.Word.WindowActivateEvent += OnWindowActivate;
        }

        public bool ProtectedView => _application.Word.ActiveProtectedViewWindow != null;

        public bool UpdateAvailable { get; set; }

        /// <summary>
        /// Zero when no window is open.
        /// </summary>
        public IntPtr ActiveWindowHandle
        {
            get
            {
                using (var window = _application.Window)
                {
                    return window == null ? IntPtr.Zero : new IntPtr(window.Hwnd);
                }
            }
        }

        public void RaiseEventBeforePrintPreview()
        {
            BeforePrintPreview?.Invoke();
        }

        public void RaiseEventAfterPrintPreview()
        {
            AfterPrintPreview?.Invoke();
        }

        private void OnWindowActivate(Document document, Window window)
        {
            WindowActivated?.Invoke(window);

            // Raised only when activation brings another window, not on each return to the same
            // one.
            var handle = new IntPtr(window.Hwnd);
            if (handle == _lastWindowHandle)
            {
                return;
            }

            _lastWindowHandle = handle;
            WindowHandleUpdated?.Invoke(handle);
        }
    }
}
