/*
 * Checks lanneRa's Eloquent store on a new SQLite file per test, reading tables back with plain
 * SQL. It covers saved scanner settings, the version row, and when an online check falls due.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace tests
{
    // lanneRa's store of scanner settings and its version and online-check rules.
    public class LanneRaTests
    {
        /// <summary>
        /// Only a path is made; the file does not exist until the store or a query opens it.
        /// </summary>
        static string NewDatabase() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");

        /// <summary>
        /// Opens a connection for each call. It is also used for updates, where the returned value
        /// is ignored.
        /// </summary>
        static object Scalar(string db, string sql)
        {
            using (var c = new SQLiteConnection("Data Source=" + db))
            {
                c.Open();
                return new SQLiteCommand(sql, c).ExecuteScalar();
            }
        }

        [Fact]
        public void StoredScannerSettingsAreReadBack()
        {
            string db = NewDatabase();
            new lanneRa.Eloquent(db).store("Scanner 'A'", true, false, "300");
            // The apostrophe is kept, the two flags are stored as 1 and 0, and PPI is stored as
            // given.
            Assert.Equal("Scanner 'A'|1|0|300", Scalar(db, "select scanner_name || '|' || ADF || '|' || duplex || '|' || PPI from tbSettings"));
        }

        [Fact]
        public void VersionRowIsCreatedOnFirstUseAndKeptAfter()
        {
            string db = NewDatabase();
            var store = new lanneRa.Eloquent(db);
            Assert.Equal("1.0.0.0", store.getVersion());
            Scalar(db, "update version_control set version_number = '2.0.0.0'");
            Assert.Equal("2.0.0.0", store.getVersion());
        }

        [Fact]
        public void OnlineCheckIsDueOnlyAfterADayAndUpdateMarksItDone()
        {
            string db = NewDatabase();
            var store = new lanneRa.Eloquent(db);
            // getVersion is called before each shouldCheckOnline so the row exists and is read
            // afresh. A row just created is not due.
            store.getVersion();
            Assert.False(store.shouldCheckOnline());
            // Moving the last check back one day makes the check due.
            Scalar(db, "update version_control set last_update_check_date = datetime('now', '-1 day')");
            store.getVersion();
            Assert.True(store.shouldCheckOnline());
            store.updateOnlineStatus();
            Assert.False(store.shouldCheckOnline());
        }
    }
}
