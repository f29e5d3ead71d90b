/*
 * Passes per-file FTP events from upload workers to subscribers. Exists asks whether an existing
 * remote file may be replaced. Uploaded reports a file as done. FileObject raises both from
 * thread-pool threads, so handlers run off the UI thread and must marshal any UI work.
 */
using System;

namespace WordPressUploader.IxneTra.UploaderCore.FTP
{
    public class FTPProgressWatcher
    {
        #region Delegate Declarations
        public delegate void ObjectExistsEventHandler(string fileName, out bool overwrite);
        public delegate void ObjectUploadedEventHandler(FTPUploadEventArgs e);
        #endregion

        #region Event Definitions
        public event ObjectUploadedEventHandler Uploaded;
        public event ObjectExistsEventHandler Exists;
        #endregion

        #region Event Triggers
        public virtual void OnFileUploaded(FTPUploadEventArgs e)
        {
            if (this.Uploaded != null)
            {
                this.Uploaded(e);
            }
        }

        public virtual void OnFileExists(string fileName, out bool overwrite)
        {
            bool overwriteFile = true; //overwrite the file by default
            if (this.Exists != null)
            {
                // Every subscriber writes to the same out variable in turn, so with several
                // subscribers the last one's answer wins.
                this.Exists(fileName, out overwriteFile);
            }
            overwrite = overwriteFile;
        }
        #endregion
    }
}
