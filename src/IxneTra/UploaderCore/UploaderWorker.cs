/*
 * Holds the settings for copying a WordPress site (a MySQL source and destination plus FTP
 * details) and runs the steps that use them. UploaderObj stores each setting and raises
 * PropertyChanged only when a value really changes. Its string indexer reports blank required
 * settings, so bound pages can block progress. UploaderWorker's static methods each read one
 * UploaderObj to list databases, dump the source database to a file, patch that file and import it
 * into the destination, check the local WordPress folder and hand the FTP upload to
 * DirectoryObject. Backup progress reaches callers through the four static events, which each
 * export or import run attaches to when it starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using MySql.Data.MySqlClient;
using WordPressUploader.IxneTra.UploaderCore.FTP;

namespace WordPressUploader.IxneTra.UploaderCore
{
    /// <summary>
    /// Each notifying setter compares before storing, so assigning the same value fires no
    /// PropertyChanged. SkipMySQL and SkipFTP are plain auto-properties, so changing them raises no
    /// event at all.
    /// </summary>
    public class UploaderObj : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
    {
        private string mySQLSourceHost;

        public string MySQLSourceHost
        {
            get { return mySQLSourceHost; }
            set
            {
                if (mySQLSourceHost != value)
                {
                    mySQLSourceHost = value;
                    this.OnPropertyChanged("MySQLSourceHost");
                }
            }
        }

        private string mySQLSourceUsername;

        public string MySQLSourceUsername
        {
            get { return mySQLSourceUsername; }
            set
            {
                if (mySQLSourceUsername != value)
                {
                    mySQLSourceUsername = value;
                    this.OnPropertyChanged("MySQLSourceUsername");
                }
            }
        }

        private string mySQLSourcePassword;

        public string MySQLSourcePassword
        {
            get { return mySQLSourcePassword; }
            set
            {
                if (mySQLSourcePassword != value)
                {
                    mySQLSourcePassword = value;
                    this.OnPropertyChanged("MySQLSourcePassword");
                }
            }
        }

        private string mySQLSourceDatabase;

        public string MySQLSourceDatabase
        {
            get { return mySQLSourceDatabase; }
            set
            {
                if (mySQLSourceDatabase != value)
                {
                    mySQLSourceDatabase = value;
                    this.OnPropertyChanged("MySQLSourceDatabase");
                }
            }
        }

        private string mySQLDestHost;

        public string MySQLDestHost
        {
            get { return mySQLDestHost; }
            set
            {
                if (mySQLDestHost != value)
                {
                    mySQLDestHost = value;
                    this.OnPropertyChanged("MySQLDestHost");
                }
            }
        }

        private string mySQLDestUsername;

        public string MySQLDestUsername
        {
            get { return mySQLDestUsername; }
            set
            {
                if (mySQLDestUsername != value)
                {
                    mySQLDestUsername = value;
                    this.OnPropertyChanged("MySQLDestUsername");
                }
            }
        }

        private string mySQLDestPassword;

        public string MySQLDestPassword
        {
            get { return mySQLDestPassword; }
            set
            {
                if (mySQLDestPassword != value)
                {
                    mySQLDestPassword = value;
                    this.OnPropertyChanged("MySQLDestPassword");
                }
            }
        }

        private string mySQLDestDatabase;

        public string MySQLDestDatabase
        {
            get { return mySQLDestDatabase; }
            set
            {
                if (mySQLDestDatabase != value)
                {
                    mySQLDestDatabase = value;
                    this.OnPropertyChanged("MySQLDestDatabase");
                }
            }
        }

        private string ftpUserName;

        public string FTPUserName
        {
            get { return ftpUserName; }
            set
            {
                if (ftpUserName != value)
                {
                    ftpUserName = value;
                    this.OnPropertyChanged("FTPUserName");
                }
            }
        }

        private string ftpPassword;

        public string FTPPassword
        {
            get { return ftpPassword; }
            set
            {
                if (ftpPassword != value)
                {
                    ftpPassword = value;
                    this.OnPropertyChanged("FTPPassword");
                }
            }
        }

        private string ftpRemoteHost;

        public string FTPRemoteHost
        {
            get { return ftpRemoteHost; }
            set
            {
                if (ftpRemoteHost != value)
                {
                    ftpRemoteHost = value;
                    this.OnPropertyChanged("FTPRemoteHost");
                }
            }
        }

        private string ftpLocalDirectory;

        public string FTPLocalDirectory
        {
            get { return ftpLocalDirectory; }
            set
            {
                if (ftpLocalDirectory != value)
                {
                    ftpLocalDirectory = value;
                    this.OnPropertyChanged("FTPLocalDirectory");
                }
            }
        }

        /// <summary>
        /// When true, PatchedFileContent leaves the database defines in wp-config.php untouched.
        /// </summary>
        public bool SkipMySQL
        {
            get;
            set;
        }

        /// <summary>
        /// When true, PatchedFileContent returns the file text as read, without replacing the local
        /// host or directory.
        /// </summary>
        public bool SkipFTP
        {
            get;
            set;
        }

        private string ftpLocalHost;

        public string FTPLocalHost
        {
            get { return ftpLocalHost; }
            set
            {
                if (ftpLocalHost != value)
                {
                    ftpLocalHost = value;
                    this.OnPropertyChanged("FTPLocalHost");
                }
            }
        }

        private string ftpRemoteAddress;

        public string FTPRemoteAddress
        {
            get { return ftpRemoteAddress; }
            set
            {
                if (ftpRemoteAddress != value)
                {
                    ftpRemoteAddress = value;
                    this.OnPropertyChanged("FTPRemoteAddress");
                }
            }
        }

        private string ftpRemoteInstallDirectory;

        public string FTPRemoteInstallDirectory
        {
            get { return ftpRemoteInstallDirectory; }
            set
            {
                if (ftpRemoteInstallDirectory != value)
                {
                    ftpRemoteInstallDirectory = value;
                    this.OnPropertyChanged("FTPRemoteInstallDirectory");
                }
            }
        }

        private bool useFTPPassiveMode;

        public bool UseFTPPassiveMode
        {
            get { return useFTPPassiveMode; }
            set
            {
                if (useFTPPassiveMode != value)
                {
                    useFTPPassiveMode = value;
                    this.OnPropertyChanged("UseFTPPassiveMode");
                }
            }
        }


        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Always empty, so the object as a whole never reports an error; only per-property
        /// messages from the indexer reach the bindings.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The settings that the pages bind with ValidatesOnDataErrors are required: a blank one
        /// (null, empty or only spaces) gives an error message, which keeps the page from going on.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string value;
                switch (columnName)
                {
                    case "MySQLSourceHost": value = MySQLSourceHost; break;
                    case "MySQLSourceUsername": value = MySQLSourceUsername; break;
                    case "MySQLSourcePassword": value = MySQLSourcePassword; break;
                    case "MySQLSourceDatabase": value = MySQLSourceDatabase; break;
                    case "FTPLocalDirectory": value = FTPLocalDirectory; break;
                    case "FTPLocalHost": value = FTPLocalHost; break;
                    case "FTPRemoteAddress": value = FTPRemoteAddress; break;
                    case "FTPRemoteHost": value = FTPRemoteHost; break;
                    case "FTPUserName": value = FTPUserName; break;
                    case "FTPPassword": value = FTPPassword; break;
                    default: return null;
                }
                // Example: FTPUserName set to "   " returns the message. Names with no case above,
                // including every MySQLDest setting, fall to default and return null, meaning no
                // error.
                return string.IsNullOrWhiteSpace(value) ? "This field is required." : null;
            }
        }

        #endregion
    }

    public class UploaderWorker
    {
        /// <summary>
        /// Static, so all runs share one handler list. MySQLBackup and MySQLRestore attach
        /// whichever handlers are present when they start to that run's own MySqlBackup instance.
        /// </summary>
        public static event MySqlBackup.progressComplete exportProgress_complete;
        public static event MySqlBackup.progressComplete importProgress_complete;
        public static event MySqlBackup.exportProgressChange progress_exportChange;
        public static event MySqlBackup.importProgressChange progress_importChange;

        /// <summary>
        /// Appends one block per exception to filePath under the process's current directory;
        /// AppendAllText creates the file if it is absent. The time uses a 12-hour clock (hh) with
        /// no AM/PM marker, so morning and evening entries print the same hour.
        /// </summary>
        public static void Log(string filePath, string screenName, Exception ex)
        {
            string format = "Message: {0}, Time: {1}, " + System.Environment.NewLine +
                            "Screen: {2}, " + System.Environment.NewLine +
                            "Stack Trace:  {3}" + System.Environment.NewLine + "=============================" + System.Environment.NewLine;
            string f = string.Format(format, new object[] { ex.Message == null ? "None" : ex.Message, System.DateTime.Now.ToString("MMMM dd, yyyy hh:mm:ss"), screenName, ex.StackTrace == null ? "None" : ex.StackTrace });
            System.IO.File.AppendAllText(Environment.CurrentDirectory + @"\\" + filePath, f);
        }

        /// <summary>
        /// The flag picks which credential set DataManager connects with. No database is named,
        /// because SHOW DATABASES lists every database on that server, one row each.
        /// </summary>
        public static DataView GetAllDatabases(UploaderObj obj, bool source)
        {
            if (source)
            {
                DataManager.SetConnectionString(obj.MySQLSourceHost, obj.MySQLSourceUsername, obj.MySQLSourcePassword);
            }
            else
            {
                DataManager.SetConnectionString(obj.MySQLDestHost, obj.MySQLDestUsername, obj.MySQLDestPassword);
            }
            return DataManager.GetAllTableRows("Show Databases", null);
        }

        /// <summary>
        /// Returns false only for a MySqlException; an exception of any other type propagates to
        /// the caller.
        /// </summary>
        public static bool MySQLBackup(UploaderObj obj, string tempFile)
        {
            try
            {
                // allowzerodatetime=true lets zero date values be read instead of failing on
                // conversion.
                string constring = string.Format("server={0};user={1};pwd={2};database={3};allowzerodatetime=true;", obj.MySQLSourceHost, obj.MySQLSourceUsername, obj.MySQLSourcePassword, obj.MySQLSourceDatabase);
                MySqlBackup backup = new MySqlBackup(constring);

                backup.ProgressCompleted += exportProgress_complete;
                backup.ExportProgressChanged += new MySqlBackup.exportProgressChange(progress_exportChange);

                backup.CalculateTotalRowsFromDatabase = true;
                backup.Export(tempFile);
                return true;
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Patches tempFile in place before importing: the dump is read, run through
        /// PatchedFileContent's replacements and saved back as UTF-8, so the file left on disk is
        /// the patched one. As in MySQLBackup, only a MySqlException becomes false.
        /// </summary>
        public static bool MySQLRestore(UploaderObj obj, string tempFile)
        {
            try
            {
                string constring = string.Format("server={0};user={1};pwd={2};database={3};allowzerodatetime=true;", obj.MySQLDestHost, obj.MySQLDestUsername, obj.MySQLDestPassword, obj.MySQLDestDatabase);
                MySqlBackup backup = new MySqlBackup(constring);
                backup.ProgressCompleted += importProgress_complete;
                backup.ImportProgressChanged += new MySqlBackup.importProgressChange(progress_importChange);
                backup.CalculateTotalRowsFromDatabase = true;

                // This has to happen before Import, which reads the file from disk rather than
                // these bytes.
                byte[] fBytes = PatchedFileBytes(tempFile, obj);
                File.WriteAllBytes(tempFile, fBytes);
                backup.Import(tempFile);
                return true;
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file as text and returns it with local references swapped for remote
        /// ones. With SkipFTP false, three passes run in order: FTPLocalHost, then
        /// FTPLocalDirectory as written, then that directory with backslashes turned to slashes,
        /// each replaced by FTPRemoteAddress. For example, with FTPLocalDirectory C:\wamp\www\blog,
        /// both C:\wamp\www\blog and C:/wamp/www/blog become the remote address. string.Replace
        /// throws when the old value is null or empty, so these FTP settings must be filled.
        /// </summary>
        public static string PatchedFileContent(string filePath, UploaderObj obj)
        {
            StreamReader sr = new StreamReader(filePath);
            string sData = string.Empty;
            try
            {
                if (!obj.SkipFTP)
                {
                    sData = sr.ReadToEnd().Replace(obj.FTPLocalHost, obj.FTPRemoteAddress).Replace(obj.FTPLocalDirectory, obj.FTPRemoteAddress).Replace(obj.FTPLocalDirectory.Replace("\\", "/"), obj.FTPRemoteAddress);
                }
                else
                {
                    sData = sr.ReadToEnd();
                }
            }
            finally
            {
                // Closed in finally so the file is released even when a replacement throws,
                // because MySQLRestore rewrites this same path right afterwards.
                sr.Close();
            }

            // Only a file named exactly wp-config.php (a case-sensitive match) is changed. Each
            // define matches only the exact form define('DB_USER', 'olduser'), with single quotes
            // and one space, so a define written with double quotes or other spacing stays as it
            // is.
            if (Path.GetFileName(filePath) == "wp-config.php" && !obj.SkipMySQL)
            {
                sData = sData.Replace(string.Format("define('DB_USER', '{0}')", obj.MySQLSourceUsername), string.Format("define('DB_USER', '{0}')", obj.MySQLDestUsername));
                sData = sData.Replace(string.Format("define('DB_PASSWORD', '{0}')", obj.MySQLSourcePassword), string.Format("define('DB_PASSWORD', '{0}')", obj.MySQLDestPassword));
                sData = sData.Replace(string.Format("define('DB_HOST', '{0}')", obj.MySQLSourceHost), string.Format("define('DB_HOST', '{0}')", obj.MySQLDestHost));
                sData = sData.Replace(string.Format("define('DB_NAME', '{0}')", obj.MySQLSourceDatabase), string.Format("define('DB_NAME', '{0}')", obj.MySQLDestDatabase));
            }

            return sData;
        }

        /// <summary>
        /// UTF8.GetBytes adds no byte order mark, so the bytes are just the patched text.
        /// </summary>
        public static byte[] PatchedFileBytes(string filePath, UploaderObj obj)
        {
            return System.Text.Encoding.UTF8.GetBytes(PatchedFileContent(filePath, obj));
        }

        public static bool IsFTPConnectionLive(UploaderObj obj)
        {
            return DirectoryObject.IsConnectionLive(obj);
        }


        /// <summary>
        /// True only when wp-config.php, wp-settings.php and wp-app.php all exist directly in
        /// FTPLocalDirectory. The loop checks every name even after one is missing, and any single
        /// absence gives false.
        /// </summary>
        public static bool isValidWordpress(UploaderObj obj)
        {
            string[] lstFiles = { "wp-config.php", "wp-settings.php", "wp-app.php" };
            bool valid = true;

            foreach (var item in lstFiles)
            {
                string filePath = obj.FTPLocalDirectory + @"\" + item;
                if (!File.Exists(filePath))
                    valid = false;

            }
            return valid;
        }


        /// <summary>
        /// Builds FTP credentials from the user name and password settings, then lets the given
        /// DirectoryObject carry out the upload with them and obj.
        /// </summary>
        public static void UploadFiles(UploaderObj obj, DirectoryObject directory)
        {
            NetworkCredential networkCredentials = new NetworkCredential(obj.FTPUserName, obj.FTPPassword);
            directory.Upload(obj, networkCredentials);
        }
    }
}
