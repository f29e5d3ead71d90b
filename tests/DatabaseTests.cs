/*
 * Checks the two database helpers: UploaderWorker.GetAllDatabases, whose flag picks the account it
 * logs in with, and the static DataManager, which runs queries against the connection string set
 * first.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using WordPressUploader.IxneTra;
using WordPressUploader.IxneTra.UploaderCore;
using Xunit;

namespace WordPressUploader.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Takes the Database column of each listed row.
        /// </summary>
        private static IEnumerable<string> Names(DataView databases)
        {
            return databases.Cast<DataRowView>().Select(row => (string)row["Database"]);
        }

        [Fact]
        public void DatabaseListsComeFromTheSourceOrTheDestinationAccount()
        {
            TestServers.FreshDatabase("wpu_listed", "");
            UploaderObj wizard = TestServers.Wizard("wpu_listed", "wpu_listed", "/var/www/site");
            string password = wizard.MySQLDestPassword;

            // With only the destination password wrong, true still lists and false throws, so true
            // means the source account; the next block swaps the roles.
            wizard.MySQLDestPassword = "wrong";
            Assert.Contains("wpu_listed", Names(UploaderWorker.GetAllDatabases(wizard, true)));
            Assert.Throws<MySqlException>(() => UploaderWorker.GetAllDatabases(wizard, false));

            wizard.MySQLDestPassword = password;
            wizard.MySQLSourcePassword = "wrong";
            Assert.Contains("wpu_listed", Names(UploaderWorker.GetAllDatabases(wizard, false)));
            Assert.Throws<MySqlException>(() => UploaderWorker.GetAllDatabases(wizard, true));
        }

        [Fact]
        public void DataManagerRunsParameterizedQueriesAndReadsRows()
        {
            TestServers.FreshDatabase("wpu_data", "CREATE TABLE wp_posts (id INT AUTO_INCREMENT PRIMARY KEY, title VARCHAR(50));");
            // The connection string is set once and used by every DataManager call that follows,
            // so it must come before them.
            DataManager.SetConnectionString(TestServers.Setting("WPU_DB_HOST"), TestServers.Setting("WPU_DB_USER"),
                TestServers.Setting("WPU_DB_PASSWORD"), "wpu_data");

            // One statement inserts two rows, so the count of affected rows is 2; the quote in the
            // parameter value is stored as it is, not read as SQL.
            int inserted = DataManager.execQuery("INSERT INTO wp_posts (title) VALUES (@first), (@second)",
                new List<MySqlParameter> { new MySqlParameter("@first", "Hello 'world'"), new MySqlParameter("@second", "Sample page") });

            Assert.Equal(2, inserted);
            Assert.Equal(1, DataManager.execScalarQuery("SELECT COUNT(*) FROM wp_posts WHERE id > @id",
                new List<MySqlParameter> { new MySqlParameter("@id", 1) }));
            // GetTableRow gives the first row of the result, here the one with id 1, and null when
            // the query gives no rows.
            Assert.Equal("Hello 'world'", DataManager.GetTableRow("SELECT title FROM wp_posts ORDER BY id", null)["title"]);
            Assert.Null(DataManager.GetTableRow("SELECT title FROM wp_posts WHERE id > 2", null));
        }
    }
}
