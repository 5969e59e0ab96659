/*
 * Runs evdaVex.exe against a local server started with proxy credentials. It checks the downloaded
 * document, its placeholder .xml, the plugin.sqlite record and the log in the evdaVex data folder.
 * The start takes the document URL, the server root and a third value: "0", "SkipPlaceHolder" or
 * "True". That value decides whether placeholders are filled, whether the download is recorded and
 * which folder it lands in. Other tests call Program's static helpers, some private ones through
 * reflection, and drive the Eloquent store directly on a fresh database file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using evdaVex;
using Xunit;

namespace tests
{
    // evdaVex.exe run as the web page starts it, against the stand-in server.
    public class EvdaVexTests
    {
        /// <summary>
        /// Started with the same user and password that the first test's proxy config carries.
        /// </summary>
        static readonly int port = Suite.StartServer(Suite.NewFolder(), "jdoe", "s3cret");
        static readonly string exe = Suite.Exe("evdaVex", "evdaVex.exe");
        /// <summary>
        /// Relative path of the sample document; its last underscore part, 5f2a9c, is the token the
        /// tests expect to see recorded.
        /// </summary>
        const string Document = "plugin/temp/Doe_Jane_10000_5f2a9c.doc";

        // The user's folder holds ".doc" in its name, as j.docherty's does.
        static string NewAppData() => Directory.CreateDirectory(Path.Combine(Suite.NewFolder(), "j.docherty")).FullName;

        /// <summary>
        /// Writes the optional settings file into prinoRaSettings under the data folder before the
        /// start. It then runs the program to its end with no key presses and returns its evdaVex
        /// folder.
        /// </summary>
        static string Run(string settingsFile, string settings, params string[] args)
        {
            string appData = NewAppData();
            if (settingsFile != null)
            {
                Directory.CreateDirectory(Path.Combine(appData, "prinoRaSettings"));
                File.WriteAllText(Path.Combine(appData, "prinoRaSettings", settingsFile), settings);
            }
            Suite.Run(exe, appData, args);
            return Path.Combine(appData, "evdaVex");
        }

        /// <summary>
        /// Calls a private static method of Program by name. A wrong name gives a null method, and
        /// Invoke on it throws a NullReferenceException.
        /// </summary>
        static object Private(string method, params object[] args) =>
            typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void DocumentOpensThroughTheUserProxyWithPlaceholdersFilledAndIsRecorded()
        {
            // The key from GetPasswordBytes is written as Base64 into VerifyPassword, beside the
            // password that Encrypt made with that key.
            byte[] key = Program.GetPasswordBytes();
            string config = "<ProxyDetails><ProxyServer>http://localhost:" + port + "</ProxyServer><UserName>jdoe</UserName><Password>"
                + Program.Encrypt("s3cret", key) + "</Password><VerifyPassword>" + Convert.ToBase64String(key) + "</VerifyPassword></ProxyDetails>";
            // word.docserver.example is known to the proxy alone.
            string folder = Run("config.xml", config, "http://word.docserver.example/" + Document, "http://word.docserver.example/", "0");
            // The [FirstName] [LastName] placeholders were filled, and the matching .xml beside
            // the document shows the placeholder step ran.
            Assert.StartsWith("Patient: Jane Doe\n", File.ReadAllText(Path.Combine(folder, "Doe_Jane_10000.doc")));
            Assert.True(File.Exists(Path.Combine(folder, "Doe_Jane_10000.xml")));
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(folder, "plugin.sqlite")))
            {
                db.Open();
                // Reads the first row of documents: token, the server root as upload URL, and
                // status 0, joined by spaces.
                Assert.Equal("5f2a9c http://word.docserver.example/ 0", new SQLiteCommand("select token || ' ' || upload_url || ' ' || upload_status from documents", db).ExecuteScalar());
            }
        }

        [Fact]
        public void SkipPlaceHolderOpensTheDocumentAsItIs()
        {
            // Third argument SkipPlaceHolder: the document keeps its placeholders and no .xml is
            // written, yet the token is still recorded.
            string folder = Run(null, null, "http://localhost:" + port + "/" + Document, "http://localhost:" + port + "/", "SkipPlaceHolder");
            Assert.StartsWith("Patient: [FirstName] [LastName]", File.ReadAllText(Path.Combine(folder, "Doe_Jane_10000.doc")));
            Assert.False(File.Exists(Path.Combine(folder, "Doe_Jane_10000.xml")));
            // The lookup key is the folder and the file name joined with a backslash.
            Assert.Equal("5f2a9c", new Eloquent(Path.Combine(folder, "plugin.sqlite")).getStoredToken(folder + "\\Doe_Jane_10000.doc"));
        }

        [Fact]
        public void JustOpenPutsTheDocumentApartAndRecordsNothing()
        {
            // Third argument True: the document goes to a Just_Open subfolder, and no database is
            // created in either folder.
            string folder = Run(null, null, "http://localhost:" + port + "/" + Document, "http://localhost:" + port + "/", "True");
            Assert.StartsWith("Patient: Jane Doe", File.ReadAllText(Path.Combine(folder, "Just_Open", "Doe_Jane_10000.doc")));
            Assert.False(File.Exists(Path.Combine(folder, "plugin.sqlite")));
            Assert.False(File.Exists(Path.Combine(folder, "Just_Open", "plugin.sqlite")));
        }

        [Fact]
        public void BringToFrontShowsThePromptBeforeTheDownload()
        {
            // BringToFront is set in settings.xml. The prompt's log line must come no later than
            // the download line; a missing prompt line gives -1, which is below the range.
            string folder = Run("settings.xml", "<Settings><BringToFront>True</BringToFront></Settings>", "http://localhost:" + port + "/" + Document, "http://localhost:" + port + "/", "0");
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Doc_Logs"), "*.txt", SearchOption.AllDirectories)[0]);
            Assert.InRange(log.IndexOf("Prompt shown"), 0, log.IndexOf("Initialize to Download Document"));
        }

        [Fact]
        public void DatabaseOfAnEarlierSchemaEndsTheRunWithItsMessage()
        {
            // A documents table without the token and upload_url columns plays the part of a
            // database from an earlier schema.
            string appData = NewAppData(), folder = Path.Combine(appData, "evdaVex");
            Directory.CreateDirectory(folder);
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(folder, "plugin.sqlite")))
            {
                db.Open();
                new SQLiteCommand("create table documents (local_file_path_url, upload_status)", db).ExecuteNonQuery();
            }
            using (var evdaVex = Suite.Start(exe, appData, "http://localhost:" + port + "/" + Document, "http://localhost:" + port + "/", "0"))
            {
                // The message shows after the progress dialog has closed and the error is logged.
                for (int i = 0; i < 300 && !(Directory.Exists(Path.Combine(folder, "Doc_Logs"))
                    && File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Doc_Logs"), "*.txt", SearchOption.AllDirectories)[0]).Contains("upload_url")); i++)
                    System.Threading.Thread.Sleep(200);
                // The loop above waits up to 300 × 200 ms, 60 s, for the log to mention
                // upload_url. Only then is Return pressed in the message box titled
                // Program.MsgTitle.
                Suite.Press(Program.MsgTitle, "Return");
                // A run still alive after 30 s is killed so it does not outlive the test, and the
                // assertion then fails.
                bool ended = evdaVex.WaitForExit(30000);
                if (!ended) evdaVex.Kill();
                Assert.True(ended);
            }
        }

        [Fact]
        public void FileNameDropsTheTokenAndMustStayInsideTheFolder()
        {
            // The token after the last underscore is dropped, a .dochtml ending becomes .doc, and
            // an apostrophe is doubled.
            Assert.Equal("Doe_Jane_10000.doc", Private("getFileURL", "http://h/plugin/temp/Doe_Jane_10000_5f2a9c.doc"));
            Assert.Equal("O''Neil_Ann_7.doc", Private("getFileURL", "http://h/O'Neil_Ann_7_abc.dochtml"));
            string folder = Path.Combine(Path.GetTempPath(), "evdaVex");
            Assert.Equal(true, Private("IsInsideFolder", folder + "\\Doe_Jane_10000.doc", folder));
            // A ".." step that climbs out of the folder is refused, and so is a sibling folder
            // whose name merely starts with the folder's name.
            Assert.Equal(false, Private("IsInsideFolder", folder + "\\..\\evil.doc", folder));
            Assert.Equal(false, Private("IsInsideFolder", folder + "X\\evil.doc", folder));
        }

        [Fact]
        public void UploadRecordsAreCleanedOnlyOnceUploaded()
        {
            // A local path with an apostrophe and a space, paired with a URL whose last underscore
            // part is the token.
            string path = Path.Combine(Suite.NewFolder(), "plugin.sqlite"), local = "C:\\evdaVex\\O'Neil Ann_7.doc";
            var store = new Eloquent(path);
            store.store(new[] { "http://h/temp/O'Neil Ann_7_5f2a9c.doc", "http://h/" }, local);
            // cleanRecords leaves a record that has not yet been marked uploaded.
            store.cleanRecords(local);
            Assert.Equal("5f2a9c", store.getStoredToken(local));
            Assert.Equal("http://h/", store.getServerURL(local));
            // After updateStatus the server URL reads as empty, and the next cleanRecords removes
            // the record, so the token also reads empty.
            store.updateStatus(local);
            Assert.Equal("", store.getServerURL(local));
            store.cleanRecords(local);
            Assert.Equal("", store.getStoredToken(local));
        }

        [Fact]
        public void VersionRowIsCreatedOnFirstUseAndKeptAfter()
        {
            string path = Path.Combine(Suite.NewFolder(), "plugin.sqlite");
            var store = new Eloquent(path);
            // The first getVersion creates the version_control row with 1.0.0.0.
            Assert.Equal("1.0.0.0", store.getVersion());
            using (var db = new SQLiteConnection("Data Source=" + path))
            {
                db.Open();
                new SQLiteCommand("update version_control set version_number = '2.0.0.0'", db).ExecuteNonQuery();
            }
            // A version changed outside the store is read back, so getVersion does not rewrite a
            // row that already exists.
            Assert.Equal("2.0.0.0", store.getVersion());
        }

        [Fact]
        public void ProxyPasswordDecryptsToWhatWasEncrypted()
        {
            byte[] key = Program.GetPasswordBytes();
            // Encrypt followed by Decrypt with the same key returns the plain text.
            Assert.Equal("s3cret", Program.Decrypt(Program.Encrypt("s3cret", key), key));
        }
    }
}
