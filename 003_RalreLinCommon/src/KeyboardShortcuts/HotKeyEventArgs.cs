/*
 * Carries a hot key and its modifier flags to event handlers, either passed in directly or
 * unpacked from one packed message parameter.
 */
using System;

namespace RalreLin.Common.KeyboardShortcuts
{
    public class HotKeyEventArgs : EventArgs
    {
        public readonly System.Windows.Forms.Keys Key;
        public readonly KeyModifiers Modifiers;

        public HotKeyEventArgs(System.Windows.Forms.Keys key, KeyModifiers modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public HotKeyEventArgs(IntPtr hotKeyParam)
        {
            // Casting the 64-bit value to uint keeps its low 32 bits. The high 16 bits become the
            // key and the low 16 bits the modifiers, so 0x00410002 gives key 0x41 and modifiers 2.
            uint param = (uint)hotKeyParam.ToInt64();
            Key = (System.Windows.Forms.Keys)((param & 0xffff0000) >> 16);
            Modifiers = (KeyModifiers)(param & 0x0000ffff);
        }
    }
}
