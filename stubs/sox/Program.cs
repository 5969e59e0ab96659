// STAND-IN for sox for Windows, the sound tool that the dictation window fetches as a zip: it
// hands its arguments on to Debian's sox, with the audio device "-d", which these machines lack,
// replaced. As the input (recording) it becomes a 440 Hz tone, fed in real time until this process
// is stopped; sox then reads the end of its input and closes the file. As the output (playing) it
// becomes sox's null sink.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace sox
{
    static class Program
    {
        const int Rate = 8000;

        static int Main(string[] args)
        {
            bool recording = args.Length > 0 && args[0] == "-d";
            string soxArgs = string.Join(" ", args.Select((arg, i) => arg != "-d" ? "\"" + arg + "\"" : i == 0 ? "-t raw -r " + Rate + " -e signed -b 16 -c 1 -" : "-n"));
            using (Process sox = Process.Start(new ProcessStartInfo("/usr/bin/sox", soxArgs) { UseShellExecute = false, RedirectStandardInput = recording }))
            {
                byte[] tenth = new byte[Rate / 10 * 2];
                for (long n = 0; recording; Thread.Sleep(100))
                {
                    for (int i = 0; i < tenth.Length; i += 2, n++)
                    {
                        short sample = (short)(8000 * Math.Sin(2 * Math.PI * 440 * n / Rate));
                        tenth[i] = (byte)sample;
                        tenth[i + 1] = (byte)(sample >> 8);
                    }
                    sox.StandardInput.BaseStream.Write(tenth, 0, tenth.Length);
                    sox.StandardInput.BaseStream.Flush();
                }
                sox.WaitForExit();
                return sox.ExitCode;
            }
        }
    }
}
