using System;

namespace RalreLin.Common.KeyboardShortcuts
{
    /// <summary>
    /// Modifier flags with the values RegisterHotKey takes and WM_HOTKEY reports.
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }
}
