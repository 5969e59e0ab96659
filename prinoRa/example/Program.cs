using System;
using System.Linq;
using System.Reflection;
using OnlineBooking.SDK;

namespace OnlineBooking.Example
{
    /// <summary>
    /// Example host of the booking SDK:
    ///   BookingExample.exe create|view [ParameterName=value ...]
    /// calls CreateBooking or ViewBookings with the named fields; the fields not given stay empty.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            MethodInfo method = typeof(IBookingsManager).GetMethod(args[0] == "view" ? "ViewBookings" : "CreateBooking");
            object[] fields = method.GetParameters()
                .Select(p => (object)(args.Where(a => a.StartsWith(p.Name + "=")).Select(a => a.Substring(p.Name.Length + 1)).LastOrDefault() ?? ""))
                .ToArray();
            try
            {
                method.Invoke(new BookingsManager(), fields);
                Console.WriteLine(method.Name + " returned.");
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(method.Name + " ended in its error path: " + e.InnerException.Message);
                return 1;
            }
        }
    }
}
