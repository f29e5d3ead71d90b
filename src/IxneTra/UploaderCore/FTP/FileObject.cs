/*
 * Uploads one local file over FTP on a thread-pool thread and reports the outcome through the
 * shared progress watcher. The upload first checks whether the remote file exists. If it does, the
 * watcher is asked whether to replace it; the file is then deleted and sent again. Text-like files
 * are sent as the bytes returned by UploaderWorker.PatchedFileBytes, and all other files are sent
 * unchanged. Each FTP step is a separate request made by FTPOperation, which turns every failure
 * into a status code instead of throwing. GetSize and GetCount feed totals for progress.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading;

namespace WordPressUploader.IxneTra.UploaderCore.FTP
{
    public class FileObject : DiskObject
    {
        #region Constructor Methods
        public FileObject(FTPProgressWatcher progressWatcher, string originalPath): base(progressWatcher, originalPath)
        { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the length from disk on every call. A file that no longer exists makes
        /// FileInfo.Length throw.
        /// </summary>
        public override long GetSize()
        {
            FileInfo fi = new FileInfo(this.OriginalPath);
            return fi.Length;
        }

        /// <summary>
        /// A single file always counts as one object in progress totals.
        /// </summary>
        public override long GetCount()
        {
            return 1;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Sends one FTP command for this file and returns the server's status. Undefined means
        /// there was no server reply at all.
        /// </summary>
        protected FtpStatusCode FTPOperation(string webRequestMethod, UploaderObj obj, NetworkCredential credentials)
        {
            //build remote path
            string subPath = this.OriginalPath.Replace(DiskObject.RootPath, "");
            // The remote path is host, install directory and the local path with RootPath removed.
            // Replace removes every occurrence of RootPath, not only a leading one.
            string remoteFilePath = string.Concat(obj.FTPRemoteHost, "/", obj.FTPRemoteInstallDirectory, "/", subPath);

            // The comparisons below are case-sensitive, so ".PHP" takes the unpatched branch. A
            // file named ".htaccess" has the extension ".htaccess".
            string fileExt = Path.GetExtension(subPath);

            //remote request
            try
            {
                FtpWebRequest requester = (FtpWebRequest)WebRequest.Create(new Uri(remoteFilePath));
                requester.Credentials = credentials;
                requester.Method = webRequestMethod;
                // Keeps the control connection open so the size, delete and upload requests for
                // the file can reuse it.
                requester.KeepAlive = true;
                requester.UsePassive = obj.UseFTPPassiveMode;

                if (webRequestMethod == WebRequestMethods.Ftp.UploadFile)
                {
                    byte[] binaryContents = null;
                    if (fileExt == ".php" || fileExt == ".inc" || fileExt == ".htaccess" || fileExt == ".sql"
                        || fileExt == ".txt" || fileExt == ".tpl" || fileExt == ".htm" || fileExt == ".html"
                        || fileExt == ".css" || fileExt == ".js")
                    {
                        // Sends the patched contents rather than the file on disk.
                        binaryContents = UploaderWorker.PatchedFileBytes(this.OriginalPath, obj);
                    }
                    else
                    {
                        binaryContents = File.ReadAllBytes(this.OriginalPath);
                    }
                    using (Stream reqStrm = requester.GetRequestStream())
                    {
                        reqStrm.Write(binaryContents, 0, binaryContents.Length);
                    }
                }

                FtpWebResponse response = (FtpWebResponse)requester.GetResponse();
                Stream res = response.GetResponseStream();
                res.Close();
                response.Close();
                // StatusCode stays readable after Close; for example, a completed upload usually
                // returns ClosingData.
                return response.StatusCode;
            }
            catch (WebException e)
            {
                // A server error reply still yields its status code. Failures with no reply, such
                // as an unreachable host, give a null Response.
                FtpWebResponse response = e.Response as FtpWebResponse;
                if (response == null)
                {
                    return FtpStatusCode.Undefined;
                }
                response.Close();
                return response.StatusCode;
            }
            catch (Exception)
            {
                // A local file that cannot be read fails this file alone, as a lost connection does.
                return FtpStatusCode.Undefined;
            }
        }

        private bool FileExists(UploaderObj obj, NetworkCredential credentials)
        {
            FtpStatusCode code = FTPOperation(WebRequestMethods.Ftp.GetFileSize, obj, credentials);

            // Only "file unavailable" counts as absent. Any other code, including Undefined from a
            // failed request, counts as present.
            if (code == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                return false;
            }

            return true;
        }

        private bool DeleteFile(UploaderObj obj, NetworkCredential credentials)
        {
            FtpStatusCode code = FTPOperation(WebRequestMethods.Ftp.DeleteFile, obj, credentials);
            // A delete succeeds only on CommandOK or FileActionOK. Any other code, including
            // Undefined, fails it.
            if (code == FtpStatusCode.CommandOK || code == FtpStatusCode.FileActionOK)
            {
                return true;
            }

            return false;
        }

        private FtpStatusCode UploadFile(UploaderObj obj, NetworkCredential credentials)
        {
            return FTPOperation(WebRequestMethods.Ftp.UploadFile, obj, credentials);
        }
        #endregion

        #region Overridden Parent Class Methods
        /// <summary>
        /// Returns at once. The lock covers only queuing the work item, not the FTP calls made
        /// later on the pool thread.
        /// </summary>
        public override void Upload(UploaderObj obj, NetworkCredential credentials)
        {
            lock (this)
            {
                ThreadPool.QueueUserWorkItem(delegate(object state)
                {
                    if (this.FileExists(obj, credentials))
                    {
                        bool overwrite;
                        // Only the file name, without its folder, is passed to the Exists handler.
                        this.progressWatcher.OnFileExists(Path.GetFileName(this.OriginalPath), out overwrite);
                        if (overwrite)
                        {
                            // If the delete fails, the file is neither sent nor reported, so it
                            // never counts as uploaded.
                            if (this.DeleteFile(obj, credentials))
                            {
                                FtpStatusCode code = this.UploadFile(obj, credentials);

                                // CommandOK or ClosingData count as success. Any other status ends
                                // this file silently.
                                if (code == FtpStatusCode.CommandOK || code == FtpStatusCode.ClosingData)
                                {
                                    FTPUploadEventArgs e = new FTPUploadEventArgs(this.OriginalPath);
                                    this.progressWatcher.OnFileUploaded(e);
                                }
                            }
                        }
                        else
                        {
                            // A file the user chose to keep is still reported as uploaded, so
                            // progress counts it as done.
                            FTPUploadEventArgs e = new FTPUploadEventArgs(this.OriginalPath);
                            this.progressWatcher.OnFileUploaded(e);
                        }
                    }
                    else
                    {
                        // A file absent on the server is sent without asking.
                        FtpStatusCode code = this.UploadFile(obj, credentials);

                        if (code == FtpStatusCode.CommandOK || code == FtpStatusCode.ClosingData)
                        {
                            FTPUploadEventArgs e = new FTPUploadEventArgs(this.OriginalPath);
                            this.progressWatcher.OnFileUploaded(e);
                        }
                    }
                });
            }
        }
        #endregion
    }
}
