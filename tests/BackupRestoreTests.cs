/*
 * Seeds a source database with one table of awkward values, runs the wizard's backup and restore
 * through UploaderWorker, and checks that the destination rows equal the source rows except for
 * the site address, which is rewritten from the old one to the new one. Progress and completion
 * come through static events on UploaderWorker, so the handlers are attached before the calls and
 * detached in finally, where they cannot outlive the test. A second pass with wrong passwords must
 * return false.
 */
using System.IO;
using MySql.Data.MySqlClient;
using WordPressUploader.IxneTra.UploaderCore;
using Xunit;

namespace WordPressUploader.Tests
{
    public class BackupRestoreTests
    {
        /// <summary>
        /// Renders the whole table as one string, rows in id order; QUOTE and HEX turn text, binary
        /// data, dates and NULL into comparable text, so a lost escape, byte or decimal digit shows
        /// up as a mismatch.
        /// </summary>
        private const string Rows =
            "SELECT GROUP_CONCAT(CONCAT_WS(',', id, QUOTE(url), QUOTE(HEX(data)), QUOTE(changed), QUOTE(price), QUOTE(ratio)) ORDER BY id SEPARATOR '\\n') FROM `wp options`";

        [Fact]
        public void BackupThenRestoreMovesTheRowsWithTheSiteAddressRewritten()
        {
            // The table name holds a space, so it only works when quoted; row 2 puts a quote, a
            // backslash and a line break into text, and the row values also cover NULL, a zero
            // date, a negative decimal and a double.
            TestServers.FreshDatabase("wpu_source",
                "CREATE TABLE `wp options` (id INT PRIMARY KEY, url LONGTEXT, data BLOB, changed DATETIME, price DECIMAL(6,2), ratio DOUBLE);" +
                "INSERT INTO `wp options` VALUES (1, 'http://old.example/about', NULL, '0000-00-00 00:00:00', 1.5, 0.1)," +
                " (2, 'it''s a \\\\ path\\nand a line', X'00FF1A275C0D', '2024-02-29 13:14:15', -3, NULL);");
            // An empty script leaves the destination database without tables for the restore to
            // fill.
            TestServers.FreshDatabase("wpu_dest", "");
            UploaderObj wizard = TestServers.Wizard("wpu_source", "wpu_dest", @"C:\site");
            // GetTempFileName creates an empty file; the backup overwrites it, and finally deletes
            // it.
            string backupFile = Path.GetTempFileName();

            int exportCompleted = 0, importCompleted = 0, exportPercentage = 0, importPercentage = 0;
            MySqlBackup.progressComplete onExportComplete = (s, e) => exportCompleted++;
            MySqlBackup.progressComplete onImportComplete = (s, e) => importCompleted++;
            MySqlBackup.exportProgressChange onExportChange = (s, e) => exportPercentage = e.PercentageCompleted;
            MySqlBackup.importProgressChange onImportChange = (s, e) => importPercentage = e.PercentageCompleted;
            UploaderWorker.exportProgress_complete += onExportComplete;
            UploaderWorker.importProgress_complete += onImportComplete;
            UploaderWorker.progress_exportChange += onExportChange;
            UploaderWorker.progress_importChange += onImportChange;
            try
            {
                Assert.True(UploaderWorker.MySQLBackup(wizard, backupFile));
                Assert.True(UploaderWorker.MySQLRestore(wizard, backupFile));

                string sourceRows = (string)TestServers.Scalar("wpu_source", Rows);
                string destRows = (string)TestServers.Scalar("wpu_dest", Rows);
                Assert.Contains("'http://new.example/about'", destRows);
                Assert.Equal(sourceRows.Replace("http://old.example", "http://new.example"), destRows);
                // One completion each, and both last percentages reach 100: with two rows the
                // export reports 1*100/2 = 50 and then 100, and the import's last statement gives
                // n*100/n = 100.
                Assert.Equal(new[] { 1, 1, 100, 100 }, new[] { exportCompleted, importCompleted, exportPercentage, importPercentage });

                wizard.MySQLSourcePassword = "wrong";
                Assert.False(UploaderWorker.MySQLBackup(wizard, backupFile));
                wizard.MySQLDestPassword = "wrong";
                Assert.False(UploaderWorker.MySQLRestore(wizard, backupFile));
                // The failed runs raise no completion, so both counters stay at 1.
                Assert.Equal(new[] { 1, 1 }, new[] { exportCompleted, importCompleted });
            }
            finally
            {
                UploaderWorker.exportProgress_complete -= onExportComplete;
                UploaderWorker.importProgress_complete -= onImportComplete;
                UploaderWorker.progress_exportChange -= onExportChange;
                UploaderWorker.progress_importChange -= onImportChange;
                File.Delete(backupFile);
            }
        }
    }
}
