/*
 * Starts the Windows Forms message loop around Context, at most once per session, guarded by a
 * named mutex built from the assembly GUID; a second launch skips the loop and only logs
 * completion.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using prinoRa.calnoLio;

namespace ixdeVan
{
    class Program
    {
        public Program() { }

        [STAThread]
        static void Main(string[] args)
        {
            Logging.Log("iMed Doc Local Com Service started....", Logging.LogLevel.Info);
            // GetValue(0) throws if the assembly carries no GuidAttribute.
            string appGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
            // The Local prefix scopes the mutex name to the current session.
            string mutexId = string.Format("Local\\{{{0}}}", appGuid);
            using (var mutex = new Mutex(true, mutexId))
            {
                // A zero timeout tests ownership without blocking, so a duplicate instance falls
                // through immediately.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    Logging.Log("Entered mutex Thread....", Logging.LogLevel.Info);
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                    // Blocks until the message loop ends.
                    Application.Run(new Context());
                    Logging.Log("Exited mutex Thread....Completed", Logging.LogLevel.Info);
                }
            }
            Logging.Log("iMed Doc Local Com Main Method in program class completed...", Logging.LogLevel.Info);
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            Logging.Log("iMed Doc Local Com Service stopped...", Logging.LogLevel.Info);
            MessageBox.Show("Application Stopped.");
        }
    }
}
