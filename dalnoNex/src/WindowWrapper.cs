/*
 * Wraps a raw window handle as an IWin32Window, letting GetDoc parent message boxes to the
 * progress dialog's window.
 */
using System;
using System.Windows.Forms;

namespace dalnoNex
{
    /// <summary>
    /// Wraps HWND into IWin32Window
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
