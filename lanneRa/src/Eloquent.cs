/*
 * Keeps scanner settings, document upload state and a version and update-check record in a local
 * SQLite file, all through one shared connection field. The constructor creates the file and the
 * tbSettings table only when the file is missing. Most public methods reopen the connection before
 * running their statement. shouldCheckOnline and createTable run on whatever connection the field
 * already holds, so an earlier call such as getVersion or connectToDatabase must have opened it.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace lanneRa
{
    class Eloquent
    {
        /// <summary>
        /// Holds the single live connection; each connectToDatabase call swaps in a fresh one.
        /// </summary>
        SQLiteConnection m_dbConnection;
        private String DATABASE_PATH;
        /// <summary>
        /// An existing database file is left untouched here; it is only opened by later method
        /// calls.
        /// </summary>
        public Eloquent(String DATABASE_PATH)
        {
            this.DATABASE_PATH = DATABASE_PATH;
            createNewDatabase();
            
        }
        public void store(String ScannerName, bool ADF, bool Duplex, String PPI)
        {
            connectToDatabase();
            // bool.ToString() gives "True" or "False", spliced unquoted into the SQL, while the
            // name and PPI are bound as parameters.
            SQLiteCommand sqlc = new SQLiteCommand("insert into tbSettings (scanner_name,ADF,duplex,PPI) values  ( @scanner_name, " + ADF.ToString() + ", " + Duplex.ToString() + ", @ppi )", m_dbConnection);
            sqlc.Parameters.AddWithValue("@scanner_name", ScannerName);
            sqlc.Parameters.AddWithValue("@ppi", PPI);
            sqlc.ExecuteNonQuery();
        }
        public void cleanRecords(String path)
        {
            connectToDatabase();
            // Deletes only rows for this exact path that updateStatus has already marked with
            // upload_status = 1.
            SQLiteCommand sqlc = new SQLiteCommand("delete from documents where upload_status = 1 and local_file_path_url = @path", m_dbConnection);
            sqlc.Parameters.AddWithValue("@path", path);
            sqlc.ExecuteNonQuery();
        }
        private String getToken(String arg)
        {
            // Keeps the text after the last underscore, without its extension, and doubles its
            // quotes: "scan_7_abc.pdf" gives "abc", and a name with no underscore keeps its whole
            // base name.
            return escapeString(Path.GetFileNameWithoutExtension(arg.Split("_".ToCharArray()).Last()));
        }
        public void updateStatus(String docName)
        {
            connectToDatabase();
            SQLiteCommand sqlc = new SQLiteCommand("update documents set upload_status = 1 where local_file_path_url = @docName", m_dbConnection);
            sqlc.Parameters.AddWithValue("@docName", docName);
            sqlc.ExecuteNonQuery();
        }
        public String escapeString(String value)
        {
            // Doubling single quotes lets a value sit inside a '...' SQL literal, so "it's"
            // becomes "it''s".
            return value.Replace("'", "''");
        }
        public void createNewDatabase()
        {
            if (!File.Exists(DATABASE_PATH))
            {
                SQLiteConnection.CreateFile(DATABASE_PATH);
                // createTable does not open a connection itself, so this call must come first.
                connectToDatabase();
                createTable();
            }
        }
        public void connectToDatabase()
        {
            // Every call replaces the field with a new open connection and closes the previous one.
            if (m_dbConnection != null)
                m_dbConnection.Close();
            m_dbConnection = new SQLiteConnection("Data Source=" + DATABASE_PATH + ";Version=3;");
            m_dbConnection.Open();
        }
        public void createTable()
        {
            SQLiteCommand sqlc = new SQLiteCommand("create table tbSettings (id INTEGER PRIMARY KEY, scanner_name, ADF boolean, duplex boolean, PPI)", m_dbConnection);
            sqlc.ExecuteNonQuery();
        }
        public String getVersion()
        {
            connectToDatabase();
            // Creating the table first means the select below still works on a database that
            // predates version_control.
            SQLiteCommand createTableCommand = new SQLiteCommand("create table if not exists version_control (id INTEGER PRIMARY KEY, version_number, last_update_check_date datetime default current_timestamp)", m_dbConnection);
            createTableCommand.ExecuteNonQuery();

            SQLiteCommand sqlc = new SQLiteCommand("SELECT version_number FROM version_control", m_dbConnection);
            SQLiteDataReader reader = sqlc.ExecuteReader();
            String version = "";
            // If several rows exist, the last one read wins.
            while (reader.Read())
            {
                version = reader["version_number"].ToString();
            }
            if (version == "")
            {
                SQLiteCommand insertCommand = new SQLiteCommand("insert into version_control (version_number) values ( '1.0.0.0' ) ", m_dbConnection);
                insertCommand.ExecuteNonQuery();
                version = "1.0.0.0";
            }
            return version;

        }
        public Boolean shouldCheckOnline()
        {
            // Compares calendar days only: a row last checked yesterday makes this true today,
            // while a check earlier today keeps it false.
            SQLiteCommand sqlc = new SQLiteCommand("SELECT id  FROM version_control where date('now') > date(last_update_check_date)", m_dbConnection);
            SQLiteDataReader reader = sqlc.ExecuteReader();
            Boolean check = false;
            while (reader.Read())
            {
                if (reader["id"].ToString() != "")
                {
                    check = true;
                }
            }
            return check;

        }
        public void updateOnlineStatus()
        {
            connectToDatabase();
            // There is no where clause, so every version_control row gets the current time.
            SQLiteCommand sqlc = new SQLiteCommand("update version_control set  last_update_check_date = datetime('now')", m_dbConnection);
            sqlc.ExecuteNonQuery();

        }
        public String getServerURL(String local_file_path)
        {
            connectToDatabase();
            // Spaces are stripped before lookup, so only stored paths without spaces can match.
            // The result is the upload_url of the last matching row with uploaded = 0, or "" when
            // no row matches.
            local_file_path = escapeString(local_file_path.Replace(" ", ""));
            SQLiteCommand sqlc = new SQLiteCommand("select * from documents where local_file_path_url = '" + local_file_path + "' and uploaded = 0 ", m_dbConnection);
            SQLiteDataReader reader = sqlc.ExecuteReader();
            String url = "";
            while (reader.Read())
            {
                url = reader["upload_url"].ToString();
            }
            return url;
        }
    }
}
