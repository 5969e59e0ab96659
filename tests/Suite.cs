using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests press keys and close windows on one display: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // Starts the suite's programs from their own projects' output, each run with its own local
    // application data folder, as the README starts them.
    static class Suite
    {
        public static string Exe(string folder, string name) =>
            Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine(folder, "bin")), name);

        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));

        // The stand-in server on a free port, serving a copy of stubs/samples.
        public static int StartServer(string folder, string proxyUser = null, string proxyPassword = null)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "stubs", "samples"), "*", SearchOption.AllDirectories))
            {
                string copy = folder + file.Substring(Path.Combine(Root, "stubs", "samples").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StandInServer.Server.Start(folder, port, proxyUser, proxyPassword);
            return port;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "suite-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static Process Start(string exe, string appData, params string[] args)
        {
            var info = new ProcessStartInfo(exe, string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            info.EnvironmentVariables["XDG_DATA_HOME"] = appData;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        // Waits for a window whose title starts with the given text, then presses its keys a
        // second apart, as a user would.
        public static void Press(string window, params string[] keys)
        {
            using (Process xdotool = Process.Start("xdotool", "search --sync --name \"^" + window + "\"" + string.Concat(keys.Select(k => " sleep 1 key --window %1 " + k))))
                if (!xdotool.WaitForExit(60000)) xdotool.Kill();
        }

        // Runs a program to its end, pressing keys in its window; a run that outlives the limit
        // fails the test.
        public static void Run(string exe, string appData, string[] args, string window = null, params string[] keys)
        {
            using (Process p = Start(exe, appData, args))
            {
                if (window != null)
                    Press(window, keys);
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(exe + " did not end"); }
            }
        }

        // The status and body of a GET, retried while nothing listens yet.
        public static Tuple<int, string> Get(string url)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                        return Tuple.Create((int)response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
                catch (WebException e) when (e.Response is HttpWebResponse r)
                {
                    return Tuple.Create((int)r.StatusCode, new StreamReader(r.GetResponseStream()).ReadToEnd());
                }
                catch (WebException) when (i < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        // Runs an action on a thread of its own, as a user's program would, while closing every
        // window it opens; gives their titles.
        public static List<string> ClosingWindows(Action action)
        {
            var seen = new List<Form>();
            Exception error = null;
            var program = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            while (!program.Join(50))
            {
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !seen.Contains(f)).ToList())
                    {
                        seen.Add(form);
                        form.BeginInvoke(new Action(form.Close));
                    }
                }
                catch (InvalidOperationException) { }
            }
            if (error != null)
                throw error;
            return seen.Select(f => f.Text).ToList();
        }
    }
}
