using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SetHeartyCalibration
{
    /// <summary>
    /// ウィンドウをクリップボードのフォーマットリスナーに登録し、
    /// クリップボードが変わるたびに DrawClipboard を発生させる。Dispose で登録を外す。
    /// </summary>
    public class ClipboardWatcher : IDisposable
    {
        const int WM_CLIPBOARDUPDATE = 0x031D;

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        private IntPtr hWnd;
        private HwndSource source;

        public event EventHandler DrawClipboard;

        public ClipboardWatcher(IntPtr handle)
        {
            hWnd = handle;
            source = HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
            AddClipboardFormatListener(hWnd);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE && DrawClipboard != null)
            {
                DrawClipboard(this, EventArgs.Empty);
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            if (source != null)
            {
                RemoveClipboardFormatListener(hWnd);
                source.RemoveHook(WndProc);
                source = null;
            }
        }
    }
}
