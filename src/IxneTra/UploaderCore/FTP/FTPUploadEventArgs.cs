/*
 * Carries the local path of one finished file to Uploaded handlers. The path is set once in the
 * constructor.
 */
using System;

namespace WordPressUploader.IxneTra.UploaderCore.FTP
{
    public class FTPUploadEventArgs : EventArgs
    {
        #region Properties
        //The path of the uploaded object
        public string ObjectPath { get; private set; }
        #endregion

        #region Constructor Methods
        public FTPUploadEventArgs(string objectPath)
        {
            this.ObjectPath = objectPath;
        }
        #endregion
    }
}
