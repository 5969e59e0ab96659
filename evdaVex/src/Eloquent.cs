/*
 * Keeps a SQLite record of downloaded documents, where each documents row ties an escaped local
 * file path to an upload URL and a token taken from the launch arguments. A row's upload_status is
 * 0 when stored and 1 once updateStatus runs. The constructor builds the file and table only when
 * the file is missing. Each method that touches rows, except shouldCheckOnline, first calls
 * connectToDatabase, which replaces the shared m_dbConnection with a fresh open one;
 * shouldCheckOnline needs an earlier call to have opened it.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace evdaVex
{
    class Eloquent
    {
        /// <summary>
        /// Shared by all queries; null until the first connectToDatabase, and closed only when the
        /// next call replaces it.
        /// </summary>
        SQLiteConnection m_dbConnection;
        private string DATABASE_PATH;

        /// <summary>
        /// After construction the file exists; if it was just created, the connection is already
        /// open and the documents table exists.
        /// </summary>
        public Eloquent(string DATABASE_PATH)
        {
            this.DATABASE_PATH = DATABASE_PATH;
            createNewDatabase();
        }

        /// <summary>
        /// args[0] must be an absolute URL whose file name ends in _token.ext. Earlier rows for the
        /// same path are kept, so the readers below can see duplicates and return the last one.
        /// </summary>
        public void store(string[] args, string local_file_path)
        {
            connectToDatabase();
            var value = escapeString(local_file_path);
            var uploadUrl = args[1].Substring(0, args[1].LastIndexOf('/') + 1);
            var token = getToken(args[0]);

            // Status starts at 0 so getServerURL finds the row until updateStatus marks it;
            // temp_url stays null and download_date takes the current timestamp.
            SQLiteCommand cmd = new SQLiteCommand("insert into documents (local_file_path_url, upload_url, token, upload_status) values  ( @local_file_path_url, @upload_url, @token, 0 )", m_dbConnection);
            cmd.Parameters.AddWithValue("@local_file_path_url", value);
            cmd.Parameters.AddWithValue("@upload_url", uploadUrl);
            cmd.Parameters.AddWithValue("@token", token);
            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Removes only rows already marked uploaded for this path; a row still at status 0
        /// survives.
        /// </summary>
        public void cleanRecords(string path)
        {
            connectToDatabase();
            SQLiteCommand cmd = new SQLiteCommand("delete from documents where upload_status = 1 and local_file_path_url = @local_file_path_url", m_dbConnection);
            cmd.Parameters.AddWithValue("@local_file_path_url", escapeString(path));
            cmd.ExecuteNonQuery();
        }

        private string getToken(string arg)
        {
            var uri = new System.Uri(arg);
            arg = Path.GetFileName(uri.LocalPath);

            Logger.Log("File With Token : " + arg);
            Logger.Log("Token : " + escapeString(Path.GetFileNameWithoutExtension(arg.Split("_".ToCharArray()).Last())));
            return Path.GetFileNameWithoutExtension(arg.Split("_".ToCharArray()).Last());

        }

        /// <summary>
        /// Keeps the token of the last row the reader returns for the path; an empty string when
        /// none matches.
        /// </summary>
        public string getStoredToken(string local_file_path)
        {
            connectToDatabase();
            var value = escapeString(local_file_path);
            SQLiteCommand cmd = new SQLiteCommand("select * from documents where local_file_path_url = @local_file_path_url", m_dbConnection);
            cmd.Parameters.AddWithValue("@local_file_path_url", value);
            using SQLiteDataReader reader = cmd.ExecuteReader();

            string token = "";
            while (reader.Read())
            {
                token = reader["token"].ToString();
            }

            return token;
        }

        /// <summary>
        /// The path is escaped as store escapes it, so a path with a single quote matches its row.
        /// </summary>
        public void updateStatus(string docName)
        {
            connectToDatabase();
            // Marks every row for the path, so the next cleanRecords call on it deletes them all.
            SQLiteCommand cmd = new SQLiteCommand("update documents set upload_status = 1 where local_file_path_url = @local_file_path_url", m_dbConnection);
            cmd.Parameters.AddWithValue("@local_file_path_url", escapeString(docName));
            cmd.ExecuteNonQuery();
        }

        public void connectToDatabase()
        {
            if (m_dbConnection != null)
                m_dbConnection.Close();
            m_dbConnection = new SQLiteConnection("Data Source=" + DATABASE_PATH + ";Version=3;");
            m_dbConnection.Open();
        }
        public string escapeString(string value)
        {
            // Doubles single quotes, e.g. "a'b.doc" becomes "a''b.doc"; store and all lookups
            // apply it, so their values match.
            return value.Replace("'", "''");
        }

        public void createNewDatabase()
        {
            if (!File.Exists(DATABASE_PATH))
            {
                SQLiteConnection.CreateFile(DATABASE_PATH);
                connectToDatabase();
                createTable();
            }
        }

        public void createTable()
        {
            SQLiteCommand sqlite_cmd;
            sqlite_cmd = new SQLiteCommand("create table documents (id INTEGER PRIMARY KEY, local_file_path_url, temp_url, upload_url, token, upload_status boolean, download_date datetime default current_timestamp)", m_dbConnection);
            sqlite_cmd.ExecuteNonQuery();
        }

        public string getVersion()

        {
            connectToDatabase();

            SQLiteCommand sqlite_cmd;
            sqlite_cmd = new SQLiteCommand("create table if not exists version_control (id INTEGER PRIMARY KEY, version_number, last_update_check_date datetime default current_timestamp)", m_dbConnection);
            sqlite_cmd.ExecuteNonQuery();
            SQLiteCommand cmd = new SQLiteCommand("SELECT version_number FROM version_control", m_dbConnection);
            using SQLiteDataReader reader = cmd.ExecuteReader();
            string version = "";
            while (reader.Read())
            {

                version = reader["version_number"].ToString();
            }
            if (version == "")
            {
                sqlite_cmd = new SQLiteCommand("insert into version_control (version_number) values ( '1.0.0.0' ) ", m_dbConnection);
                sqlite_cmd.ExecuteNonQuery();
                version = "1.0.0.0";
            }
            return version;
        }

        public bool shouldCheckOnline()
        {
            // True when any row's check date is an earlier UTC day than today; only dates are
            // compared, so a check at 23:59 turns true a minute later.
            SQLiteCommand cmd = new SQLiteCommand("SELECT id  FROM version_control where date('now') > date(last_update_check_date)", m_dbConnection);
            using SQLiteDataReader reader = cmd.ExecuteReader();
            bool output = false;
            while (reader.Read())
            {
                if (reader["id"].ToString() != "")
                {
                    output = true;
                }
            }
            return output;
        }
        public void updateOnlineStatus()
        {
            connectToDatabase();
            SQLiteCommand cmd = new SQLiteCommand("update version_control set  last_update_check_date = datetime('now')", m_dbConnection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the upload URL of the last matching row not yet uploaded, or an empty string.
        /// </summary>
        public string getServerURL(string local_file_path)
        {
            connectToDatabase();
            var value = escapeString(local_file_path);
            SQLiteCommand cmd = new SQLiteCommand("select * from documents where local_file_path_url = @local_file_path_url and upload_status = 0 ", m_dbConnection);
            cmd.Parameters.AddWithValue("@local_file_path_url", value);
            using SQLiteDataReader reader = cmd.ExecuteReader();

            string url = "";
            while (reader.Read())
            {
                url = reader["upload_url"].ToString();
            }

            return url;
        }

        /// <summary>
        /// Same lookup as getServerURL without the status filter, so it still returns the URL after
        /// the row is marked uploaded.
        /// </summary>
        public string getServerURLAnyStatus(string local_file_path)
        {
            connectToDatabase();
            var value = escapeString(local_file_path);
            SQLiteCommand cmd = new SQLiteCommand("select * from documents where local_file_path_url = @local_file_path_url", m_dbConnection);
            cmd.Parameters.AddWithValue("@local_file_path_url", value);
            using SQLiteDataReader reader = cmd.ExecuteReader();

            string url = "";
            while (reader.Read())
            {
                url = reader["upload_url"].ToString();
            }

            return url;
        }
    }
}
