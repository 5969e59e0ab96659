/*
 * Downloads a JSON file from a configured URL into a folder under the user's local application
 * data, then reads client details from it. The constructor gets the URL, folder name and file name
 * from app settings and empties the folder, so each new instance starts without an earlier
 * download. Callers run DownloadJsonFile before GetClientDetails because both use the same file
 * path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Configuration;

namespace prinoRa.calnoLio
{
    class FTPWebServerRequest
    {
        private readonly string plugInUrl;
        private readonly string downloadPath;
        private readonly string versionJsonFilePath;
        private readonly string folderName;

        public FTPWebServerRequest()
        {
            plugInUrl = ConfigurationManager.AppSettings["PlugInUrl"];
            folderName = ConfigurationManager.AppSettings["folderName"];
            string jsonFileName = ConfigurationManager.AppSettings["JsonFileName"];
            // Example: folderName "X" and JsonFileName "c.json" give <LocalAppData>\X\c.json.
            downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folderName);
            versionJsonFilePath = Path.Combine(downloadPath, jsonFileName);
            CreateFolder(downloadPath);
        }

        /// <summary>
        /// Leaves an empty folder at the path. If the folder is missing it is created; otherwise
        /// its top-level files are deleted and the folder is deleted and created again.
        /// </summary>
        public static void CreateFolder(string localFolderPath)
        {
            try
            {
                if (!Directory.Exists(localFolderPath))
                {

                    Directory.CreateDirectory(localFolderPath);

                }
                else
                {
                    foreach (string file in Directory.EnumerateFiles(localFolderPath))
                    {
                        File.Delete(Path.Combine(localFolderPath, file));
                    }
                    // Directory.Delete without recursion throws IOException if a subfolder
                    // remains, and the catch below rethrows it unchanged.
                    Directory.Delete(localFolderPath);
                    Directory.CreateDirectory(localFolderPath);

                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        public void DownloadJsonFile()
        {

            DownloadFile(plugInUrl, versionJsonFilePath, "Json file download");

        }

        private void DownloadFile(string urlParam, string downloadFilePathParam, string logMessage)
        {
            try
            {
                Logging.Log(string.Format("File download started for {0}.",logMessage), Logging.LogLevel.Info);
                // Both settings are process-wide, so they apply to every later connection in the
                // process, not only this download.
                ServicePointManager.DefaultConnectionLimit = 1600;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using (WebClient client = new WebClient())
                {
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                    // Synchronous download that overwrites any existing file at the target path
                    // and throws WebException on failure.
                    client.DownloadFile(new Uri(urlParam), downloadFilePathParam);
                }
                Logging.Log(string.Format("File download completed for {0}.", logMessage), Logging.LogLevel.Info);
            }
            catch (Exception ex)
            {
                // The failure is logged with the caller's label and then rethrown.
                Logging.LogException(ex, "File download failed for "+ logMessage);
                throw ex;
            }
            
        }


        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null && e.Cancelled == false)
            {
            }
        }

        public AzureClientDetails GetClientDetails()
        {
            // JsonReader.Deserialize returns null instead of throwing when the file can't be read
            // or parsed, so callers must expect null.
            return JsonReader.Deserialize<AzureClientDetails>(versionJsonFilePath);
        }
    }
}
