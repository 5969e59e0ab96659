using System.Runtime.InteropServices;

namespace dalnoNex
{
    /// <summary>
    /// Windows' default printer, set through the print spooler.
    /// </summary>
    static class myPrinters
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);
    }
}
