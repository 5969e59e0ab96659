/*
 * Each Log call rebuilds the folder from the current year and month, creates it when missing and
 * appends a time-stamped line. Any exception is swallowed, so logging never fails the caller.
 */
using System;
using System.IO;

namespace evdaVex
{
    /// <summary>
    /// Writes one line per call to a per-day file under
    /// LocalApplicationData\evdaVex\Doc_Logs\year\month.
    /// </summary>
    static class Logger
    {
        private static string FOLDER_NAME = "evdaVex";
        private static string LogPath;
        public static void Log(string Message)
        {
           try
            {
                // MMM is the current culture's abbreviated month name, so folder names follow the
                // user's locale.
                LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME + "\\" + "Doc_Logs" + "\\" + DateTime.Now.ToString("yyyy") + "\\" + DateTime.Now.ToString("MMM"));
                if (!Directory.Exists(LogPath))
                {
                    Directory.CreateDirectory(LogPath);
                }
                string filepath = LogPath + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                using (StreamWriter w = File.Exists(filepath) ? File.AppendText(filepath) : File.CreateText(filepath))
                {
                    w.WriteLine(DateTime.Now.ToString("HH:mm:ss") + "  " + Message);
                }
           }
            catch
            {
            }

        }
    }
}
