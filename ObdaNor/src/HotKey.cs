/*
 * Registers and frees system-wide hot keys through user32. A key plus modifiers is bound to a
 * window handle under an id, and the same handle and id free it.
 */
using System;
using System.Runtime.InteropServices;

namespace ObdaNor
{
    /// <summary>
    /// System-wide hot keys: a key with its modifiers is registered for a window under an id.
    /// </summary>
    public class HotKey
    {
        /// <summary>
        /// Flags, so modifiers combine by bitwise OR; Ctrl | Shift gives 6.
        /// </summary>
        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            WindowsKey = 8
        }

        public enum Keys
        {
            Q = 0x51
        }

        /// <summary>
        /// SetLastError keeps the Win32 error code, so Marshal.GetLastWin32Error can read it after
        /// a false return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public static bool RegKey(IntPtr hWnd, int id, KeyModifiers modifiers, Keys key)
        {
            return RegisterHotKey(hWnd, id, modifiers, key);
        }

        public static bool UnRegKey(IntPtr hWnd, int id)
        {
            return UnregisterHotKey(hWnd, id);
        }
    }
}
