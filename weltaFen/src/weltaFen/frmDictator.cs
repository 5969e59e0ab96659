/*
 * Drives one dictation window. The constructor reads the patient and token from Program's static
 * fields, which must be set beforehand, derives the file path and age, and builds the controls.
 * OnLoad then downloads and unpacks the sound tool and, when a download URL is set, the existing
 * dictation. Each button either starts the sound tool as a child process, stops it, or uploads the
 * file. ShowButtons recomputes every button from the mode, whether the tool runs and whether the
 * dictation file exists, and it runs after each of these steps, including from the tool's Exited
 * event.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Ionic.Zip;

namespace weltaFen
{
    /// <summary>
    /// The dictation window for Program's patient. On load it fetches the sound tool (sox, a zip at
    /// Program.SOXURL) into LocalApplicationData\prinoRa_Dictations and, for an existing dictation,
    /// the dictation from Program.DownloadURL. Record, Play and Stop run the sound tool on the
    /// dictation file; Send uploads it to Program.uploadURL with Program.Token and closes the window.
    /// Mode "Play" only listens: Record and Send are disabled.
    /// </summary>
    public class frmDictator : Form
    {
        /// <summary>
        /// Subfolder of local application data that holds the tool, its zip and the dictations.
        /// </summary>
        private static string FOLDER_NAME = "prinoRa_Dictations";
        private string folder;
        private string dictation;
        /// <summary>
        /// The last sound tool process started; StopSox kills it if it still runs.
        /// </summary>
        private Process sox;
        private Button btnRecord, btnPlay, btnStop, btnSend;
        private Label lblStatus;

        public frmDictator()
        {
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);
            // Named after the token, so a later run with the same token overwrites the file.
            dictation = Path.Combine(folder, Program.Token + ".wav");
            DateTime dob;
            // Only the yyyy-MM-dd form is accepted; any other form leaves Age empty.
            if (DateTime.TryParseExact(Program.Patient_DOB, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dob))
            {
                int age = DateTime.Today.Year - dob.Year;
                // The difference in years, less one if this year's birthday is still ahead: 45
                // years apart with the birthday still to come gives 44.
                Program.Patient_Age = (dob.AddYears(age) > DateTime.Today ? age - 1 : age).ToString();
            }
            else
            {
                Program.Patient_Age = "";
            }
            string patient = Program.Patient_Name + "    DOB: " + Program.Patient_DOB + "    Age: " + Program.Patient_Age;
            Logger.Log("Patient: " + patient);

            // The ampersands give Alt+R, Alt+P, Alt+S and Alt+E, and the buttons sit 88 pixels
            // apart. To sox, "-d" is the default audio device, so it is the input when recording
            // and the output when playing.
            btnRecord = NewButton("&Record", 12, (sender, e) => RunSox("-d", dictation));
            btnPlay = NewButton("&Play", 100, (sender, e) => RunSox(dictation, "-d"));
            btnStop = NewButton("&Stop", 188, (sender, e) => StopSox());
            btnSend = NewButton("S&end", 276, (sender, e) => Send());
            Controls.Add(new Label { Text = patient, Location = new Point(12, 12), AutoSize = true });
            lblStatus = new Label { Location = new Point(12, 76), Width = 340 };
            Controls.Add(lblStatus);
            Text = "Dictation - " + Program.Patient_Name;
            ClientSize = new Size(366, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ShowButtons(false);
        }

        private Button NewButton(string text, int left, EventHandler click)
        {
            Button button = new Button { Text = text, Location = new Point(left, 40) };
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// While the sound tool runs only Stop is enabled; Play mode never enables Record or Send.
        /// </summary>
        private void ShowButtons(bool running)
        {
            bool canRecord = Program.Mode != "Play";
            btnRecord.Enabled = !running && canRecord;
            // Send also needs the dictation file to exist.
            btnSend.Enabled = !running && canRecord && File.Exists(dictation);
            btnPlay.Enabled = !running && File.Exists(dictation);
            btnStop.Enabled = running;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                Directory.CreateDirectory(folder);
                // Allows TLS 1.0 to 1.2 for the downloads that follow.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using (WebClient client = new WebClient())
                {
                    string zip = Path.Combine(folder, "sox.zip");
                    // The zip is fetched on every load and unpacked over any earlier copy, which
                    // puts sox.exe in the folder where RunSox looks for it.
                    client.DownloadFile(Program.SOXURL, zip);
                    using (ZipFile tool = ZipFile.Read(zip))
                    {
                        tool.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
                    }
                    Logger.Log("Sound tool ready in " + folder);
                    // An empty URL means a new dictation, so there is nothing to download.
                    if (Program.DownloadURL != "")
                    {
                        client.DownloadFile(Program.DownloadURL, dictation);
                        Logger.Log("Dictation downloaded to " + dictation);
                    }
                }
                lblStatus.Text = "Ready.";
            }
            catch (Exception ex)
            {
                Logger.Log("Download failed : " + ex.Message);
                lblStatus.Text = "Download failed: " + ex.Message;
            }
            ShowButtons(false);
        }

        private void RunSox(string input, string output)
        {
            // Both paths are quoted so that spaces in the folder path survive.
            sox = new Process { StartInfo = new ProcessStartInfo(Path.Combine(folder, "sox.exe"), "\"" + input + "\" \"" + output + "\"") { UseShellExecute = false, CreateNoWindow = true }, EnableRaisingEvents = true };
            // Exited fires off the UI thread, so the button update is marshalled back with
            // BeginInvoke.
            sox.Exited += (sender, e) => BeginInvoke(new Action(() => ShowButtons(false)));
            sox.Start();
            Logger.Log("Sound tool: " + sox.StartInfo.Arguments);
            // The status reads Recording when the input is the device.
            lblStatus.Text = input == "-d" ? "Recording..." : "Playing...";
            ShowButtons(true);
        }

        private void StopSox()
        {
            // Does nothing when no tool has run or it has already ended. WaitForExit makes sure
            // the process is gone before the buttons change.
            if (sox != null && !sox.HasExited)
            {
                sox.Kill();
                sox.WaitForExit();
            }
            lblStatus.Text = "Stopped.";
            ShowButtons(false);
        }

        private void Send()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The token goes in the query string, and UploadFile posts the file as
                    // multipart form data.
                    client.QueryString.Add("token", Program.Token);
                    client.UploadFile(Program.uploadURL, "POST", dictation);
                }
                Logger.Log("Dictation sent to " + Program.uploadURL);
                // Closes only on success; on failure the window stays open so Send can be tried
                // again.
                Close();
            }
            catch (Exception ex)
            {
                Logger.Log("Send failed : " + ex.Message);
                lblStatus.Text = "Send failed: " + ex.Message;
            }
        }
    }
}
