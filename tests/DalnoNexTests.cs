/*
 * Runs dalnoNex.exe against a local server that serves the sample files. It then checks what the
 * program leaves in its dalnoNex data folder and in its log. Print runs use either seven arguments
 * starting with "label" or six starting with "Labels", and keys go to the window titled exactly
 * Quick Print. Two checks call getFileURL and getToken in-process on a sample URL.
 */
extern alias dalno;
using System.IO;
using System.Reflection;
using Xunit;
using Program = dalno::dalnoNex.Program;

namespace tests
{
    // dalnoNex.exe run as the web page starts it, against the stand-in server.
    public class DalnoNexTests
    {
        static readonly int port = Suite.StartServer(Suite.NewFolder());
        static readonly string exe = Suite.Exe("dalnoNex", "dalnoNex.exe");
        /// <summary>
        /// Base URL without an extension: tests add ".php" for the merge data and ".doc" for the
        /// document. Its last underscore part, 7c4e1b, is the token getToken gives for such a URL.
        /// </summary>
        static readonly string labels = "http://localhost:" + port + "/plugin/temp/Labels_Doe_Jane_10000_7c4e1b";

        /// <summary>
        /// Starts a print with seven arguments and presses the given key in the Quick Print window.
        /// The "$" after the title, with the "^" that Suite.Press adds, makes the title match
        /// exact. Returns the dalnoNex folder inside the fresh data folder that Suite.Start points
        /// XDG_DATA_HOME at.
        /// </summary>
        static string PrintLabels(string key)
        {
            string appData = Suite.NewFolder();
            Suite.Run(exe, appData, new[] { "label", "30x70", "3", "2", labels + ".php", labels + ".doc", "x" }, "Quick Print$", key);
            return Path.Combine(appData, "dalnoNex");
        }

        [Fact]
        public void PrintFillsTheMergeDataAfterTheBlankPositionsAndPrintsTheLabels()
        {
            string folder = PrintLabels("Return");
            // Expected merge file: the header row, then one row of empty fields for a blank label
            // position, then the record three times.
            Assert.Equal(new[] { "display_name\taddress1\taddress2\ttown\tpostcode", "\t\t\t\t",
                "Jane Doe\t1 Main Street\t\tCork\tT12 X8Y2", "Jane Doe\t1 Main Street\t\tCork\tT12 X8Y2", "Jane Doe\t1 Main Street\t\tCork\tT12 X8Y2" },
                File.ReadAllLines(Path.Combine(folder, "DataDoc.doc")));
            string label = "Jane Doe\n1 Main Street\nCork T12 X8Y2";
            // Each printed label is preceded by a form feed, so three labels give three "\f" marks
            // and no trailing one.
            Assert.Equal("\f" + label + "\f" + label + "\f" + label, File.ReadAllText(Path.Combine(folder, "Labels_Doe_Jane_10000.doc.printed.txt")));
        }

        [Fact]
        public void CancelDownloadsNothing()
        {
            string folder = PrintLabels("Escape");
            // Passes when the folder was never made or when it holds no .doc file.
            Assert.False(Directory.Exists(folder) && Directory.GetFiles(folder, "*.doc").Length > 0);
        }

        [Fact]
        public void SixArgumentLabelStartTakesThePlaceholdersBesideTheDocument()
        {
            string appData = Suite.NewFolder();
            Suite.Run(exe, appData, new[] { "Labels", labels + ".doc", "http://localhost:" + port + "/", "Print", "label", "x" }, "Quick Print$", "Return");
            // Only the header row is checked; with this start it comes from the placeholders
            // beside the document URL.
            Assert.Equal("display_name\taddress1\taddress2\ttown\tpostcode", File.ReadAllLines(Path.Combine(appData, "dalnoNex", "DataDoc.doc"))[0]);
        }

        [Fact]
        public void FailureIsLogged()
        {
            string appData = Suite.NewFolder();
            // Five arguments, with no document URL. The log is looked for under evdaVex\Doc_Logs,
            // not under dalnoNex.
            Suite.Run(exe, appData, new[] { "label", "30x70", "3", "2", labels + ".php" }, "Quick Print$", "Return");
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(appData, "evdaVex", "Doc_Logs"), "*.txt", SearchOption.AllDirectories)[0]);
            Assert.Contains(Program.MSG_UNKNOWN_ERROR, log);
        }

        [Fact]
        public void LabelTemplateIsDownloadedAndOpened()
        {
            string appData = Suite.NewFolder();
            // No window or key is given: this action only downloads the template and opens it, so
            // the file still starts with its first merge field.
            Suite.Run(exe, appData, new[] { "Labels", labels + ".doc", "http://localhost:" + port + "/", "LabelTemplate", "label", "x" });
            Assert.StartsWith("«display_name»", File.ReadAllText(Path.Combine(appData, "dalnoNex", "Labels_Doe_Jane_10000.doc")));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(appData, "evdaVex", "Doc_Logs"), "*.txt", SearchOption.AllDirectories)[0]);
            Assert.Contains("Document opened in Word: ", log);
        }

        [Fact]
        public void FileNameAndTokenComeFromTheUrl()
        {
            string url = "http://h/plugin/temp/Labels_O'Neil_Ann_7_7c4e1b.doc?v=2";
            // getFileURL is private and static, so it is called through reflection. It drops the
            // token and the query and doubles the apostrophe.
            Assert.Equal("Labels_O''Neil_Ann_7.doc", typeof(Program).GetMethod("getFileURL", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { url }));
            Assert.Equal("7c4e1b", Program.getToken(url));
        }
    }
}
