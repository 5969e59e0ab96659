using System;
using System.Windows.Forms;

namespace evdaVex
{
    //Creates a wrapper class around the currently running word instance, thereby allowing placement of the dialog box on top of the word window
    public class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Handle of the window to use as a dialog owner; it is never changed after construction.
        /// </summary>
        private IntPtr _hwnd;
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
