using System;
using MySql.Data.MySqlClient;
using WordPressUploader.IxneTra.UploaderCore;
using Xunit;

// DataManager.ConnectionString, DiskObject.RootPath and UploaderWorker's events are static, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WordPressUploader.Tests
{
    /// <summary>
    /// The MariaDB and FTP servers that tests/run.sh starts, named by the variables it exports.
    /// </summary>
    internal static class TestServers
    {
        public static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (value == null)
                throw new InvalidOperationException(name + " is not set: run the tests with tests/run.sh");
            return value;
        }

        /// <summary>
        /// Every setting right for the test servers, as the wizard's pages would fill them in.
        /// </summary>
        public static UploaderObj Wizard(string sourceDatabase, string destDatabase, string localDirectory)
        {
            return new UploaderObj
            {
                MySQLSourceHost = Setting("WPU_DB_HOST"),
                MySQLSourceUsername = Setting("WPU_DB_USER"),
                MySQLSourcePassword = Setting("WPU_DB_PASSWORD"),
                MySQLSourceDatabase = sourceDatabase,
                MySQLDestHost = Setting("WPU_DB_HOST"),
                MySQLDestUsername = Setting("WPU_DB_USER"),
                MySQLDestPassword = Setting("WPU_DB_PASSWORD"),
                MySQLDestDatabase = destDatabase,
                FTPLocalDirectory = localDirectory,
                FTPLocalHost = "http://old.example",
                FTPRemoteAddress = "http://new.example",
                FTPRemoteHost = Setting("WPU_FTP_HOST"),
                FTPUserName = Setting("WPU_FTP_USER"),
                FTPPassword = Setting("WPU_FTP_PASSWORD"),
                UseFTPPassiveMode = true,
            };
        }

        /// <summary>
        /// Creates the database anew and runs the statements in it.
        /// </summary>
        public static void FreshDatabase(string database, string statements)
        {
            Run(string.Format("DROP DATABASE IF EXISTS `{0}`; CREATE DATABASE `{0}`; USE `{0}`; {1}", database, statements));
        }

        public static object Scalar(string database, string query)
        {
            return Run("USE `" + database + "`; " + query);
        }

        private static object Run(string sql)
        {
            string connection = string.Format("server={0};user={1};pwd={2};allowzerodatetime=true;",
                Setting("WPU_DB_HOST"), Setting("WPU_DB_USER"), Setting("WPU_DB_PASSWORD"));
            using (MySqlConnection con = new MySqlConnection(connection))
            {
                con.Open();
                return new MySqlCommand(sql, con).ExecuteScalar();
            }
        }
    }
}
