/*
 * Declares window-level events for activation, handle updates and print preview, with members that
 * raise the two preview events and read a protected-view flag and a window handle.
 */
using System;
using NetOffice.WordApi;
namespace RalreLin.Word
{
    public interface IRalreLinWindow
    {
        event Action<Window> WindowActivated;
        event Action<IntPtr> WindowHandleUpdated;
        event Action BeforePrintPreview;
        event Action AfterPrintPreview;
        bool ProtectedView { get; }
        bool UpdateAvailable { get; set; }
        IntPtr ActiveWindowHandle { get; }

        void RaiseEventBeforePrintPreview();
        void RaiseEventAfterPrintPreview();
    }
}
