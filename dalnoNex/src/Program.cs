/*
 * Launched with a document URL and options, downloads a Word document into a per-user local
 * folder, then either mail-merges it straight to the printer as labels or envelopes, or passes it
 * to DocManager.LaunchDoc as a template. Main reads the six- or seven-argument form into static
 * fields. For printing it first shows the quick-print form on its own STA thread and waits for it
 * to close. It then runs GetDoc on a second STA thread while the main thread pumps the progress
 * dialog. GetDoc passes state to the other methods through static fields such as url, Token,
 * DOCUMENT_PATH and the Word objects, and calls Application.Exit when done. The file also holds
 * salted AES helpers and small URL and string helpers.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using System.Xml;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Collections.Specialized;
//for word integration
using Microsoft.Office.Interop.Word;
//for database
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Application = System.Windows.Forms.Application;
using evdaVex;
namespace dalnoNex
{
    static class Program
    {
        //variables for demo
        static string[] tempArgus = { @"http://word.example/plugintest/plugin/temp/Doe_Jane_10001_0a0b0c0d0e0f1.doc", @"http://word.example/plugintest/" };

        public static string MsgTitle = "prinoRa Word Plugin";
        private const string XML_RESPONSE = "/plugin/placeholders.php";
        public const string UPLOAD_URL = "{0}plugin/upload.php";
        /// <summary>
        /// Per-user folder under LocalApplicationData that holds downloaded documents, the merge
        /// data file and the SQLite store; GetDoc, CreateMailMergeDataFile and getLocalFileURL each
        /// recompute it before use.
        /// </summary>
        static string DOCUMENT_PATH;
        static string BACKUP_PATH;
        //doc name on the server
        static string url;
        /// <summary>
        /// Becomes true only in the six-argument form when its fourth argument is "LabelTemplate";
        /// it decides between opening the document as a template and printing it by mail merge.
        /// </summary>
        public static bool isTemplate = false;
        /// <summary>
        /// Checked once at the start of GetDoc; when true, GetDoc closes the progress dialog and
        /// exits without downloading anything.
        /// </summary>
        public static bool isCancelled = false;
        public static string sourceHeader;
        /// <summary>
        /// URL of the placeholder XML, set by the seven-argument form; when empty, GetDoc derives
        /// it from the document URL by replacing ".doc" with ".php".
        /// </summary>
        public static string Place_Holder_Path;
        //plugin base URL
        public static string baseURL;
        //document ID
        public static string Token;
        private static string[] arguments;
        /// <summary>
        /// Selects the mail-merge main document type in PrintLabel: "envelope" or "label"; any
        /// other value leaves Word's type and record range untouched.
        /// </summary>
        public static string type;
        public static string size;
        //uri arrgus
        public static string display_name;
        public static string address1;
        public static string address2;
        public static string address3;
        public static string town;
        public static string county;
        public static string postcode;
        public static string email;
        public static string phone;
        /// <summary>
        /// no_of_copies and Position arrive as text and are parsed with Convert.ToInt32 in
        /// CreateMailMergeDataFile, so both must hold integer text there.
        /// </summary>
        public static string no_of_copies;
        public static string Position;
        public static string gp;
        public static string patient_dob;
        public static string patient_id;
        /// <summary>
        /// Reapplied through myPrinters.SetDefaultPrinter once label printing finishes, and again
        /// in GetDoc's closing cleanup.
        /// </summary>
        public static string DefaultPrinterName;
        /// <summary>
        /// Subfolder name under LocalApplicationData; the SQLite file named below lives there and
        /// survives the cleanup in GetDoc because of its .sqlite extension.
        /// </summary>
        static string FOLDER_NAME = "dalnoNex";

        static string SQLite_Name = "plugin.sqlite";

        /// <summary>
        /// Full document URL exactly as given on the command line, token included; the download,
        /// getToken and the placeholder-path derivation all read it.
        /// </summary>
        private static string FileURlWithToken;


        /// <summary>
        /// Status text for the progress dialog, assigned just before each dlg.ChangeStatusLabel
        /// call.
        /// </summary>
        public static string status_text;
        /// <summary>
        /// Progress dialog whose message loop runs on the main thread while GetDoc works on another
        /// thread; GetDoc closes it with Closedialog and uses its handle to own message boxes.
        /// </summary>
        public static dlgProcess dlg;
        static frmQuickPrint _dlgQuickPrint;
        static Thread getDocThread;
        static Thread quickPrintThread;

        /// <summary>
        /// Word instance and document opened by PrintLabel; CreateMailMergeDataFile uses both, so
        /// it may only run after PrintLabel has opened the document.
        /// </summary>
        private static Microsoft.Office.Interop.Word.Application wrdApp;
        private static Microsoft.Office.Interop.Word._Document wrdDoc;
        /// <summary>
        /// Missing.Value and a boxed false, passed by ref to Word COM methods whose optional
        /// parameters are declared as object.
        /// </summary>
        private static Object oMissing = System.Reflection.Missing.Value;
        private static Object oFalse = false;

        //Messages
        public static string MSG_ALREADY_DOC_OPEN = "A copy of the same file seems to be opened in Word or another app!\n" +
                                                    "Please close it to be able to get a new copy.";
        public static string MSG_LOADING_DOCUMENT = "Loading document, please wait...";
        public static string MSG_ERROR_DOWNLOADING_MESSAGE = "ERROR: File could not be downloaded. Please try again.";
        public static string MSG_NO_WORD = @"ERROR: Cannot load document - Microsoft Word is not available in your system.";
        public static string MSG_UNKNOWN_ERROR = "Unknown error ";
        public static string MSG_NEED_ARGU = "Application needs arguments";
        public static string MSG_LAUNCHING_Word = "Launching Microsoft Word, Please wait...";

        /// <summary>
        /// The six-argument form reads positions 0 to 4: header, document URL, base URL, kind and
        /// type. The seven-argument form reads positions 0 to 5: type, size, copies, position,
        /// placeholder URL and document URL.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments, only an explanatory message is shown and the process ends.
            if (args.Length == 0)
            {
                MessageBox.Show("This application cannot be run independently.");
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 6)
            {
                sourceHeader = args[0];
                // url keeps only the server document name, e.g. ".../report_v2_abc123.doc" gives
                // "report_v2.doc", while Token becomes "abc123".
                url = getFileURL(args[1]);
                Logger.Log("D U : " + args[1]);
                FileURlWithToken = args[1];
                Token = getToken(FileURlWithToken);
                baseURL = args[2];
                //check type
                if (args[3] == "LabelTemplate")
                    isTemplate = true;
                type = args[4];
            }
            //chk if u r using for label
            else if (args.Length == 7)
            {
                type = args[0];
                size = args[1];
                no_of_copies = args[2];
                Position = args[3];
                Place_Holder_Path = args[4];
                // Same derivation as the six-argument form, but here the document URL is the sixth
                // argument; isTemplate is reset so this form always prints.
                url = getFileURL(args[5]);
                Logger.Log("D U : " + args[5]);
                FileURlWithToken = args[5];
                Token = getToken(FileURlWithToken);
                isTemplate = false;
            }


            if (!isTemplate)
            {
                // The quick-print form runs its own message loop on an STA thread; Join blocks
                // Main until that form closes, so the download starts only afterwards.
                quickPrintThread = new Thread(ShowQuickPrint);
                quickPrintThread.SetApartmentState(ApartmentState.STA);
                quickPrintThread.Start();
                quickPrintThread.Join();
                // GetDoc runs on an STA thread because it drives Word through COM; Application.Run
                // keeps the main thread pumping the dialog until the dialog closes or GetDoc calls
                // Application.Exit.
                dlg = new dlgProcess();
                getDocThread = new Thread(GetDoc);
                getDocThread.SetApartmentState(ApartmentState.STA);
                getDocThread.Start();


                Application.Run(dlg);


            }
            else if (isTemplate)
            {

                // Templates skip the quick-print form and go straight to the download behind the
                // progress dialog.
                dlg = new dlgProcess();
                getDocThread = new Thread(GetDoc);
                getDocThread.SetApartmentState(ApartmentState.STA);
                getDocThread.Start();


                Application.Run(dlg);
            }
        }

        /// <summary>
        /// Thread body for the quick-print form; Application.Run returns when the form closes,
        /// which ends this thread and releases the Join in Main.
        /// </summary>
        static void ShowQuickPrint()
        {
            _dlgQuickPrint = new frmQuickPrint("");

            Application.Run(_dlgQuickPrint);
        }
        /// <summary>
        /// Gets a document that supposed to be opened by plugin...
        /// </summary>
        private static void GetDoc()
        {
            //Launch MS Word
            if (!isCancelled)
            {
                try
                {
                    // Drops the last four characters when the name ends in "html", so the ".doc"
                    // lookup below can still find the extension.
                    if (url.EndsWith("html"))
                        url = url.Substring(0, url.Length - 4);
                    DocManager manager;
                    // Path of the proxy settings file, passed to every API call; this method only
                    // logs it and does not read it.
                    string proxypath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "prinoRaSettings");
                    proxypath = proxypath + "\\config.xml";
                    Logger.Log("Proxy Path: " + proxypath);
                    DOCUMENT_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);

                    if (!Directory.Exists(DOCUMENT_PATH))
                    {
                        Directory.CreateDirectory(DOCUMENT_PATH);
                    }

                    // url holds no slash, so first is 0 and the local name runs up to and
                    // including the first ".doc"; for "report_v2.doc" the whole name is kept.
                    int last = url.IndexOf(".doc") + ".doc".Length;
                    int first = url.LastIndexOf('/') + 1;
                    string filePath = DOCUMENT_PATH + "\\" + url.Substring(url.LastIndexOf('/') + 1, last - first);

                    Logger.Log(filePath);
                    Logger.Log("Initialize to Download Document " + Path.GetFileName(filePath));
                    // When a copy already exists, every file in the folder except the SQLite store
                    // is deleted; a delete that throws, as for a file held open elsewhere, shows a
                    // message and ends GetDoc.
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            DirectoryInfo currentDir = new DirectoryInfo(DOCUMENT_PATH);
                            foreach (FileInfo file in currentDir.GetFiles())
                            {
                                try
                                {
                                    if (file.Extension != ".sqlite")
                                        file.Delete();
                                }
                                catch (Exception)
                                {

                                    MessageBox.Show(new WindowWrapper(dlg.Handle), MSG_ALREADY_DOC_OPEN, MsgTitle, MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                                    dlg.Closedialog();
                                    return;

                                }
                            }
                        }
                        catch (Exception)
                        {

                            MessageBox.Show(new WindowWrapper(dlg.Handle), MSG_ALREADY_DOC_OPEN, MsgTitle, MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                            dlg.Closedialog();
                            return;
                        }



                    }
                    try
                    {
                        // Clears stored records for this path in the SQLite store; a failure is
                        // shown but does not stop the download.
                        Eloquent eloquentInstance = new Eloquent(DOCUMENT_PATH + "\\" + SQLite_Name);
                        eloquentInstance.cleanRecords(filePath);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(error.Message);
                        MessageBox.Show(error.Message);
                    }

                    string strPlaceHolders = "";
                    //Download the Actual doc.
                    try
                    {
                        Logger.Log("File Path : " + FileURlWithToken);
                        Logger.Log("File Destination Path : " + filePath);
                        // Downloads from the tokenised URL to the local path; any failure closes
                        // the dialog and ends GetDoc.
                        API.DownloadFile(FileURlWithToken, filePath, proxypath);
                        Logger.Log(Path.GetFileName(filePath) + " downloaded Sucessfully");
                    }
                    catch (Exception error)
                    {
                        dlg.Closedialog();
                        Logger.Log("ERROR: while Downloading file" + Path.GetFileName(filePath) + error.Message);
                        MessageBox.Show("ERROR: Downloading file d " + error.Message);

                        return;
                    }
                    if (!isTemplate)
                    {
                        // Without a placeholder URL from the command line, the first ".doc" after
                        // the last slash becomes ".php", e.g. ".../report_v2_abc123.doc" becomes
                        // ".../report_v2_abc123.php".
                        if (string.IsNullOrEmpty(Place_Holder_Path))
                        {
                            int docIndex = FileURlWithToken.Trim().IndexOf(".doc", FileURlWithToken.Trim().LastIndexOf('/') + 1);
                            Place_Holder_Path = FileURlWithToken.Trim().Remove(docIndex, ".doc".Length).Insert(docIndex, ".php");
                        }

                        try
                        {
                            Logger.Log("Place Holder Path : " + Place_Holder_Path);
                            // The placeholder XML becomes the merge data; its Details elements
                            // supply the columns and values used in CreateMailMergeDataFile.
                            strPlaceHolders = API.GetXMLPlaceholders(Place_Holder_Path, proxypath);
                            Logger.Log("Place Holders downloaded Sucessfully");
                        }
                        catch (Exception ex)
                        {
                            dlg.Closedialog();
                            Logger.Log("ERROR: While Downloading Place Holders due to " + ex.Message);
                            MessageBox.Show("ERROR: Downloading file p " + ex.Message);
                            return;


                        }
                        status_text = "Preparing document, please wait...";
                        dlg.ChangeStatusLabel();
                        // Prints synchronously through Word, then reapplies DefaultPrinterName and
                        // ends all message loops, which lets Main return from Application.Run.
                        PrintLabel(filePath, strPlaceHolders);
                        myPrinters.SetDefaultPrinter(DefaultPrinterName);

                        Application.Exit();
                        return;
                    }
                    else
                    {

                        // Templates go to DocManager with strPlaceHolders still empty, because
                        // only the print path fetches placeholders.
                        try
                        {
                            manager = new DocManager();
                            status_text = "Preparing document, please wait...";
                            dlg.ChangeStatusLabel();
                        }
                        catch (Exception ex)
                        {
                            dlg.Closedialog();
                            Logger.Log(ex.Message);
                            return;
                        }


                        // A false result from LaunchDoc is reported as Word being unavailable.
                        if (manager.LaunchDoc(filePath, strPlaceHolders))
                        {
                            Application.Exit();
                            return;
                        }
                        else
                        {
                            MessageBox.Show(MSG_NO_WORD, MsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            Logger.Log("ERROR: " + MSG_NO_WORD);
                        }
                    }



                    // Application.Exit does not stop this thread, so execution continues into the
                    // cleanup below.
                    Application.Exit();



                }
                catch (Exception ex)
                {
                    // Unexpected errors are only logged; the cleanup below still runs.
                    Logger.Log(MSG_UNKNOWN_ERROR + ex.Message);
                }


                // Reached when the try block falls through or throws, but not on paths that
                // returned earlier; any error here is ignored.
                try
                {
                    dlg.Closedialog();
                    if (!isTemplate)
                    {
                        myPrinters.SetDefaultPrinter(DefaultPrinterName);
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // Cancelled before any work: only the dialog is closed and the application exits.
                dlg.Closedialog();
                Application.Exit();
            }
        }

        /// <summary>
        /// Opens the downloaded document in a visible Word instance and builds the merge data file
        /// from the XML. It merges straight to the printer, then closes the document unsaved and
        /// quits Word. It must run on an STA thread, and it sets the wrdApp and wrdDoc fields that
        /// CreateMailMergeDataFile depends on.
        /// </summary>
        private static void PrintLabel(string doc, string xml)
        {

            //MS Word object
            wrdApp = new Microsoft.Office.Interop.Word.Application();

            wrdApp.Visible = true;
            wrdDoc = wrdApp.Documents.Open(doc);
            Selection wordDocContent = wrdApp.Selection;
            Logger.Log("Label" + xml);
            // Attaches DataDoc.doc as wrdDoc's merge data source before the main document type is
            // chosen.
            CreateMailMergeDataFile(xml);

            Logger.Log(type);
            //Select Main Document Type

            if (type == "envelope")
            {
                wrdDoc.MailMerge.MainDocumentType = WdMailMergeMainDocType.wdEnvelopes;
            }
            else if (type == "label")
            {
                wrdDoc.MailMerge.MainDocumentType = WdMailMergeMainDocType.wdMailingLabels;
            }
            // Stores the document's content as an AutoText entry named "MyLabelLayout" in Word's
            // Normal template.
            wrdApp.NormalTemplate.AutoTextEntries.Add("MyLabelLayout", wrdDoc.Content);

            wrdDoc.MailMerge.Destination = WdMailMergeDestination.wdSendToPrinter;
            if (type == "envelope" || type == "label")
            {
                // Blank-line suppression and the record range are applied only for the envelope
                // and label types.
                wrdDoc.MailMerge.SuppressBlankLines = true;
                wrdDoc.MailMerge.DataSource.FirstRecord = 1;
                wrdDoc.MailMerge.DataSource.LastRecord = -16;


            }
            // oFalse is passed as the Pause argument, so Word does not pause the merge to report
            // errors.
            wrdDoc.MailMerge.Execute(ref oFalse);

            // Marking the document Saved and passing wdDoNotSaveChanges closes it without a prompt
            // and leaves the downloaded file as it was.
            object saveChanges = WdSaveOptions.wdDoNotSaveChanges;
            wrdDoc.Saved = true;
            wrdDoc.Close(ref saveChanges, ref oMissing, ref oMissing);


            // ReleaseComObject is repeated until the runtime's reference count reaches zero, so no
            // wrapper keeps Word alive after Quit.
            while (Marshal.ReleaseComObject(wrdDoc) > 0)
            {
            }
            if (wrdApp != null)
            {
                ((Microsoft.Office.Interop.Word._Application)wrdApp).Quit(ref saveChanges, ref oMissing, ref oMissing);
                while (Marshal.ReleaseComObject(wrdApp) > 0)
                {
                }
            }
            wrdDoc = null;
            wrdApp = null;

            dlg.Closedialog();

        }

        /// <summary>
        /// Writes the placeholder XML into DataDoc.doc and attaches that file as wrdDoc's merge
        /// source. A Details element with two or more child nodes gives one column per child; any
        /// other gives one column of its own name, so
        /// &lt;Details&gt;&lt;name/&gt;&lt;town/&gt;&lt;/Details&gt; gives "name,town". Row 1 holds
        /// the headers, then Position - 1 blank records, then no_of_copies identical data records.
        /// </summary>
        private static void CreateMailMergeDataFile(string xml)
        {
            Microsoft.Office.Interop.Word._Document appWord = null;
            string headersString = "";
            try
            {




                DOCUMENT_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);


                if (!Directory.Exists(DOCUMENT_PATH))
                {
                    Directory.CreateDirectory(DOCUMENT_PATH);
                }
                Object missing = System.Reflection.Missing.Value;
                Object path = DOCUMENT_PATH + "\\DataDoc.doc";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                try
                {
                    // If parsing throws, headersString keeps the columns collected so far and the
                    // data source is still created with them.
                    foreach (XmlNode child in doc.GetElementsByTagName("Details"))
                    {
                        if (child.ChildNodes.Count >= 2)
                        {
                            foreach (XmlNode grandchild in child.ChildNodes)
                            {
                                headersString = headersString != "" ? headersString + "," + grandchild.Name : grandchild.Name;
                            }
                        }
                        else
                        {
                            headersString = headersString != "" ? headersString + "," + child.Name : child.Name;
                        }
                    }
                }
                catch (System.Exception er)
                {
                    Logger.Log("XML Parse Error : " + er.Message);
                }
                Object Headers = headersString;
                // CreateDataSource writes DataDoc.doc with the header list as the first table row
                // and links it to wrdDoc; the file is then reopened hidden so its table can be
                // filled.
                wrdDoc.MailMerge.CreateDataSource(ref path, ref missing, ref missing, ref Headers, ref missing, ref missing, ref missing, ref missing, ref missing);
                Object ReadOnly = missing, AddToRecentFiles = missing, PasswordDocument = missing, PasswordTemplate = missing, Revert = missing, WritePasswordDocument = missing, WritePasswordTemplate = missing, Format = missing, Encoding = missing, Visible = false, OpenAndRepair = missing, DocumentDirection = missing, NoEncodingDialog = missing, XMLTransform = System.Type.Missing;
                appWord = wrdApp.Documents.Open(ref path, ref missing, ref ReadOnly, ref AddToRecentFiles,
                                                                   ref PasswordDocument, ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                                                                   ref Encoding, ref Visible, ref OpenAndRepair, ref DocumentDirection, ref NoEncodingDialog, ref XMLTransform);

                int i;
                //Add Rows for multiple label copies

                for (i = 1; i <= Convert.ToInt32(no_of_copies) + Convert.ToInt32(Position) - 1 - 1; i++)
                {
                    // Adds no_of_copies + Position - 2 rows; e.g. 3 copies at Position 2 add 3
                    // rows, and the last row written below is row 5 (header, one blank row, three
                    // copies).
                    appWord.Tables[1].Rows.Add(ref missing);
                }
                //Frist to Fill in empty spots
                int column = 0;
                // Rows 2 to Position get empty values in every column, so the first Position - 1
                // merge records print blank and the real records start after them.
                for (i = 1; i <= Convert.ToInt32(Position) - 1; i++)
                {
                    column = 0;
                    foreach (XmlNode child in doc.GetElementsByTagName("Details"))
                    {
                        if (child.ChildNodes.Count >= 2)
                        {
                            foreach (XmlNode grandchild in child.ChildNodes)
                            {
                                column += 1;

                                // Columns are counted in the same traversal order used for the
                                // headers, so each cell lines up with its header name.
                                FillRow(appWord, i + 1, column, "");
                            }
                        }
                        else
                        {
                            column += 1;
                            FillRow(appWord, i + 1, column, "");
                        }
                    }
                }
                //Fill in actual stuff
                for (i = 1; i <= Convert.ToInt32(no_of_copies); i++)
                {
                    XmlNodeList headers = doc.GetElementsByTagName("Details");
                    column = 0;
                    foreach (XmlNode child in headers)
                    {
                        if (child.ChildNodes.Count >= 2)
                        {

                            foreach (XmlNode grandchild in child.ChildNodes)
                            {
                                column += 1;
                                // Copy i goes in row i + Position; with Position 2, the copies
                                // land in rows 3, 4 and 5.
                                FillRow(appWord, i + Convert.ToInt32(Position) - 1 + 1, column, grandchild.InnerText);
                            }
                        }
                        else
                        {
                            column += 1;
                            FillRow(appWord, i + Convert.ToInt32(Position) - 1 + 1, column, child.InnerText);
                        }
                    }
                }

            }
            catch (Exception err)
            {

                Logger.Log(err.Message);
            }
            finally
            {
                // Save and Close run even after an error, keeping whatever cells were filled; if
                // the open itself failed, appWord is null and nothing happens.
                appWord?.Save();
                appWord?.Close(ref oFalse);

            }

        }

        /// <summary>
        /// Appends text to a cell of the document's first table; row and column are 1-based, and an
        /// empty string leaves the cell as it is.
        /// </summary>
        private static void FillRow(Microsoft.Office.Interop.Word._Document oDoc, int Row, int column, string value)
        {
            oDoc.Tables[1].Cell(Row, column).Range.InsertAfter(value);
        }


        /// <summary>
        /// Reverses Encrypt. It base64-decodes the input and decrypts with a key derived from the
        /// SHA-256 of passwordBytes. It then drops the leading GetSaltSize bytes and reads the rest
        /// as UTF-8. The caller must pass the same bytes that were given to Encrypt.
        /// </summary>
        public static string Decrypt(string decryptedText, byte[] passwordBytes)
        {
            byte[] bytesToBeDecrypted = Convert.FromBase64String(decryptedText);
            SHA256 sha256 = SHA256.Create();
            passwordBytes = sha256.ComputeHash(passwordBytes);

            byte[] bytesDecrypted = AES_Decrypt(bytesToBeDecrypted, passwordBytes);

            // The salt length is recomputed from the hashed password alone, so no length is stored
            // with the data; a salt size of 12 discards the first 12 decrypted bytes.
            int saltSize = GetSaltSize(passwordBytes);
            byte[] salt = new byte[bytesDecrypted.Length - saltSize];
            for (int i = saltSize; i < bytesDecrypted.Length; i++)
                salt[i - (saltSize)] = bytesDecrypted[i]; // Remove salt

            string result = Encoding.UTF8.GetString(salt);


            return result;
        }

        /// <summary>
        /// Prepends GetSaltSize random bytes to the UTF-8 text. It encrypts with AES-256-CBC using
        /// a key and IV derived from the SHA-256 of passwordBytes, and returns base64. Identical
        /// text encrypts differently on each call whenever the salt size is above 0.
        /// </summary>
        public static string Encrypt(string text, byte[] passwordBytes)
        {
            byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(text);
            SHA256 sha256 = SHA256.Create();
            passwordBytes = sha256.ComputeHash(passwordBytes);
            byte[] saltBytes = GetRandomBytes(GetSaltSize(passwordBytes));

            byte[] bytesWithSalt = new byte[saltBytes.Length + bytesToBeEncrypted.Length];

            for (int i = 0; i < saltBytes.Length; i++)
                bytesWithSalt[i] = saltBytes[i];

            for (int i = 0; i < bytesToBeEncrypted.Length; i++)
                bytesWithSalt[i + saltBytes.Length] = bytesToBeEncrypted[i];

            byte[] bytesEncrypted = AES_Encrypt(bytesWithSalt, passwordBytes);


            string result = Convert.ToBase64String(bytesEncrypted);
            return result;
        }

        /// <summary>
        /// Returns a 32-byte SHA-256 digest of a fixed 8-byte array, so every call yields the same
        /// bytes; Encrypt and Decrypt hash their argument once more.
        /// </summary>
        public static byte[] GetPasswordBytes()
        {
            byte[] passwordBytes = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            SHA256 sha256 = SHA256.Create();

            passwordBytes = sha256.ComputeHash(passwordBytes);

            return passwordBytes;
        }

        /// <summary>
        /// Fills a buffer of the requested length from the system cryptographic random generator; a
        /// length of 0 gives an empty array.
        /// </summary>
        public static byte[] GetRandomBytes(int length)
        {
            RandomNumberGenerator rndNumGenerator = RandomNumberGenerator.Create();
            byte[] rndBytes = new byte[length];
            rndNumGenerator.GetBytes(rndBytes);

            return rndBytes;
        }

        /// <summary>
        /// Derives two bytes with PBKDF2 over 1000 iterations, using the password as its own salt.
        /// It writes each byte as decimal text and sums all the digits. E.g. bytes 12 and 207 give
        /// "12207", and 1+2+2+0+7 = 12. The result lies between 0 and 38 and depends only on the
        /// password.
        /// </summary>
        public static int GetSaltSize(byte[] passwordBytes)
        {
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000);
            byte[] keyBytes = key.GetBytes(2);

            StringBuilder keyBytesString = new StringBuilder();
            for (int i = 0; i < keyBytes.Length; i++)
            {
                int keyByteInt = Convert.ToInt32(keyBytes[i]);
                keyBytesString.Append(keyByteInt.ToString());
            }

            int saltSize = 0;
            foreach (char item in keyBytesString.ToString())
            {
                saltSize += Convert.ToInt32(item.ToString());
            }

            return saltSize;
        }

        /// <summary>
        /// Decrypts AES-256-CBC data with a key and IV read in that order from one PBKDF2 stream
        /// over passwordBytes, using the password as its own salt. A wrong password or damaged
        /// input usually fails with a CryptographicException when the padding is checked on close.
        /// </summary>
        public static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            byte[] decryptedBytes = null;

            // The salt bytes must be at least 8 bytes.
            byte[] saltBytes = passwordBytes;

            using (MemoryStream ms = new MemoryStream())
            {
                using (RijndaelManaged AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    // The first 32 derived bytes become the key and the next 16 the IV, so
                    // reordering these calls changes both; AES_Encrypt must use the same order.
                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        // Closing the CryptoStream processes the final block and strips the
                        // padding; reading ms before this would miss that block.
                        cs.Close();
                    }
                    decryptedBytes = ms.ToArray();
                }
            }

            return decryptedBytes;
        }

        /// <summary>
        /// Mirror of AES_Decrypt with the same key and IV derivation; the output is padded to a
        /// multiple of 16 bytes, so 20 input bytes give 32.
        /// </summary>
        public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            byte[] encryptedBytes = null;

            // The salt bytes must be at least 8 bytes.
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
                        // Close writes the padded final block before the buffer is read.
                        cs.Close();
                    }
                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

        /// <summary>
        /// Returns the text after the last dot, e.g. "abc123.doc" gives "doc"; a string with no dot
        /// comes back whole.
        /// </summary>
        static string getExt(string str)
        {
            string[] parts = str.Split('.');
            return parts[parts.Length - 1];
        }

        /// <summary>
        /// Builds the server document name from a URL by dropping the last underscore-separated
        /// part while keeping its extension; ".../report_v2_abc123.doc" yields "report_v2.doc". The
        /// name ends at the first ".doc" after the last slash, and single quotes are doubled.
        /// </summary>
        static string getFileURL(string arg)
        {
            int last = arg.IndexOf(".doc", arg.LastIndexOf('/') + 1) + ".doc".Length;
            int first = arg.LastIndexOf('/') + 1;
            string[] nameParts = arg.Substring(arg.LastIndexOf('/') + 1, last - first).Split('_');
            string docName = "";
            for (int i = 0; i < nameParts.Length - 1; i++)
            {
                docName += nameParts[i] + "_";
            }
            // Removes the trailing underscore added by the loop; a name with no underscore leaves
            // docName empty, and this Remove then throws.
            docName = docName.Remove(docName.Length - 1);
            docName = escapeString(docName) + "." + getExt(nameParts[nameParts.Length - 1]);
            return docName;
        }
        /// <summary>
        /// Returns the document URL exactly as given on the command line, token included.
        /// </summary>
        public static string getFileURlWithToken()
        {
            return FileURlWithToken;
        }
        /// <summary>
        /// Returns the document's path in the per-user folder, creating the folder if needed;
        /// unlike GetDoc it keeps url whole rather than cutting it at ".doc".
        /// </summary>
        static string getLocalFileURL()
        {
            if (url.EndsWith("html"))
                url = url.Substring(0, url.Length - 4);

            DOCUMENT_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);

            if (!Directory.Exists(DOCUMENT_PATH))
            {
                Directory.CreateDirectory(DOCUMENT_PATH);
            }
            return DOCUMENT_PATH + "\\" + url.Substring(url.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Takes the file name from the URL's path without its query, keeps the part after the last
        /// underscore and drops its extension, so ".../report_v2_abc123.doc?x=1" gives "abc123"
        /// with single quotes doubled. arg must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        public static string getToken(string arg)
        {
            arg = Path.GetFileName(new Uri(arg).LocalPath);
            Logger.Log("File With Token : " + arg);

            Logger.Log("Token : " + escapeString(Path.GetFileNameWithoutExtension(arg.Split("_".ToCharArray()).Last())));

            return escapeString(Path.GetFileNameWithoutExtension(arg.Split("_".ToCharArray()).Last()));
        }

        /// <summary>
        /// Collects the status details for a document that is already opened
        /// </summary>
        private static void reportStatusFileAlreadyOpened()
        {
            // Raises the connection limit and enables TLS 1.0 to 1.2 for the whole process.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1600;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            using (var wb = new WebClient())
            {
                var data = new NameValueCollection();
                // Derives the token from FileURlWithToken like getToken, but without URI parsing
                // or quote escaping.
                String token = Path.GetFileNameWithoutExtension(FileURlWithToken.Split("_".ToCharArray()).Last());
                data.Add("token", token);
                data.Add("UserDomainName", Environment.UserDomainName);
                data.Add("UserName", Environment.UserName);
                data.Add("MachineName", Environment.MachineName);
                data.Add("Status", "Already opened");
                // The collected fields are the token, user domain, user name, machine name, a
                // fixed status and the first IPv4 address.
                data.Add("IP", LocalIPAddress());
            }
        }
        /// <summary>
        /// Returns the first IPv4 address resolved for this machine's host name, or an empty string
        /// when there is none; IPv6 entries are skipped.
        /// </summary>
        public static string LocalIPAddress()
        {
            String localIP = "";
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            return localIP;
        }

        /// <summary>
        /// Kills any running TrayIconAgent processes, waits one second, then starts a new one with
        /// the title, the message and "4000" as three quoted arguments; any failure is shown in a
        /// message box.
        /// </summary>
        public static void showNotificationWithMessage(string message)
        {
            try
            {
                String[] arr = new String[3];
                arr[0] = MsgTitle; arr[1] = message; arr[2] = "4000";
                Process[] runningToasts = Process.GetProcessesByName("TrayIconAgent");
                foreach (Process process in runningToasts)
                {
                    process.Kill();
                }
                Thread.Sleep(1000);
                Process.Start(Application.StartupPath + "\\TrayIconAgent.exe", "\"" + arr[0] + "\" \"" + arr[1] + "\" \"" + arr[2] + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Doubles every single quote, e.g. "it's" becomes "it''s", which is the escaping used
        /// inside SQL string literals.
        /// </summary>
        public static string escapeString(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
