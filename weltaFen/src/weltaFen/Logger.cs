/*
 * Appends timestamped lines to one text file per day under the local application data folder, in
 * year and month subfolders. Each call also makes sure a Settings folder exists and copies
 * pedalconfig.ini there from the startup folder if it is missing, so that happens on the first log
 * call of a run. Every failure is swallowed, so logging never interrupts the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace weltaFen
{
    static class Logger
    {
        /// <summary>
        /// Rebuilt on every call, so a run that crosses a month boundary starts writing into the
        /// new month's folder.
        /// </summary>
        private static string LogPath;
        private static string FOLDER_NAME = "prinoRa_Dictations";

        public static void Log(string Message)
        {
            try
            {
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME + @"\Settings\");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                string conFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME + @"\Settings\pedalconfig.ini");
                string startupConfigFile = new FileInfo(Application.StartupPath + @"\pedalconfig.ini").FullName;
                if (!File.Exists(conFile) && File.Exists(startupConfigFile))
                {
                    File.Copy(startupConfigFile, conFile);
                }
                // The month part uses the current culture's abbreviated month name, so folder
                // names depend on the machine's language settings.
                LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME + @"\Doc_Logs\" + DateTime.Now.ToString("yyyy") + "\\" + DateTime.Now.ToString("MMM"));

                if (!Directory.Exists(LogPath))
                {
                    Directory.CreateDirectory(LogPath);
                }
                string sPathName = LogPath + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                // Appends to the day's file if it exists and creates it otherwise. The using block
                // closes the file after each line, so entries are on disk even if the process ends
                // abruptly.
                using (StreamWriter sw = File.Exists(sPathName) ? File.AppendText(sPathName) : File.CreateText(sPathName))
                {
                    sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + "  " + Message);
                }
            }
            catch
            {

            }
        }

    }
}
