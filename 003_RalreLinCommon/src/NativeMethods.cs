/*
 * Declares Win32 and Simple MAPI entry points as P/Invoke signatures, with the delegates, enums,
 * constants and sequential layouts they use. The hook delegate and CwpStruct go with
 * SetWindowsHookEx and CallNextHookEx; GetWindow, EnumWindows, GetClassName and GetWindowText walk
 * and identify windows; the three MAPI classes are filled in, linked by pointers and passed to
 * MAPISendMail. Field order and types in each layout must match the native structure, since
 * marshalling copies fields by position.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RalreLin.Common
{
    /// <summary>
    /// Windows API calls the add-in makes: window lookup and hooks for Word's dialogs, hot keys on
    /// Word's window, and Simple MAPI to hand files to the mail client.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The delegate given to SetWindowsHookEx must stay referenced while the hook is installed,
        /// or the garbage collector may collect the delegate that native code still calls.
        /// </summary>
        public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        public enum HookType
        {
            /// <summary>
            /// 4 is the Windows value for a hook that sees each message before the target window
            /// procedure handles it.
            /// </summary>
            WH_CALLWNDPROC = 4
        }

        public enum GetWindowRelationship : uint
        {
            /// <summary>
            /// GW_CHILD gives a window's first child and GW_HWNDNEXT its next sibling, so together
            /// they walk a window's children.
            /// </summary>
            GW_HWNDNEXT = 2,
            GW_CHILD = 5
        }

        /// <summary>
        /// The message a WH_CALLWNDPROC hook receives, field for field as CWPSTRUCT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CwpStruct
        {
            public IntPtr LParam;
            public IntPtr WParam;
            public int Message;
            public IntPtr Hwnd;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why installing or removing a hook
        /// failed.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(HookType hookType, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// The length excludes the terminating null, so the StringBuilder passed to GetWindowText
        /// needs one more character.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowRelationship uCmd);

        /// <summary>
        /// Fails when the key combination is already registered; id tells this window's WM_HOTKEY
        /// messages apart.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Flags of MAPISendMail: show the mail client's compose window and log on if needed.
        /// </summary>
        public const uint MapiLogonUi = 0x00000001;
        public const uint MapiDialog = 0x00000008;

        /// <summary>
        /// Simple MAPI result codes: 0 success, 1 the user cancelled, 2 and above failures.
        /// </summary>
        public const int MapiUserAbort = 1;
        public const int MapiEFailure = 2;

        public const int MapiTo = 1;

        /// <summary>
        /// Classes rather than structs, so MAPISendMail receives a pointer to the message;
        /// CharSet.Ansi marshals each string as an ANSI character pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class MapiMessage
        {
            /// <summary>
            /// Reserved and the unset string fields keep their defaults of 0 and null.
            /// </summary>
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationId;
            public int Flags;
            /// <summary>
            /// Pointers to unmanaged blocks that the caller allocates; zero means none.
            /// </summary>
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class MapiRecipDesc
        {
            public int Reserved;
            public int RecipClass;
            public string Name;
            public string Address;
            public int EidSize;
            public IntPtr EntryId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position;
            public string PathName;
            public string FileName;
            /// <summary>
            /// Left zero, so no file type descriptor is passed.
            /// </summary>
            public IntPtr FileType;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        public static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, uint flags, uint reserved);
    }
}
