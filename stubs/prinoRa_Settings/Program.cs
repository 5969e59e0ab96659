// STAND-IN for prinoRa_Settings.exe, the suite's settings program, which is not part of this
// source: evdaVex starts it beside itself when it is not running. This one starts and ends.
namespace prinoRa_Settings
{
    static class Program
    {
        static void Main()
        {
        }
    }
}
