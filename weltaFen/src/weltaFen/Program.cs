/*
 * Reads six or seven launch arguments into static fields, fixes up the URLs and checks the birth
 * date. It then runs the dictation form, or, if another instance already holds the named mutex,
 * posts a Cancel status to the upload URL and exits. Any other argument count only shows a message
 * box. The class also holds string encryption helpers. Encrypt hashes the password, adds a
 * password-dependent number of random bytes in front of the text and AES-encrypts the result.
 * Decrypt undoes those steps and drops the same number of leading bytes, so the two must be used
 * as a pair.
 */
using System;
using System.Windows.Forms;
using System.Net;
using Ionic.Zip;
using System.IO;
using System.Collections.Specialized;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Globalization;
using System.Threading;
using System.Diagnostics;

namespace weltaFen
{
    static class Program
    {
        /// <summary>
        /// Set only in the instance that created the mutex, before Application.Run; it stays null
        /// when another instance is detected.
        /// </summary>
        public static frmDictator _frmDictator;
        /// <summary>
        /// Taken from an argument's file name with the extension removed, and sent as the token
        /// field in status posts.
        /// </summary>
        public static String Token;
        public static String uploadURL;
        public static String DownloadURL;

        public static String SOXURL;
        public static String Mode;

        public static String Patient_Name;
        public static String Patient_DOB;
        public static String Patient_Age;

