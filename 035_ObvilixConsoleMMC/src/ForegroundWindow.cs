using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Hands dialogs whatever window is in the foreground at the moment Handle is read, not at
    /// creation time.
    /// </summary>
    public class ForegroundWindow : IWin32Window
    {
        private ForegroundWindow() { }

        // Gets the handle of the current foreground window.
        // When the window is unparented, GetActiveWindow would return the window
        // handle of the window;however, calling ShowDialog on such a window
        // would cause an exception to be raised since the window is not visible,
        // and thus cannot be parented to. Using the Win32 GetForegroundWindow()
        // API to get the handle instead gets around this issue.
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Single shared instance; the private constructor keeps callers on Instance.
        /// </summary>
        private static ForegroundWindow _window = new ForegroundWindow();

        public static IWin32Window Instance
        {
            get { return _window; }
        }

        #region IWin32Window Members

        /// <summary>
        /// Queried on every access, so two reads can return different handles if focus moves in
        /// between.
        /// </summary>
        public IntPtr Handle
        {
            get { return GetForegroundWindow(); }
        }

        #endregion
    }
}
