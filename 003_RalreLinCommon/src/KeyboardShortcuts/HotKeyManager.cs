/*
 * Keeps hot keys in a list with ids that only grow, and registers them with Windows on whatever
 * window handle it holds at the time. A key added before a window is assigned is only stored.
 * OnWindowActivateHandler then unregisters every key from the old window, releases that window,
 * attaches to the new one and registers each key again. WndProc matches each WM_HOTKEY to a stored
 * entry by key and modifiers and calls that entry's handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;

namespace RalreLin.Common.KeyboardShortcuts
{
    /// <summary>
    /// Registers hot keys on Word's window with RegisterHotKey and listens for WM_HOTKEY by
    /// subclassing that window. Registered keys follow Word's active window.
    /// </summary>
    public class HotKeyManager : NativeWindow, IHotKeyManager
    {
        private const int WmHotKey = 0x0312;

        private static readonly ILog Logger = Logging.Logger.GetLoggerInstance(typeof(HotKeyManager));

        private readonly List<HotKey> _hotKeys = new List<HotKey>();
        /// <summary>
        /// Ids start at 1 and only grow, so each entry has its own id on the window, and
        /// unregistering goes by that id.
        /// </summary>
        private int _nextId = 1;

        public void RegisterHotKey(Keys key, KeyModifiers modifiers, EventHandler<HotKeyEventArgs> handler)
        {
            var hotKey = new HotKey { Id = _nextId++, Key = key, Modifiers = modifiers, Handler = handler };
            _hotKeys.Add(hotKey);

            // Without a window, the key waits in the list until the next activation registers it.
            // Here, a refused registration throws to the caller, but the entry stays listed.
            if (Handle != IntPtr.Zero)
            {
                Register(hotKey);
            }
        }

        public void OnWindowActivateHandler(int windowHandle)
        {
            var handle = new IntPtr(windowHandle);
            // The same window again already has its keys registered, so nothing is redone.
            if (handle == Handle)
            {
                return;
            }

            if (Handle != IntPtr.Zero)
            {
                try
                {
                    _hotKeys.ForEach(h => NativeMethods.UnregisterHotKey(Handle, h.Id));
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    Logger.Warn("Hot keys are not available.", e);
                }

                // Detaching ends the subclassing, so WndProc stops seeing the old window's
                // messages.
                ReleaseHandle();
            }

            // A zero handle leaves the manager without a window. The keys stay listed for the next
            // activation.
            if (handle == IntPtr.Zero)
            {
                return;
            }

            AssignHandle(handle);
            foreach (var hotKey in _hotKeys)
            {
                try
                {
                    Register(hotKey);
                }
                catch (Exception e) when (e is Win32Exception || e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    Logger.Warn("Hot key " + hotKey.Modifiers + "+" + hotKey.Key + " not registered.", e);
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WmHotKey)
            {
                var args = new HotKeyEventArgs(m.LParam);
                // The id in WParam is not consulted. With duplicate combinations, only the first
                // matching entry's handler runs.
                var hotKey = _hotKeys.Find(h => h.Key == args.Key && h.Modifiers == args.Modifiers);
                hotKey?.Handler?.Invoke(this, args);
            }

            // Every message, hot key or not, still reaches the window's own procedure.
            base.WndProc(ref m);
        }

        private void Register(HotKey hotKey)
        {
            if (!NativeMethods.RegisterHotKey(Handle, hotKey.Id, (uint)hotKey.Modifiers, (uint)hotKey.Key))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private class HotKey
        {
            public int Id { get; set; }
            public Keys Key { get; set; }
            public KeyModifiers Modifiers { get; set; }
            public EventHandler<HotKeyEventArgs> Handler { get; set; }
        }
    }
}
