/*
 * Drives the FTP step of the wizard against a test server whose root folder is also read from
 * disk, so each test builds a local site in a temporary folder, uploads it and reads the server
 * copies back. The Upload helper builds the DirectoryObject tree around a progress watcher, starts
 * UploaderWorker.UploadFiles, then polls the watcher's count, since reports can arrive after the
 * call returns. Text files are checked for the rewritten site address and database settings,
 * binary files for unchanged bytes, and a file already on the server raises Exists, whose answer
 * decides whether it is replaced.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WordPressUploader.IxneTra.UploaderCore;
using WordPressUploader.IxneTra.UploaderCore.FTP;
using Xunit;

namespace WordPressUploader.Tests
{
    public class FtpTests
    {
        [Fact]
        public void FtpPageChecksTheLoginAndTheWordPressFolder()
        {
            string site = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(site, "wp-config.php"), "");
            File.WriteAllText(Path.Combine(site, "wp-settings.php"), "");
            UploaderObj wizard = TestServers.Wizard("wpu_source", "wpu_dest", site);

            // The login is checked with the wizard's settings; a wrong password makes the same
            // check false. The folder holds only wp-config.php and wp-settings.php, and
            // isValidWordpress must still reject it.
            Assert.True(UploaderWorker.IsFTPConnectionLive(wizard));
            Assert.False(UploaderWorker.isValidWordpress(wizard));
            wizard.FTPPassword = "wrong";
            Assert.False(UploaderWorker.IsFTPConnectionLive(wizard));
        }

        /// <summary>
        /// Uploads the folder as WorkerWindow.StartFTPUpload does and waits until every counted
        /// object is reported, but for the given number that cannot be; returns the names that
        /// raised Exists.
        /// </summary>
        private static List<string> Upload(UploaderObj wizard, bool overwrite, int unreported = 0)
        {
            List<string> existing = new List<string>();
            int uploaded = 0;
            FTPProgressWatcher watcher = new FTPProgressWatcher();
            // Reports may come from other threads, hence Interlocked here and the lock below.
            watcher.Uploaded += e => Interlocked.Increment(ref uploaded);
            watcher.Exists += (string fileName, out bool answer) =>
            {
                lock (existing) existing.Add(fileName);
                // The answer tells the uploader whether to replace the server file: true
                // overwrites it, false keeps it.
                answer = overwrite;
            };
            // RootPath is a static, so it is cleared here before this test's tree is built.
            DiskObject.RootPath = null;
            DirectoryObject root = new DirectoryObject(watcher, wizard.FTPLocalDirectory);

            UploaderWorker.UploadFiles(wizard, root);

            // As WorkerWindow counts: the root is reported only when it goes into an install directory.
            long expected = wizard.FTPRemoteInstallDirectory == null ? root.GetCount() - 1 : root.GetCount();
            // Example: a site with index.php and one unreadable link, uploaded into an install
            // directory, counts 3 objects and, with one unreported, expects 3 - 1 = 2 reports.
            expected -= unreported;
            // Waits at most 300 x 100 ms = 30 s; the further half second lets any report beyond
            // the expected number arrive, so the equality also catches too many.
            for (int i = 0; i < 300 && uploaded < expected; i++)
                Thread.Sleep(100);
            Thread.Sleep(500);
            Assert.Equal(expected, uploaded);
            return existing;
        }

        [Fact]
        public void UploadPatchesTextFilesAndAsksBeforeReplacingAServerFile()
        {
            string site = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(site, "theme"));
            File.WriteAllText(Path.Combine(site, "index.php"), "<?php header('Location: http://old.example/home');");
            File.WriteAllText(Path.Combine(site, "theme", "style.css"), "body { background: url(http://old.example/bg.png); }");
            File.WriteAllText(Path.Combine(site, "wp-config.php"),
                "define('DB_USER', 'wputest');\ndefine('DB_PASSWORD', 'old-pass');\ndefine('DB_HOST', '127.0.0.1');\ndefine('DB_NAME', 'wpu_source');\n");
            // A small binary file; the server copy must match it byte for byte, so binary files
            // must not go through the text patching.
            byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0xFF, 0xFE };
            File.WriteAllBytes(Path.Combine(site, "theme", "logo.png"), image);
            UploaderObj wizard = TestServers.Wizard("wpu_source", "wpu_dest", site);
            // The wp-config values match the wizard's source settings, and each define must come
            // out with the destination value.
            wizard.MySQLSourcePassword = "old-pass";
            wizard.MySQLDestUsername = "newuser";
            wizard.MySQLDestPassword = "new-pass";
            wizard.MySQLDestHost = "db.new.example";
            // Named after the temporary folder so that each run writes to its own folder on the
            // server.
            wizard.FTPRemoteInstallDirectory = "blog" + Path.GetFileName(site);
            string remote = Path.Combine(TestServers.Setting("WPU_FTP_ROOT"), wizard.FTPRemoteInstallDirectory);

            // Nothing is on the server yet, so Exists is never raised.
            Assert.Empty(Upload(wizard, true));

            Assert.Equal("<?php header('Location: http://new.example/home');", File.ReadAllText(Path.Combine(remote, "index.php")));
            Assert.Equal("body { background: url(http://new.example/bg.png); }", File.ReadAllText(Path.Combine(remote, "theme", "style.css")));
            Assert.Equal("define('DB_USER', 'newuser');\ndefine('DB_PASSWORD', 'new-pass');\ndefine('DB_HOST', 'db.new.example');\ndefine('DB_NAME', 'wpu_dest');\n",
                File.ReadAllText(Path.Combine(remote, "wp-config.php")));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(remote, "theme", "logo.png")));

            File.WriteAllText(Path.Combine(site, "index.php"), "changed here");
            // With the local index.php changed and overwriting refused, Exists names it and the
            // server keeps the patched copy.
            List<string> existing = Upload(wizard, false);

            Assert.Contains("index.php", existing);
            Assert.Equal("<?php header('Location: http://new.example/home');", File.ReadAllText(Path.Combine(remote, "index.php")));

            // Answering yes replaces the server copy with the new local content.
            Assert.Contains("index.php", Upload(wizard, true));
            Assert.Equal("changed here", File.ReadAllText(Path.Combine(remote, "index.php")));
        }

        [Fact]
        public void SkippedStepsLeaveTheirPartOfTheFileAsItIs()
        {
            string config = Path.Combine(Directory.CreateTempSubdirectory().FullName, "wp-config.php");
            File.WriteAllText(config, "define('DB_USER', 'wputest'); // http://old.example");
            UploaderObj wizard = TestServers.Wizard("wpu_source", "wpu_dest", "/var/www/site");
            wizard.MySQLDestUsername = "newuser";

            // SkipFTP leaves the site address as it is but still sets the database user; SkipMySQL
            // does the reverse.
            wizard.SkipFTP = true;
            Assert.Equal("define('DB_USER', 'newuser'); // http://old.example", UploaderWorker.PatchedFileContent(config, wizard));
            wizard.SkipFTP = false;
            wizard.SkipMySQL = true;
            Assert.Equal("define('DB_USER', 'wputest'); // http://new.example", UploaderWorker.PatchedFileContent(config, wizard));
        }

        [Fact]
        public void UploadWithoutInstallDirectoryGoesToTheFtpRoot()
        {
            string site = Directory.CreateTempSubdirectory().FullName;
            string folder = "assets" + Path.GetFileName(site);
            Directory.CreateDirectory(Path.Combine(site, folder));
            File.WriteAllText(Path.Combine(site, folder, "app.js"), "var home = 'http://old.example';");

            // With no install directory, the site folder's contents go straight into the FTP root,
            // and the root itself is not reported.
            Assert.Empty(Upload(TestServers.Wizard("wpu_source", "wpu_dest", site), true));

            Assert.Equal("var home = 'http://new.example';", File.ReadAllText(Path.Combine(TestServers.Setting("WPU_FTP_ROOT"), folder, "app.js")));
        }

        [Fact]
        public void UploadGoesOnPastALocalFileThatCannotBeRead()
        {
            string site = Directory.CreateTempSubdirectory().FullName;
            UploaderObj wizard = TestServers.Wizard("wpu_source", "wpu_dest", site);
            // A link whose target is gone: the file is listed but cannot be read.
            File.CreateSymbolicLink(Path.Combine(site, "moved.php"), Path.Combine(site, "gone.php"));
            File.WriteAllText(Path.Combine(site, "index.php"), "home");
            wizard.FTPRemoteInstallDirectory = "unread" + Path.GetFileName(site);
            // The link is one counted object that never reports, hence 1; the readable file must
            // still be uploaded.
            Upload(wizard, true, 1);

            string remote = Path.Combine(TestServers.Setting("WPU_FTP_ROOT"), wizard.FTPRemoteInstallDirectory);
            Assert.Equal("home", File.ReadAllText(Path.Combine(remote, "index.php")));
            // Nothing is created on the server for the unreadable file.
            Assert.False(File.Exists(Path.Combine(remote, "moved.php")));
        }
    }
}