        [STAThread]
        static void Main(string[] args)
        {
            // Only these two counts are accepted. In the seven-argument layout a download URL
            // comes first and every other value moves one position to the right.
            if (args.Length == 6 || args.Length == 7)
            {
                Application.SetCompatibleTextRenderingDefault(false);
                Logger.Log("Program.cs args Count :" + args.Length);
                for (int i = 0; i < args.Length; i++)
                {
                    Logger.Log(i + "- parameter" + args[i]);
                }
                if (args.Length == 6)
                {
                    Token = Path.GetFileNameWithoutExtension(args[0]);
                    uploadURL = getLocalFileURL(args[1]);
                    DownloadURL = "";
                    SOXURL = getLocalFileURL(args[2]);
                    Mode = args[3];
                    Patient_Name = args[4];
                    Patient_DOB = args[5];
                }
                else if (args.Length == 7)
                {
                    DownloadURL = getLocalFileURL(args[0]);
                    Token = Path.GetFileNameWithoutExtension(args[1]);                 
                    uploadURL = getLocalFileURL(args[2]);
                    SOXURL = getLocalFileURL(args[3]);
                    Mode = args[4];
                    Patient_Name = args[5];
                    Patient_DOB = args[6];
                }
                else
                {
                    DownloadURL = "";

                    DownloadURL = getLocalFileURL("https://cdn.example/tenant_bucket/tenant_1/patients/65/dictations/85.wav?Expires=1497523613&Signature=SIGNATURE_PLACEHOLDER&Key-Pair-Id=KEY_PAIR_ID_PLACEHOLDER");
                    Token = Path.GetFileNameWithoutExtension("testuser.php");
                    uploadURL = getLocalFileURL("http://203.0.113.10/testsite/sample_scan_check.php");
                    SOXURL = getLocalFileURL("https://downloads.example/backup_exec/sox/sox.zip");
                    Mode = "Play";
                    Patient_Name = "John Doe";
                    Patient_DOB = "1935-12-27";
                }

                Logger.Log("SoxURL:" + SOXURL);

                string[] formats = { "yyyy-MM-dd" };

                DateTime DOBdate;
                // Only an exact yyyy-MM-dd value is kept. Anything else, such as an empty or
                // slash-separated date, becomes an empty string, so later code sees either a valid
                // date or nothing.
                if (DateTime.TryParseExact(Patient_DOB, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DOBdate))
                {
                }
                else
                {
                    Patient_DOB = "";
                }

                try
                {
                    bool createNew;
                    // check for the already instance of this app containing the sanme mutex object
                    using (Mutex mutex = new Mutex(true, "weltaFen", out createNew))
                    {
                        Logger.Log("Comes to check instances.");
                        // createNew is true only when this call created the named mutex, which,
                        // with initiallyOwned set, also gives this thread ownership. The using
                        // block holds the mutex for the whole Application.Run, so a second launch
                        // during that time takes the else branch.
                        if (createNew)
                        {
                            _frmDictator = new frmDictator();                           
                            Application.Run(_frmDictator);
                        }
                        else
                        {
                            Logger.Log("Cancelled");
                            // A rejected second launch reports Cancel with its own token to the
                            // upload endpoint instead of opening a window.
                            ScannerStatus("Cancel", Token);
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Exceptions from the form's run loop are only logged here; the closing log
                    // line is still written afterwards.
                    Logger.Log("main exception : " + ex.Message);
                }

                Logger.Log("weltaFen App Closed.");
            }
            else
            {
                MessageBox.Show("This application cannot be run independently.");
            }
        }

        /// <summary>
        /// Posts token and Status as form fields to uploadURL, so uploadURL must be set first. The
        /// connection limit and allowed TLS versions are process-wide and also apply to every later
        /// request. Any failure, including a network error, is shown in a message box rather than
        /// thrown.
        /// </summary>
        private static void ScannerStatus(String Status, string token)
        {
            try
            {
                ServicePointManager.DefaultConnectionLimit = 1600;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                using (var client = new WebClient())
                {
                    var values = new NameValueCollection();
                    values.Add("token", token);
                    values.Add("Status", Status);

                    client.UploadValues(uploadURL, "POST", values);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces a trailing phpp with php and returns any other URL unchanged. For example,
        /// x/status.phpp loses its last four characters and becomes x/status.php. A null URL throws
        /// from EndsWith.
        /// </summary>
        private static String getLocalFileURL(String URL)
        {
            if (URL.EndsWith("phpp"))
            {
                URL = URL.Substring(0, URL.Length - 4) + "php";
            }
            return URL;
        }

        /// <summary>
        /// Checks every running process name with a case-sensitive substring match, so a short name
        /// can match longer names. It returns true at the first hit.
        /// </summary>
        static bool IsProcessOpen(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.Contains(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest of a fixed array, so every call gives the same value.
        /// </summary>
        public static byte[] GetPasswordBytes()
        {
            byte[] passwordBytes = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            return SHA256.Create().ComputeHash(passwordBytes);
        }

        /// <summary>
        /// Derives key and IV with PBKDF2 over 1000 iterations, using the password as its own salt.
        /// The first 32 derived bytes become the key and the next 16 the IV. No randomness is
        /// involved, so equal inputs give equal output, and AES_Decrypt needs the same
        /// passwordBytes to rebuild the same key and IV. Because the password is also the salt, it
        /// must be at least 8 bytes long.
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
                        // Closing the stream writes the final padded block, so reading ms before
                        // this would lose it. ToArray still works even though this close also
                        // closes ms.
                        cs.Close();
                    }
                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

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

                    // Feeds the ciphertext through a decrypting stream into ms. The close at the
                    // end strips the padding and throws a CryptographicException if the key or the
                    // data do not match.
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
        /// The password is hashed with SHA-256 first, so AES_Encrypt always receives 32 bytes and
        /// short passwords still meet its salt length rule. The random prefix placed before the
        /// UTF-8 text makes two encryptions of the same text give different output.
        /// </summary>
        public static string Encrypt(string text, byte[] passwordBytes)
        {
            byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(text);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            var randomBytes = GetRandomBytes(GetSaltSize(passwordBytes));
            byte[] combineBytes = new byte[randomBytes.Length + bytesToBeEncrypted.Length];
            for (int i = 0; i < randomBytes.Length; i++)
            {
                combineBytes[i] = randomBytes[i];
            }
            for (int i = 0; i < bytesToBeEncrypted.Length; i++)
            {
                combineBytes[i + randomBytes.Length] = bytesToBeEncrypted[i];
            }
            return Convert.ToBase64String(AES_Encrypt(combineBytes, passwordBytes));

        }

        /// <summary>
        /// Expects Base64 output from Encrypt and hashes the password the same way before
        /// decrypting. It then recomputes the prefix length from the hashed password and decodes
        /// only the bytes after that prefix as UTF-8.
        /// </summary>
        public static string Decrypt(string decryptedText, byte[] passwordBytes)
        {
            byte[] bytesToBeDecrypted = Convert.FromBase64String(decryptedText);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            byte[] decrypted = AES_Decrypt(bytesToBeDecrypted, passwordBytes);
            int saltSize = GetSaltSize(passwordBytes);
            byte[] normal = new byte[decrypted.Length - saltSize];
            for (int i = saltSize; i < decrypted.Length; i++)
            {
                normal[i - saltSize] = decrypted[i];
            }
            return Encoding.UTF8.GetString(normal);
        }

        /// <summary>
        /// Turns two PBKDF2 bytes into a length: each byte is written as a decimal number, the
        /// numbers are joined, and the digits are summed. For example, bytes 12 and 200 give 12200,
        /// so the result is 1+2+2+0+0 = 5. Each byte adds 0 to 19, with 199 giving the most, so the
        /// result is between 0 and 38 and depends only on the password.
        /// </summary>
        public static int GetSaltSize(byte[] passwordBytes)
        {
            byte[] saltBytes = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000).GetBytes(2);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < saltBytes.Length; i++)
            {
                sb.Append(Convert.ToInt32(saltBytes[i]));
            }
            int salt = 0;
            foreach (var item in sb.ToString())
            {
                int val = Convert.ToInt32(item.ToString());
                salt = salt + val;
            }
            return salt;
        }

        /// <summary>
        /// Fills a new array of the requested length from the cryptographic random generator; a
        /// length of 0 gives an empty array.
        /// </summary>
        public static byte[] GetRandomBytes(int length)
        {
            byte[] randomBytes = new byte[length];
            RandomNumberGenerator.Create().GetBytes(randomBytes);
            return randomBytes;
        }
    }
}
