using System;
using System.Runtime.InteropServices;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.Common.Hooks
{
    /// <summary>
    /// user32 calls of the low-level mouse and keyboard hooks.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WH_KEYBOARD_LL = 13;
        public const int WH_MOUSE_LL = 14;

        public delegate IntPtr LowLevelHookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelHookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Installs a hook for the whole desktop; low-level hooks are called on the installing
        /// thread, which must pump messages (the UI thread does).
        /// </summary>
        public static IntPtr SetHook(int idHook, LowLevelHookProc proc)
        {
            IntPtr handle = SetWindowsHookEx(idHook, proc, GetModuleHandle(null), 0);
            if (handle == IntPtr.Zero)
            {
                Logger.Error("SetWindowsHookEx {idHook} failed with error {error}", idHook, Marshal.GetLastWin32Error());
            }
            return handle;
        }
    }
}
