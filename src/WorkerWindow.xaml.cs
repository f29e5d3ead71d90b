/*
 * Runs the wizard's work in up to three stages, each on its own thread: a MySQL backup to a
 * temporary file, a restore from that file, and an FTP upload of the local site directory.
 * UploaderWorker events chain the stages: a finished backup starts the restore thread, and a
 * finished restore starts the FTP thread unless FTP is skipped. SkipMySQL starts the FTP thread
 * directly. Control updates go through Dispatcher.Invoke, which blocks the calling thread until
 * the UI thread has run them. pbOverall tracks finished stages and pbTask the current one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WordPressUploader.IxneTra.Presentation;
using WordPressUploader.Screens;
using WordPressUploader.IxneTra.UploaderCore;
using WordPressUploader.IxneTra.UploaderCore.FTP;
using System.Threading;
using System.IO;
using MySql.Data.MySqlClient;


namespace WordPressUploader
{
    /// <summary>
    /// Interaction logic for WorkerWindow.xaml
    /// </summary>
    public partial class WorkerWindow : Window
    {
        /// <summary>
        /// Every lambda passed as this returns true; the delegate gives Dispatcher.Invoke a
        /// concrete type to call.
        /// </summary>
        private delegate bool ProgressDelegate();

        UploaderObj dataObject;

        /// <summary>
        /// Indexes are fixed: 0 is the backup, 1 the restore and 2 the FTP upload. A Thread can be
        /// started only once, so each stage runs at most once per window.
        /// </summary>
        Thread[] WorkerThreads;
        WPUParent parent;

        string[] WorkerThreadTitles = new string[] {
            "Performing MySQL Backup",
            "Performing MySQL Restoration",
            "Uploading FTP Files",
        };

        /// <summary>
        /// Temporary .sql path written by the backup and read by the restore; it is set on the UI
        /// thread before the backup starts.
        /// </summary>
        string BackupFile;

        /// <summary>
        /// Number of upload notifications expected and how many have arrived; both are changed only
        /// on the UI thread.
        /// </summary>
        long totalFiles;
        long currentFileCounter;

        public WorkerWindow(WPUParent parent, UploaderObj obj)
        {
            InitializeComponent();
            dataObject = obj;
            this.parent = parent;
            WorkerThreads = new Thread[3];

            WorkerThreads[0] = new Thread(new ThreadStart(StartMySQLExport));
            WorkerThreads[1] = new Thread(new ThreadStart(StartMySQLImport));
            WorkerThreads[2] = new Thread(new ThreadStart(StartFTPUpload));

            // Handlers are attached before any thread starts, so no backup or restore event is
            // raised before it is handled.
            UploaderWorker.exportProgress_complete += new MySqlBackup.progressComplete(UploaderWorker_exportProgress_complete);
            UploaderWorker.importProgress_complete += new MySqlBackup.progressComplete(UploaderWorker_importProgress_complete);
            UploaderWorker.progress_exportChange += new MySqlBackup.exportProgressChange(UploaderWorker_progress_exportChange);
            UploaderWorker.progress_importChange += new MySqlBackup.importProgressChange(UploaderWorker_progress_importChange);

            HeaderControl.ShowNavigation(false);
            HeaderControl.SetNavigation(null, false);

            // Without MySQL the first two stages count as done: pbOverall jumps to 2 and the FTP
            // thread starts at once.
            if (dataObject.SkipMySQL)
            {
                lblOverallProgress.Content = string.Empty;
                pbOverall.Value = 2;
                WorkerThreads[2].Start();
            }
            else
            {
                WorkerThreads[0].Start();
            }
        }
        /// <summary>
        /// Raised from upload worker threads. The counter is only touched inside Dispatcher.Invoke,
        /// so all increments and the completion check run on the UI thread.
        /// </summary>
        public void progressWatcher_Uploaded(WordPressUploader.IxneTra.UploaderCore.FTP.FTPUploadEventArgs e)
        {
            // FTP Window Dispatcher
            bool finished = false;
            this.Dispatcher.Invoke(
              new ProgressDelegate(() =>
              {
                  currentFileCounter++;
                  pbTask.Value = currentFileCounter;
                  lblOverallProgress.Content = string.Format("{0}/{1}", currentFileCounter, totalFiles);
                  // With totalFiles 5, the fifth notification sets the label to 5/5 and finished
                  // to true; the flag is read after Invoke returns.
                  finished = currentFileCounter >= totalFiles;
                  return true;
              }));

            if (finished)
            {
                WorkerThreads[2].Abort();
                this.Dispatcher.Invoke(
               new ProgressDelegate(() =>
               {

                   MessageBox.Show("Your site is uploaded successfully.", "Site Uploaded", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                   Application.Current.Shutdown();
                   return true;
               }));
            }
                 
        }

        public void progressWatcher_FileExists(string fileName, out bool overwrite)
        {
            
            bool lOverwrite = true;
            // The calling upload thread waits here until the user answers the modal dialog on the
            // UI thread, and gets the answer through overwrite.
            this.Dispatcher.Invoke(
              new ProgressDelegate(() =>
              {
                 
              
                 WPUMessageBox msgBox = new WPUMessageBox("File Exists", string.Format("Either {0} already exists on server or you have lost a connection. Click Yes to upload/overwrite the file", fileName));
                 msgBox.Owner = this;
                 bool? dlgResult = msgBox.ShowDialog();
                 // A dialog closed without a result counts as No.
                 if (dlgResult.HasValue)
                 {
                     lOverwrite = dlgResult.Value;
                 }
                 else
                 {
                     lOverwrite = false;
                 }
                  return true;
              }));
            overwrite = lOverwrite;
        }

        /// <summary>
        /// The backup runs on this worker thread, so the window keeps repainting and Cancel can be
        /// clicked; only the window's updates go through Dispatcher.Invoke.
        /// </summary>
        private void StartMySQLExport()
        {
            
            bool success = true;
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    lblCurrentStep.Content = "Step (1/3): Taking backup of MySQL database";
                    lblCurrentTask.Content = "MySQL backup under progress";
                    pbTask.Maximum = 100;
                    pbTask.Minimum = 0;
                    // A new GUID name gives each run its own file in the temp directory. Because
                    // Invoke is synchronous, BackupFile is set before MySQLBackup reads it.
                    BackupFile = Path.GetTempPath() + "\\" + System.Guid.NewGuid().ToString() + ".sql";
                    return true;
                }));
            // On success nothing more happens in this method; the restore thread is started only
            // by UploaderWorker_exportProgress_complete.
            success = UploaderWorker.MySQLBackup(dataObject,BackupFile);
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    if (!success)
                    {
                        MessageBox.Show("There was an error backing up the database. Please make sure that you are connected to the database and the user has rights to access the database. You can try again later. The wizard will now start FTP uploading.", "Database couldn't be restored", MessageBoxButton.OK, MessageBoxImage.Error);
                        // On failure the restore is skipped. With FTP also skipped the run ends
                        // with pbOverall at 3; otherwise pbOverall jumps to 2 and the FTP upload
                        // starts.
                        if (dataObject.SkipFTP)
                        {
                            pbOverall.Value = 3;
                            WorkerThreads[0].Abort();
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            pbOverall.Value = 2;
                            WorkerThreads[2].Start();
                            WorkerThreads[0].Abort();
                        }    
                    }
                    return true;
                }));



        }
        /// <summary>
        /// Raised during the backup with progress in percent, on the 0 to 100 range set at the
        /// start of the stage.
        /// </summary>
        public void UploaderWorker_progress_exportChange(object sender, MySql.Data.MySqlClient.ExportProgressArg e)
        {
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    pbTask.Value = e.PercentageCompleted;
                    // The backslash makes % a literal instead of scaling by 100, so 7 is shown as
                    // "07 %".
                    lblOverallProgress.Content = string.Format("{0:00 \\%}", e.PercentageCompleted);
                    return true;
                }));
        }
        /// <summary>
        /// Chains the restore onto a finished backup, so the restore starts only after the backup
        /// completes. Raised on the backup thread, which ends by itself once the backup returns.
        /// </summary>
        public void UploaderWorker_exportProgress_complete(object sender, MySql.Data.MySqlClient.MySqlBackupCompleteArg e) 
        {
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    lblOverallProgress.Content = string.Empty;
                    pbOverall.Value = 1;
                    return true;
                }));
            WorkerThreads[1].Start();
        }

        /// <summary>
        /// The label reads 2/2 when FTP is skipped, since the restore is then the last step. As the
        /// backup, the restore runs on this worker thread.
        /// </summary>
        private void StartMySQLImport()
        {
            bool success = true;
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    if (dataObject.SkipFTP)
                    {
                        lblCurrentStep.Content = "Step (2/2): Restoring MySQL database";
                    }
                    else
                    {
                        lblCurrentStep.Content = "Step (2/3): Restoring MySQL database";
                    }
                   
                    lblCurrentTask.Content = "MySQL restoration under progress";
                    pbTask.Maximum = 100;
                    pbTask.Minimum = 0;
                    // Resetting to 0 clears the value left by the backup before restore progress
                    // arrives.
                    pbTask.Value = 0;
                    return true;
                }));
            success = UploaderWorker.MySQLRestore(dataObject, BackupFile);
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    if (!success)
                    {
                        MessageBox.Show("There was an error restoring the database. Please make sure that you are connected to the database and the user has rights to access the database. You can try again later. The wizard will now start FTP uploading.", "Database couldn't be restored", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Same failure branching as the backup: end at 3 when FTP is skipped, else
                        // jump to 2 and start the FTP thread.
                        if (dataObject.SkipFTP)
                        {
                            pbOverall.Value = 3;
                            WorkerThreads[1].Abort();
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            pbOverall.Value = 2;
                            WorkerThreads[2].Start();
                            WorkerThreads[1].Abort();
                        }
                    }
                    return true;
                }));
        }


        /// <summary>
        /// Raised on the restore thread, which ends by itself once the restore returns.
        /// </summary>
        public void UploaderWorker_importProgress_complete(object sender, MySql.Data.MySqlClient.MySqlBackupCompleteArg e)
        {
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                  

                    lblOverallProgress.Content = string.Empty;
                    // With FTP skipped, the restore is the last stage, so success is reported here
                    // and the application shuts down.
                    if (dataObject.SkipFTP)
                    {
                        pbOverall.Value = 3;
                        MessageBox.Show("Your site is uploaded successfully.", "Site Uploaded", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        pbOverall.Value = 2;
                    }
                    return true;
                }));
            // Started after Invoke returns, from the restore's thread. With FTP skipped, shutdown
            // was already requested inside the Invoke.
            if(!dataObject.SkipFTP)
                WorkerThreads[2].Start();
        }

        /// <summary>
        /// Same display as backup progress, fed by the restore.
        /// </summary>
        public void UploaderWorker_progress_importChange(object sender, MySql.Data.MySqlClient.ImportProgressArg e)
        {
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    pbTask.Value = e.PercentageCompleted;
                    lblOverallProgress.Content = string.Format("{0:00 \\%}", e.PercentageCompleted);
                    return true;
                }));
        }

        private void StartFTPUpload()
        {
            
            // Everything here runs on the UI thread, including the recursive disk scan in the
            // DirectoryObject constructor and the call to UploaderWorker.UploadFiles. The FTP
            // thread only waits for Invoke to return.
            this.Dispatcher.Invoke(
                new ProgressDelegate(() =>
                {
                    FTPProgressWatcher progressWatcher = new FTPProgressWatcher();
                    progressWatcher.Uploaded += new FTPProgressWatcher.ObjectUploadedEventHandler(progressWatcher_Uploaded);
                    progressWatcher.Exists += new FTPProgressWatcher.ObjectExistsEventHandler(progressWatcher_FileExists);
                    DirectoryObject rootDirObject = new DirectoryObject(progressWatcher,dataObject.FTPLocalDirectory);
                    if (dataObject.FTPRemoteInstallDirectory == null)
                    {
                        // With no install directory, the root's remote target equals
                        // FTPRemoteHost, so DirectoryObject.Upload sends no notification for it
                        // and it is left out of the count. With an install directory, the root is
                        // created and reported like any other directory.
                        totalFiles = rootDirObject.GetCount() - 1;
                    }
                    else
                    {
                        totalFiles = rootDirObject.GetCount();
                    }
                    currentFileCounter = 0;

                    if (dataObject.SkipMySQL)
                    {
                        lblCurrentStep.Content = "Step (1/1): Uploading FTP Files";
                    }
                    else
                    {
                        lblCurrentStep.Content = "Step (3/3): Uploading FTP Files";
                    }

                    lblCurrentTask.Content = "FTP Upload under progress";
                    // Minimum is 0 because the counter was just reset, so the bar runs from 0 to
                    // totalFiles.
                    pbTask.Maximum = totalFiles;
                    pbTask.Minimum = currentFileCounter;
                    UploaderWorker.UploadFiles(dataObject, rootDirObject);
                    return true;
                }));
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to interrupt this operation in between? The application will exit after cancelling  the operation.", "Cancel & Exit", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Aborts only threads still running; a thread never started or already finished
                // reports IsAlive false and is left alone.
                foreach(Thread currentThread in WorkerThreads)
                {
                    if (currentThread.IsAlive)
                    {
                        currentThread.Abort();
                    }
                }
                Application.Current.Shutdown();
                
            }
        }

    }
}
