/*
 * Runs weltaFen.exe against a local server and checks what it posts and what it downloads. Record
 * runs take six arguments and end when Send closes the window. Play runs take a dictation URL
 * first and are killed after the keys are pressed. The server folder is kept so the posts written
 * under posted can be read; these build up over the class's tests, hence the Contains checks.
 * Other tests call Program's statics, some private ones through reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using weltaFen;
using Xunit;

namespace tests
{
    // weltaFen.exe run as the web page starts it, against the stand-in server.
    public class WeltaFenTests
    {
        static readonly string server = Suite.NewFolder();
        static readonly int port = Suite.StartServer(server);
        static readonly string exe = Suite.Exe("weltaFen", "weltaFen.exe");
        static readonly string site = "http://localhost:" + port;

        /// <summary>
        /// Contents of the server's posted files with the given extension, or an empty array when
        /// nothing has been posted yet.
        /// </summary>
        static string[] Posted(string extension) =>
            Directory.Exists(Path.Combine(server, "posted")) ? Directory.GetFiles(Path.Combine(server, "posted"), "*" + extension).Select(File.ReadAllText).ToArray() : new string[0];

        static object Private(string method, params object[] args) =>
            typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        // Opens the window for an existing dictation in Play mode, presses the keys, and gives
        // the dictation folder.
        static string OpenExisting(string dob, params string[] keys)
        {
            string appData = Suite.NewFolder();
            // Seven arguments: the dictation URL, the token file, the .phpp upload URL, the sox
            // zip, Play, the name and the date of birth.
            using (var dictator = Suite.Start(exe, appData, site + "/dictations/85.wav?Expires=1&Signature=x", "p7q8r9.php", site + "/plugin/upload.phpp", site + "/sox/sox.zip", "Play", "Jane Doe", dob))
            {
                Suite.Press("Dictation", keys);
                // A Play run never sends, so the window stays open and is killed.
                dictator.Kill();
                dictator.WaitForExit();
            }
            return Path.Combine(appData, "prinoRa_Dictations");
        }

        [Fact]
        public void RecordingIsSentWithTheToken()
        {
            // Record, Stop, then Send; Send closes the window, so the run ends. The token is the
            // first argument without .php.
            Suite.Run(exe, Suite.NewFolder(), new[] { "a1b2c3.php", site + "/plugin/upload.phpp", site + "/sox/sox.zip", "Record", "Jane Doe", "1980-03-05" },
                "Dictation", "alt+r", "alt+s", "alt+e");
            Assert.Contains(Posted(".txt"), fields => fields.StartsWith("token=a1b2c3"));
            // The uploaded body holds the RIFF and WAVE markers of a WAV file.
            Assert.Contains(Posted(".body"), body => body.Contains("RIFF") && body.Contains("WAVE"));
        }

        [Fact]
        public void PlayModeDownloadsTheDictationAndNeitherRecordsNorSends()
        {
            // Alt+R and Alt+E do nothing here because Record and Send are disabled; Alt+P plays
            // the downloaded file.
            string folder = OpenExisting("1980-03-05", "alt+r", "alt+e", "alt+p");
            // The download is saved byte for byte, named after the token with .wav.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Suite.Root, "stubs", "samples", "dictations", "85.wav")), File.ReadAllBytes(Path.Combine(folder, "p7q8r9.wav")));
            Assert.DoesNotContain(Posted(".txt"), fields => fields.Contains("p7q8r9"));
        }

        [Fact]
        public void DateOfBirthNotInTheFormatIsShownBlank()
        {
            string folder = OpenExisting("05/03/1980");
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Doc_Logs"), "*.txt", SearchOption.AllDirectories)[0]);
            // Both DOB and Age come out empty. Carriage returns are removed so the check holds
            // with either line ending.
            Assert.Contains("Patient: Jane Doe    DOB:     Age: \n", log.Replace("\r", ""));
        }

        [Fact]
        public void OtherArgumentCountsAreRefused()
        {
            // Main with three arguments opens exactly one window, with an empty title, which
            // ClosingWindows closes.
            Assert.Equal(new[] { "" }, Suite.ClosingWindows(() => Private("Main", new object[] { new[] { "a1b2c3.php", site + "/plugin/upload.phpp", "Record" } })));
        }

        [Fact]
        public void SecondStartPostsCancelWithTheToken()
        {
            // Sets the static upload URL directly, with no .phpp ending, because Main does not run
            // here.
            Program.uploadURL = site + "/plugin/upload.php";
            Private("ScannerStatus", "Cancel", "w4x5y6");
            Assert.Contains(Posted(".txt"), fields => fields.StartsWith("token=w4x5y6") && fields.Contains("Status=Cancel"));
        }

        [Fact]
        public void PhppEndingBecomesPhp()
        {
            Assert.Equal("http://h/plugin/upload.php", Private("getLocalFileURL", "http://h/plugin/upload.phpp"));
            // Only a .phpp ending is changed; a phpp inside the query is left as it is.
            Assert.Equal("http://h/sox.zip?v=phpp1", Private("getLocalFileURL", "http://h/sox.zip?v=phpp1"));
        }
    }
}
