using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ATE.Common
{
    /// <summary>
    /// Lets another program, e.g. the installer or uninstaller, signal this process through a
    /// window message sent to its top-level windows.
    /// </summary>
    public static class WindowMessage
    {
        private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WndClass
        {
            public uint Style;
            public WndProc WndProc;
            public int ClassExtra;
            public int WindowExtra;
            public IntPtr Instance;
            public IntPtr Icon;
            public IntPtr Cursor;
            public IntPtr Background;
            public string MenuName;
            public string ClassName;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Msg
        {
            public IntPtr HWnd;
            public uint Message;
            public IntPtr WParam;
            public IntPtr LParam;
            public uint Time;
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ushort RegisterClass(ref WndClass wndClass);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int GetMessage(out Msg msg, IntPtr hWnd, uint filterMin, uint filterMax);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref Msg msg);

        [DllImport("user32.dll")]
        private static extern void PostQuitMessage(int exitCode);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        /// <summary>
        /// Blocks the calling thread until the given message reaches a hidden top-level window
        /// created here. The window belongs to this thread, so this thread pumps its messages.
        /// </summary>
        public static void WaitForSignal(uint message)
        {
            WndProc wndProc = (hWnd, msg, wParam, lParam) =>
            {
                if (msg != message)
                    return DefWindowProc(hWnd, msg, wParam, lParam);
                // Handled here, so the window is not destroyed; WM_QUIT ends the loop below.
                PostQuitMessage(0);
                return IntPtr.Zero;
            };
            var wndClass = new WndClass
            {
                WndProc = wndProc,
                Instance = Marshal.GetHINSTANCE(typeof(WindowMessage).Module),
                ClassName = "ATE.Common.WindowMessage." + Guid.NewGuid()
            };
            if (RegisterClass(ref wndClass) == 0)
                throw new Win32Exception();

            // Never shown, and not message-only, so it is found among the process's windows.
            var window = CreateWindowEx(0, wndClass.ClassName, "", 0, 0, 0, 0, 0,
                IntPtr.Zero, IntPtr.Zero, wndClass.Instance, IntPtr.Zero);
            if (window == IntPtr.Zero)
                throw new Win32Exception();

            while (GetMessage(out Msg queued, IntPtr.Zero, 0, 0) > 0)
                DispatchMessage(ref queued);

            DestroyWindow(window);
            GC.KeepAlive(wndProc);
        }
    }
}
