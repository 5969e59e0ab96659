/*
 * Runs a document download-and-open flow from command-line arguments. Main parses the arguments
 * into static fields, starts the settings program if needed and may show a prompt on its own STA
 * thread, waiting for it to close. It then starts GetDoc on a second STA thread while the UI
 * thread runs the progress dialog dlg. GetDoc clears the local folder, fetches placeholder data,
 * an XML file and the document through API, records the download in Eloquent unless just opening,
 * and hands the file to DocManager. AES helpers at the end derive key and IV from a password and
 * prefix a password-dependent count of random bytes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace evdaVex
{
    static class Program
    {
        const string XML_RESPONSE = "/plugin/placeholders.php";
        public const string UPLOAD_URL = "{0}plugin/upload.php";

        /// <summary>
        /// GetDoc appends "\Just_Open" in just-open mode, and getLocalFileURL builds its folder
        /// from the current value.
        /// </summary>
        private static string FOLDER_NAME = "evdaVex";
        private static string DOCUMENT_PATH;
        private static string BACKUP_PATH;
        private static string[] tempArgus = new string[] { "http://word.docserver.example/plugintest/plugin/temp/Doe_Jane_10000_0000000000000.doc", "http://word.docserver.example/plugintest/" };

        public static dlgProcess dlg;
        static dlgPrompt _dlgPrompt;

        /// <summary>
        /// Local file name built by getFileURL from the first argument, not a full URL; GetDoc and
        /// getLocalFileURL slice it further.
        /// </summary>
        private static string url;
        public static string MsgTitle = "prinoRa Word Plugin";

        public static string baseURL;
        public static string Version;
        public static string XML_Path;
        public static bool Just_Open;
        public static string Place_Holder_Path;
        /// <summary>
        /// Any positive value makes Main set Version to SkipPlaceHolder, which skips the
        /// placeholder and XML downloads in GetDoc.
        /// </summary>
        public static long Is_New;

        private static string SQLite_Name = "plugin.sqlite";
        /// <summary>
        /// The raw first argument: downloaded as the document, used to derive default XML and
        /// placeholder URLs, and the source of the token.
        /// </summary>
        private static string FileURlWithToken;
        public static bool Word_Test = false;

        public static string MSG_ALREADY_DOC_OPEN = "A copy of the same file seems to be opened in Word or another app!\nPlease close it to be able to get a new copy.";
        public static string MSG_LOADING_DOCUMENT = "Loading document, please wait...";
        public static string MSG_ERROR_DOWNLOADING_MESSAGE = "ERROR: File could not be downloaded. Please try again.";
        public static string MSG_NO_WORD = "ERROR: Cannot load document - Microsoft Word is not available in your system.";
        public static string MSG_UNKNOWN_ERROR = "Unknown error ";
        public static string MSG_NEED_ARGU = "Application needs arguments";
        public static string MSG_LAUNCHING_Word = "Launching Microsoft Word, Please wait...";
        /// <summary>
        /// Set by GetDoc just before it calls dlg.ChangeStatusLabel.
        /// </summary>
        public static string status_text;

        private static Thread getDocThread, promptThread;

        /// <summary>
        /// Kept whole for Eloquent.store, which reads the first two entries.
        /// </summary>
        static string[] arguments;

        /// <summary>
        /// Expects at least three arguments: document URL with token, base URL, then a version
        /// string. With seven, args[3] and args[4] are the XML and placeholder URLs, args[5] the
        /// new-document number and args[6] "True" to set Word_Test; six omit Word_Test; any other
        /// count reads args[2] as a number or True/False. A version of "SkipPlaceHolder" wins over
        /// the count. With one or two arguments the indexing throws, uncaught.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                MessageBox.Show("This application cannot be run independently.");

            }

            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                StartSettingsIfNotOpen("prinoRa_Settings");
                arguments = args;
                // getFileURL throws here for a file name without an underscore or without ".doc",
                // before the dialog exists.
                url = getFileURL(args[0]);
                Logger.Log("D U : "+  args[0]);
                FileURlWithToken = args[0];
                baseURL = args[1];
                Version = args[2];
                // Both URLs are cleared and Is_New stays at its default 0, so GetDoc downloads
                // only the document.
                if (Version == "SkipPlaceHolder")
                {
                    Just_Open = false;
                    XML_Path = "";
                    Place_Holder_Path = "";
                }
                else if (args.Length == 7)
                {
                    XML_Path = args[3];
                    Place_Holder_Path = args[4];
                    // Convert.ToInt32 throws FormatException on non-numeric text, and Main does
                    // not catch it.
                    Is_New = Convert.ToInt32(args[5]);
                    if (Is_New > 0)
                    {
                        Version = "SkipPlaceHolder";
                    }
                    Just_Open = false;
                    if (args[6] == "True")
                        Word_Test = true;
                }
                else if (args.Length == 6)
                {
                    XML_Path = args[3];
                    Place_Holder_Path = args[4];
                    Is_New = Convert.ToInt32(args[5]);
                    if (Is_New > 0)
                    {
                        Version = "SkipPlaceHolder";
                    }
                    Just_Open = false;
                    Logger.Log("Is it New Document " + Is_New);
                }
                else
                {
                    // args[2] is the new-document number, or True or False for just-open.
                    Is_New = (args[2] == "True" || args[2] == "False") ? 0 : Convert.ToInt32(args[2]);
                    // In this branch Version keeps the text of args[2], so "True" or "False" still
                    // leads GetDoc to fetch placeholders from derived URLs.
                    if (Is_New > 0)
                    {
                        Version = "SkipPlaceHolder";
                    }
                    if (args[2] == "True")
                    {
                        Just_Open = true;
                    }
                    else
                    {
                        Just_Open = false;
                    }
                    XML_Path = "";
                    Place_Holder_Path = "";
                }
                // Only a BringToFront element whose inner text is exactly "True" shows the prompt;
                // a missing settings.xml skips it.
                String PROXY_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "prinoRaSettings");
                dlg = new dlgProcess();
                if (File.Exists(PROXY_FOLDER + "\\settings.xml"))
                {    
                    XmlDocument doc_settings = new XmlDocument();
                    bool showPopUp = false;
                    doc_settings.Load(PROXY_FOLDER + "\\settings.xml");
                    XmlNode ShowpopupNode = doc_settings.DocumentElement.SelectSingleNode("/Settings/BringToFront");
                    if (ShowpopupNode != null)
                        showPopUp = (ShowpopupNode.InnerText == "True");
                    if (showPopUp)
                    {
                        promptThread = new Thread(ShowPrompt);
                        promptThread.SetApartmentState(ApartmentState.STA);
                        promptThread.Start();
                        // Join blocks Main until the prompt's message loop ends when that form
                        // closes, so the download thread and progress dialog start only
                        // afterwards.
                        promptThread.Join();
                    }
                }
                // GetDoc runs on its own STA thread while this thread runs the message loop for
                // dlg; dlg is created before the thread starts so GetDoc can reach it.
                getDocThread = new Thread(GetDoc);
                getDocThread.SetApartmentState(ApartmentState.STA);
                getDocThread.Start();
                Application.Run(dlg);
            }
        }

        /// <summary>
        /// Registers the Word add-in under HKEY_CURRENT_USER only when its Description value is
        /// absent, writing Description, FriendlyName, LoadBehavior as the string "3" and a Manifest
        /// pointing at Word7AddIn.vsto beside this executable. An existing key is left as it is.
        /// </summary>
        private static void UpdateRegistry()
        {
            string keyName = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Word\AddIns\Word7AddIn";
            string valueName = @"Description";

            var p = Registry.GetValue(keyName, valueName, null);
            if (p == null)
            {
                RegistryKey pRegistryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Word\\AddIns\\Word7AddIn");
                pRegistryKey.SetValue("Description", "prinoRa Word Plugin Placeholder Add-In");

                pRegistryKey.Close();
                RegistryKey pRegistryKey1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Word\\AddIns\\Word7AddIn");
                pRegistryKey1.SetValue("FriendlyName", "prinoRa Word Plugin Placeholder Add-In");
                pRegistryKey1.Close();

                RegistryKey pRegistryKey2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Word\\AddIns\\Word7AddIn");
                pRegistryKey2.SetValue("LoadBehavior", "3");
                pRegistryKey2.Close();

                RegistryKey pRegistryKey3 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Word\\AddIns\\Word7AddIn");
                pRegistryKey3.SetValue("Manifest", Application.StartupPath + @"\Word7AddIn.vsto|vstolocal");
                pRegistryKey3.Close();

            }
        }

      

        private static void ShowPrompt()
        {
            _dlgPrompt = new dlgPrompt();
            Application.Run(_dlgPrompt);
        }

        /// <summary>
        /// Starts prinoRa_Settings.exe from this program's folder only when no process of that name
        /// runs, then pauses one second. GetProcessesByName returns an empty array when none match,
        /// and a missing executable makes Process.Start throw.
        /// </summary>
        private static void StartSettingsIfNotOpen(string name)
        {
            Process[] p = Process.GetProcessesByName(name);
            if (p == null || p.Length == 0)
            {
                System.Diagnostics.Process.Start(Application.StartupPath + @"\prinoRa_Settings.exe");
                Thread.Sleep(1000);
            }

        }

        /// <summary>
        /// Rebuilds DOCUMENT_PATH from the current FOLDER_NAME, creates it if needed and joins it
        /// with the part of url after its last slash. Since url is a bare name, "A_B_42.doc" gives
        /// "...\evdaVex\A_B_42.doc", the same path GetDoc builds as file_path, so store and
        /// cleanRecords match the same rows.
        /// </summary>
        private static string getLocalFileURL()
        {
            if (url.EndsWith("html")) url = url.Substring(0, (url.Length - 4));
            DOCUMENT_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);
            if (!Directory.Exists(DOCUMENT_PATH))
                Directory.CreateDirectory(DOCUMENT_PATH);
            return DOCUMENT_PATH + "\\" + url.Substring(url.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Download workflow; any failure after the path check shows a message, and one that ends
        /// the download closes the dialog first.
        /// </summary>
        private static void GetDoc()
        {
            try
            {
                if (url.EndsWith("html")) url = url.Substring(0, (url.Length - 4));

                
                    // Changes the static FOLDER_NAME itself, so just-open documents land in
                    // evdaVex\Just_Open, apart from the main folder's files and database.
                    if (Just_Open)
                        FOLDER_NAME = FOLDER_NAME + "\\Just_Open";
                

                // Only the path is built here; it is passed to each API call below.
                String PROXY_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "prinoRaSettings");
                PROXY_PATH = PROXY_PATH + @"\config.xml";
                Logger.Log("Proxy Path: " + PROXY_PATH);

                DOCUMENT_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);
                BACKUP_PATH = DOCUMENT_PATH + "\\Doc_Backup";
                // An existing folder is emptied of every top-level file except .sqlite ones, which
                // keeps the Eloquent database across runs. A file that cannot be deleted, e.g. one
                // still locked, is skipped silently.
                if (!Directory.Exists(DOCUMENT_PATH))
                    Directory.CreateDirectory(DOCUMENT_PATH);
                else
                {

                    DirectoryInfo di = new DirectoryInfo(DOCUMENT_PATH);
                    foreach (FileInfo file in di.GetFiles())
                    {
                        try
                        {
                            if (file.Extension != ".sqlite")
                            {
                                file.Delete();

                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // Backup and Dictator subfolders are removed with their contents; a failure here
                // reaches the outer catch.
                if (Directory.Exists(BACKUP_PATH))
                {
                    Directory.Delete(BACKUP_PATH, true);
                }
                if (Directory.Exists(DOCUMENT_PATH + "\\Dictator"))
                {
                    Directory.Delete((DOCUMENT_PATH + "\\Dictator"), true);
                }
                
                // url holds a bare name with no slash, so startIndex is 0 and the slice ends after
                // the first ".doc": in "A_B_42.doc" the index is 6, endIndex 10, and the whole
                // name is kept.
                int endIndex = (url.IndexOf(".doc") + ".doc".Length);
                int startIndex = url.LastIndexOf('/') + 1;
                String file_path = DOCUMENT_PATH + "\\" + url.Substring(url.LastIndexOf('/') + 1, (endIndex - startIndex));
                Logger.Log(file_path);
                // A name that resolves outside DOCUMENT_PATH, e.g. through a "..\" segment, is
                // refused before anything is downloaded or the database touched.
                if (!IsInsideFolder(file_path, DOCUMENT_PATH))
                {
                    dlg.Closedialog();
                    Logger.Log("ERROR: Document path is outside of " + DOCUMENT_PATH + " : " + file_path);
                    MessageBox.Show(MSG_ERROR_DOWNLOADING_MESSAGE);
                    return;
                }


                // Download the DOC file
                Logger.Log("Initialize to Download Document " + Path.GetFileName(file_path));
                // Before a new download, uploaded rows for this path are removed; a database error
                // is only shown, and the download goes on.
                if (!Just_Open)
                {
                    try
                    {
                        Eloquent model = new Eloquent(DOCUMENT_PATH + "\\" + SQLite_Name);
                        model.cleanRecords(file_path);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e.Message);
                        MessageBox.Show(e.Message);
                    }
                }
                else
                {
                    // Just-open mode stops every running PrinoRaWatcherUploader process instead of
                    // touching the database.
                    if (Just_Open)
                    {
                        Process[] localByName = Process.GetProcessesByName("PrinoRaWatcherUploader");
                        if (localByName.Length != 0)
                        {
                            foreach (Process p in localByName)
                                if (p.ProcessName.Contains("PrinoRaWatcherUploader"))
                                    p.Kill();
                        }
                    }
                }

                // Stays empty when the block below is skipped, and is passed to LaunchDoc either
                // way.
                String placeholdersXml = "";
                //Get XML-Placeholders response as a string
                if (Version != "SkipPlaceHolder" && Is_New <= 0)
                {
                    if (XML_Path == "")
                    {
                        // Default XML and placeholder URLs are derived from the document URL by
                        // swapping its file name's ".doc", e.g. "a.doc" gives "a.xml" and "a.php".
                        XML_Path = swapDocExtension(FileURlWithToken.Trim(), ".xml");
                    }
                    if (Place_Holder_Path == "")
                    {
                        Place_Holder_Path = swapDocExtension(FileURlWithToken.Trim(), ".php");
                    }
                    try
                    {
                        Logger.Log("Place Holder Path : " + Place_Holder_Path);
                        placeholdersXml = API.GetXMLPlaceholders(Place_Holder_Path, PROXY_PATH);
                        Logger.Log("Place Holders downloaded Sucessfully");
                    }
                    catch (Exception e)
                    {
                        dlg.Closedialog();
                        Logger.Log("ERROR: While Downloading Place Holders due to " + e.Message);
                        MessageBox.Show("ERROR: Downloading file p " + e.Message);
                        return;
                    }
                    // The XML is saved beside the document under the same base name, e.g.
                    // "A_B_42.xml".
                    string xml_file_path = Path.ChangeExtension(file_path, ".xml");
                    try
                    {
                        Logger.Log("XML Path : " + XML_Path);
                        Logger.Log("XML Destination Path : " + xml_file_path);
                        API.DownloadFile(XML_Path, xml_file_path, PROXY_PATH);
                        Logger.Log(Path.GetFileName(xml_file_path) + " downloaded Sucessfully");
                    }
                    catch (Exception e)
                    {
                        dlg.Closedialog();
                        Logger.Log("ERROR: While Downloading file" + Path.GetFileName(xml_file_path) + e.Message);
                        MessageBox.Show("ERROR: Downloading file x " + e.Message);
                        return;
                    }

                }
                try
                {
                    Logger.Log("File Path : " + FileURlWithToken);
                    Logger.Log("File Destination Path : " + file_path);
                    // The document comes from the raw first argument, token included, not from the
                    // derived name.
                    API.DownloadFile(FileURlWithToken, file_path, PROXY_PATH);
                    Logger.Log(Path.GetFileName(file_path) + " downloaded Sucessfully");
                }
                catch (Exception e)
                {
                    dlg.Closedialog();
                    Logger.Log("ERROR: while Downloading file" + Path.GetFileName(file_path) + e.Message);
                    MessageBox.Show("ERROR: Downloading file d " + e.Message);
                    return;
                }

             

           
                DocManager doc_manager;
                try
                {
                    // Constructor failures get their own message with MsgTitle and end the run
                    // before anything is recorded.
                    doc_manager = new DocManager();
                    status_text = "Preparing document, please wait...";
                    dlg.ChangeStatusLabel();
                }
                catch (Exception e)
                {
                    dlg.Closedialog();
                    Logger.Log(e.Message);
                    MessageBox.Show(e.Message, MsgTitle);
                    return;
                }
                
                try
                {
                    // The record is written only after the download succeeds and only when not
                    // just opening. store reads arguments[0] and arguments[1] and throws on a
                    // malformed URL, which closes the dialog like the other failures.
                    if (!Just_Open)
                    {
                        Eloquent model = new Eloquent(DOCUMENT_PATH + "\\" + SQLite_Name);
                        var local_file_path = getLocalFileURL();
                        // Store the values in the SQLite database
                        model.store(arguments, local_file_path);
                    }
                }
                catch (Exception e)
                {
                    dlg.Closedialog();
                    Logger.Log(e.Message);
                    MessageBox.Show(e.Message, MsgTitle);
                    return;
                }
               
                // Both outcomes call Application.Exit; only the failure branch falls through to
                // the final Closedialog below, since the success branch returns.
                if (!doc_manager.LaunchDoc(file_path, placeholdersXml))
                {
                    MessageBox.Show(MSG_NO_WORD, MsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Logger.Log("ERROR: " + MSG_NO_WORD);
                    Application.Exit();
                }
                else
                {
                    Application.Exit();
                    return;
                }
         

         
            }

             catch(Exception e)
            {
                // Catches what the inner blocks do not, such as a failed folder deletion or a
                // document URL with no ".doc" after its last slash in swapDocExtension.
                dlg.Closedialog();
                Logger.Log(MSG_UNKNOWN_ERROR + e.Message);
                MessageBox.Show(MSG_UNKNOWN_ERROR + e.Message, MsgTitle);
            }
            // Reached after the outer catch or the LaunchDoc failure branch; an exception from
            // closing the dialog again is ignored.
            try
            {
                dlg.Closedialog();
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Replaces any running TrayIconAgent: kills each one by name, waits one second, then
        /// starts a new one with the title, message and "4000" as three quoted arguments. Any
        /// failure, including a missing executable, shows the full exception text in a message box.
        /// </summary>
        public static void showNotificationWithMessage(string message)
        {
            try
            {
                String[] args2 = new String[3];
                args2[0] =
                    MsgTitle;
                args2[1] = message;
                args2[2] = "4000";
                var processes = Process.GetProcessesByName("TrayIconAgent");
                foreach (Process process in processes)
                    process.Kill();

                System.Threading.Thread.Sleep(1000);
                Process p = new Process()
                {
                    StartInfo =
                    {
                        FileName = Application.StartupPath + @"\TrayIconAgent.exe",
                        Arguments = "\"" + args2[0] + "\" \"" + args2[1] + "\" \"" + args2[2] + "\""
                    }
                };
                p.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.ToString());
            }

        }
        /// <summary>
        /// Returns the first IPv4 address of this host in DNS order, or an empty string when it has
        /// none; IPv6 entries are skipped.
        /// </summary>
        public static String LocalIPAddress()
        {
            string IP4Address = String.Empty;

            foreach (IPAddress IPA in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (IPA.AddressFamily == AddressFamily.InterNetwork)
                {
                    IP4Address = IPA.ToString();
                    break;
                }
            }

            return IP4Address;
        }
        private static string getFileURL(string arg)
        {
            int endIndex = (arg.IndexOf(".doc", arg.LastIndexOf('/') + 1) + ".doc".Length);
            int startIndex = arg.LastIndexOf('/') + 1;
            String fileName = arg.Substring(arg.LastIndexOf('/') + 1, (endIndex - startIndex));

            string[] parts = fileName.Split('_');
            string name = "";
            for (int i = 0; i < parts.Length - 1; i++)
            {
                name = name + parts[i] + "_";
            }
            // Throws when the file name has no underscore, because name is then empty.
            name = name.Remove(name.Length - 1);
            return escapeString(name) + "." + getExt(parts[parts.Length - 1]);
        }

        /// <summary>
        /// The trailing separator keeps a sibling such as "evdaVexX" from matching "evdaVex";
        /// GetFullPath gives the platform's separator (under Mono, '/').
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullPath = Path.GetFullPath(path);
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Ordinal, case-insensitive comparison, so "C:\Data\" and "c:\data\" prefixes match.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Swaps the ".doc" of the URL's file name, e.g. "http://a.docs/X_1.doc" with ".xml" gives
        /// "http://a.docs/X_1.xml".
        /// </summary>
        private static string swapDocExtension(string url, string extension)
        {
            int docIndex = url.IndexOf(".doc", url.LastIndexOf('/') + 1);
            return url.Substring(0, docIndex) + extension + url.Substring(docIndex + ".doc".Length);
        }

        /// <summary>
        /// Returns the text after the last dot, or the whole string when it has none; "abc.doc"
        /// gives "doc".
        /// </summary>
        private static string getExt(string str)
        {
            string[] sub = str.Split('.');
            return sub[sub.Length - 1];
        }

        /// <summary>
        /// Doubles single quotes, e.g. "a'b" becomes "a''b". getFileURL applies it, so such a name
        /// keeps the doubled quote in url and in the local file path.
        /// </summary>
        public static string escapeString(string value)
        {

            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the unmodified first argument stored by Main; null before Main has run.
        /// </summary>
        public static string getFileURlWithToken()
        {
            return FileURlWithToken;
        }

        /// <summary>
        /// Posts a form with the token, user domain, user name, machine name, status "Already
        /// opened" and the local IPv4 address to baseURL joined with plugin/upload.php. The token
        /// is the last underscore segment of the raw URL without its extension, as in
        /// Eloquent.getToken but without Uri parsing. This method changes the process-wide
        /// ServicePointManager connection limit and TLS protocols, and lets WebClient exceptions
        /// reach the caller.
        /// </summary>
        private static void reportStatusFileAlreadyOpened()
        {
            ServicePointManager.DefaultConnectionLimit = 1600;
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            using (WebClient client = new WebClient())
            {
                var values = new NameValueCollection();
                var token = Path.GetFileNameWithoutExtension(FileURlWithToken.Split("_".ToCharArray()).Last());
                values.Add("token", token);
                values.Add("UserDomainName", Environment.UserDomainName);
                values.Add("UserName", Environment.UserName);
                values.Add("MachineName", Environment.MachineName);
                values.Add("Status", "Already opened");
                values.Add("IP", LocalIPAddress());
                var url = string.Format(UPLOAD_URL, baseURL);
                client.UploadValues(url, "POST", values);
            }

        }






        /// <summary>
        /// Returns the 32-byte SHA-256 hash of a fixed byte table.
        /// </summary>
        public static byte[] GetPasswordBytes()
        {
            byte[] passwordBytes = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

            passwordBytes = SHA256.Create().ComputeHash(passwordBytes); //Doesn't hurt to hash again
            return passwordBytes;
        }
        /// <summary>
        /// Derives key and IV with PBKDF2 (Rfc2898DeriveBytes, 1000 iterations), using the password
        /// as both secret and salt: the first 32 bytes become the key and the next 16 the IV. The
        /// derivation is deterministic, so the same password reproduces them in AES_Decrypt. The
        /// salt must be at least 8 bytes, so shorter passwords throw. With the default PKCS7
        /// padding, 20 input bytes give 32 output bytes.
        /// </summary>
        public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            byte[] encryptedBytes = null;

            byte[] saltBytes = passwordBytes;

            using (MemoryStream ms = new MemoryStream())
            {
                using (RijndaelManaged AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;
                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);
                    AES.Mode = CipherMode.CBC;
                    using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // Closing the CryptoStream writes the final padded block into ms, so
                        // ToArray must come after it; ToArray still works on the closed
                        // MemoryStream.
                        cs.Close();
                    }
                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

        /// <summary>
        /// Mirrors AES_Encrypt with the same derivation; a wrong password or altered data usually
        /// fails the padding check when the stream closes and throws CryptographicException.
        /// </summary>
        public static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            byte[] decryptedBytes = null;

            byte[] saltBytes = passwordBytes;

            using (MemoryStream ms = new MemoryStream())
            {
                using (RijndaelManaged AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        cs.Close();
                    }
                    decryptedBytes = ms.ToArray();
                }
            }

            return decryptedBytes;
        }
        /// <summary>
        /// Hashes the password, prefixes GetSaltSize random bytes to the UTF-8 text, encrypts and
        /// returns Base64. The prefix length depends only on the hashed password, so Decrypt can
        /// strip it without storing it. For example, 5 text bytes with a 15-byte prefix make 20
        /// bytes, 32 after encryption and 44 Base64 characters.
        /// </summary>
        public static string Encrypt(string text, byte[] passwordBytes)
        {
            byte[] clearBytes = Encoding.UTF8.GetBytes(text);

            passwordBytes = SHA256.Create().ComputeHash(passwordBytes); //Doesn't hurt to hash again
            byte[] salt = GetRandomBytes(GetSaltSize(passwordBytes));

            byte[] textWithSaltBytes = new byte[salt.Length + clearBytes.Length];
            for (int i = 0; i < salt.Length; i++)
                textWithSaltBytes[i] = salt[i];
            for (int i = 0; i < clearBytes.Length; i++)
                textWithSaltBytes[i + salt.Length] = clearBytes[i];

            return Convert.ToBase64String(AES_Encrypt(textWithSaltBytes, passwordBytes));
        }

        /// <summary>
        /// Hashes the password the same way, decrypts, recomputes the prefix length and drops that
        /// many leading bytes before UTF-8 decoding.
        /// </summary>
        public static string Decrypt(string decryptedText, byte[] passwordBytes)
        {
            byte[] decryptedTextBytes = Convert.FromBase64String(decryptedText);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes); //Doesn't hurt to hash again
            decryptedTextBytes = AES_Decrypt(decryptedTextBytes, passwordBytes);

            int saltSize = GetSaltSize(passwordBytes);
            // A decrypted result shorter than the prefix makes the size negative, and the array
            // allocation throws OverflowException.
            byte[] textWithoutSaltBytes = new byte[decryptedTextBytes.Length - saltSize];
            for (int x = saltSize; x < decryptedTextBytes.Length; x++)
                textWithoutSaltBytes[x - saltSize] = decryptedTextBytes[x];

            return Encoding.UTF8.GetString(textWithoutSaltBytes);
        }

        /// <summary>
        /// Takes 2 PBKDF2 bytes from the password, writes each as decimal digits and sums the
        /// digits: bytes 12 and 255 give "12255" and 1+2+2+5+5 = 15. The result ranges from 0 (two
        /// zero bytes) to 38 (two bytes of 199).
        /// </summary>
        public static int GetSaltSize(byte[] passwordBytes)
        {
            byte[] salt = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000).GetBytes(2);
            int vSum = 0;

            StringBuilder vString = new StringBuilder();
            for (var i = 0; i < salt.Length; i++) vString.Append(Convert.ToInt32(salt[i]));

            foreach (var vChar in vString.ToString()) vSum += Convert.ToInt32(vChar.ToString());

            return vSum;
        }
        /// <summary>
        /// Fills the array from the platform's cryptographic random generator; length 0 gives an
        /// empty array and a negative length throws.
        /// </summary>
        public static byte[] GetRandomBytes(int length)
        {
            byte[] randomBytes = new byte[length];
            RandomNumberGenerator.Create().GetBytes(randomBytes);

            return randomBytes;
        }
    }
}
