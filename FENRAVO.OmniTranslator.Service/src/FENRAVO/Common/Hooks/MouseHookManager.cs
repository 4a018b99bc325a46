using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FENRAVO.Common.Hooks.Modules.Mouse.Stop;

namespace FENRAVO.Common.Hooks
{
    /// <summary>
    /// Low-level mouse hook: while started, every pointer move is raised as MouseMove and handed to
    /// the registered modules.
    /// </summary>
    public static class MouseHookManager
    {
        private const int WM_MOUSEMOVE = 0x0200;

        // Kept in a field so the delegate given to user32 is not collected while the hook is set.
        private static readonly NativeMethods.LowLevelHookProc sHookProc = HookCallback;
        private static readonly List<MouseStopModule> sModules = new List<MouseStopModule>();
        private static IntPtr sHookHandle = IntPtr.Zero;

        public static event MouseEventHandler MouseMove;

        public static void Register(MouseStopModule module)
        {
            lock (sModules)
            {
                sModules.Add(module);
            }
        }

        public static void Start()
        {
            if (sHookHandle == IntPtr.Zero)
            {
                sHookHandle = NativeMethods.SetHook(NativeMethods.WH_MOUSE_LL, sHookProc);
            }
        }

        public static void Stop()
        {
            if (sHookHandle != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(sHookHandle);
                sHookHandle = IntPtr.Zero;
            }
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam.ToInt32() == WM_MOUSEMOVE)
            {
                // MSLLHOOKSTRUCT starts with the screen point (x, y).
                var position = new Point(Marshal.ReadInt32(lParam), Marshal.ReadInt32(lParam, 4));

                MouseMove?.Invoke(null, new MouseEventArgs(MouseButtons.None, 0, position.X, position.Y, 0));

                lock (sModules)
                {
                    foreach (MouseStopModule module in sModules)
                    {
                        module.OnMouseMove(position);
                    }
                }
            }
            return NativeMethods.CallNextHookEx(sHookHandle, nCode, wParam, lParam);
        }
    }
}
