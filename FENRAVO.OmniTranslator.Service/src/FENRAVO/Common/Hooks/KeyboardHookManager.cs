using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FENRAVO.Common.Hooks.Modules.Keyboard.Shortcut;

namespace FENRAVO.Common.Hooks
{
    /// <summary>
    /// Low-level keyboard hook, set while at least one module is registered; every key press and
    /// release is handed to the modules with the modifier keys then held (Keys layout: key code |
    /// Shift | Control | Alt).
    /// </summary>
    public static class KeyboardHookManager
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;
        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;
        private const int VK_MENU = 0x12;

        // Kept in a field so the delegate given to user32 is not collected while the hook is set.
        private static readonly NativeMethods.LowLevelHookProc sHookProc = HookCallback;
        private static readonly List<KeyboardHotKeyModule> sModules = new List<KeyboardHotKeyModule>();
        private static IntPtr sHookHandle = IntPtr.Zero;

        public static void Register(KeyboardHotKeyModule module)
        {
            sModules.Add(module);
            if (sHookHandle == IntPtr.Zero)
            {
                sHookHandle = NativeMethods.SetHook(NativeMethods.WH_KEYBOARD_LL, sHookProc);
            }
        }

        public static void UnRegister(KeyboardHotKeyModule module)
        {
            sModules.Remove(module);
            if (sModules.Count == 0 && sHookHandle != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(sHookHandle);
                sHookHandle = IntPtr.Zero;
            }
        }

        private static bool IsDown(int virtualKey)
        {
            return (NativeMethods.GetAsyncKeyState(virtualKey) & 0x8000) != 0;
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            int message = wParam.ToInt32();
            if (nCode >= 0 && (message == WM_KEYDOWN || message == WM_SYSKEYDOWN || message == WM_KEYUP || message == WM_SYSKEYUP))
            {
                // KBDLLHOOKSTRUCT starts with the virtual key code.
                int keyData = Marshal.ReadInt32(lParam);
                if (IsDown(VK_SHIFT)) keyData |= (int)Keys.Shift;
                if (IsDown(VK_CONTROL)) keyData |= (int)Keys.Control;
                if (IsDown(VK_MENU)) keyData |= (int)Keys.Alt;

                // A copy, so a module may unregister itself from its handler.
                foreach (KeyboardHotKeyModule module in sModules.ToArray())
                {
                    module.OnKey(keyData, message == WM_KEYDOWN || message == WM_SYSKEYDOWN);
                }
            }
            return NativeMethods.CallNextHookEx(sHookHandle, nCode, wParam, lParam);
        }
    }
}
