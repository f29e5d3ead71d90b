using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WordPressUploader.IxneTra.Presentation
{
    /// <summary>
    /// Gives a window the system drop shadow through the Desktop Window Manager.
    /// </summary>
    public class DropShadowWindow
    {
        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int DWMNCRP_ENABLED = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Margins margins);

        /// <summary>
        /// The shadow is applied once the window has its handle; where the Desktop Window Manager
        /// is not available the window is left as it is.
        /// </summary>
        public static void DropShadowToWindow(Window window)
        {
            window.SourceInitialized += delegate
            {
                try
                {
                    IntPtr hwnd = new WindowInteropHelper(window).Handle;
                    int policy = DWMNCRP_ENABLED;
                    if (DwmSetWindowAttribute(hwnd, DWMWA_NCRENDERING_POLICY, ref policy, sizeof(int)) == 0)
                    {
                        Margins margins = new Margins { Left = 1, Right = 1, Top = 1, Bottom = 1 };
                        DwmExtendFrameIntoClientArea(hwnd, ref margins);
                    }
                }
                catch (DllNotFoundException)
                {
                    // No Desktop Window Manager before Windows Vista.
                }
            };
        }
    }
}
