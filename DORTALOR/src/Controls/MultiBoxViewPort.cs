/*
 * Wraps an existing native window handle as a WPF HwndHost. BuildWindowCore hands back the stored
 * handle instead of creating a window, and DestroyWindowCore destroys it. Every message reaching
 * WndProc raises SelectionChanged and returns zero without setting handled.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace DORTALOR.Controls
{
    class MultiBoxViewPort : HwndHost
    {
        private IntPtr _hwnd = IntPtr.Zero;

        public MultiBoxViewPort(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            return new HandleRef(this, _hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            NativeMethods.DestroyWindow(hwnd.Handle);
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            SelectionChanged?.Invoke(this, new EventArgs());
            return IntPtr.Zero;
        }

        public event EventHandler SelectionChanged;
    }
}
