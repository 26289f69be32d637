using System;
using System.Windows.Forms;

namespace RalreLin.Common.KeyboardShortcuts
{
    /// <summary>
    /// System-wide shortcuts registered on Word's window, so they work while Word has the focus.
    /// </summary>
    public interface IHotKeyManager
    {
        /// <summary>
        /// Registers the key on Word's current window and calls handler when it is pressed.
        /// Throws Win32Exception when Windows refuses the registration.
        /// </summary>
        void RegisterHotKey(Keys key, KeyModifiers modifiers, EventHandler<HotKeyEventArgs> handler);

        /// <summary>
        /// Moves every registered key to the window Word has just activated.
        /// </summary>
        void OnWindowActivateHandler(int windowHandle);
    }
}
