/*
 * Mirrors a local directory tree as DiskObject nodes and recreates it on an FTP server.
 * Constructing a DirectoryObject scans the disk at once: files become FileObject children and each
 * subdirectory becomes a DirectoryObject, recursing through the whole tree. Upload queues a
 * thread-pool work item that sends a make-directory request for this directory and reports it to
 * the progress watcher. It then calls Upload on each child, so a directory's request goes out
 * before its children's. GetCount and GetSize add up the children's values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace WordPressUploader.IxneTra.UploaderCore.FTP
{
    public class DirectoryObject: DiskObject
    {
        protected List<DiskObject> objects = new List<DiskObject>();

        public DirectoryObject(FTPProgressWatcher progressWatcher, string originalPath)
            : base(progressWatcher, originalPath)
        {
            // RootPath is static and shared, so only the first DirectoryObject built while it is
            // null sets it. Every nested directory keeps that top-level path, which FTPOperation
            // and Upload strip off to get the remote relative path.
            if (RootPath == null)
            {
                RootPath = originalPath;
            }
            addObjects(originalPath);
        }

        /// <summary>
        /// Succeeds only if a directory listing of FTPRemoteHost can be fetched with the given
        /// credentials and passive setting; any exception, such as a bad URI or a refused login,
        /// gives false.
        /// </summary>
        public static bool IsConnectionLive(UploaderObj obj)
        {

            try
            {
                NetworkCredential credentials = new NetworkCredential(obj.FTPUserName, obj.FTPPassword);

                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(obj.FTPRemoteHost);
                ftpRequest.Credentials = credentials;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                ftpRequest.UsePassive = obj.UseFTPPassiveMode;
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                response.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private FtpStatusCode FTPOperation(UploaderObj uObj, NetworkCredential credentials)
        {
            try
            {
                // Removing RootPath leaves the part below the local root, e.g. C:\site\img becomes
                // \img. For the root itself the result is empty, and no segment is appended.
                string removePath = OriginalPath.Replace(RootPath, "");

                string target = uObj.FTPRemoteHost +
                (uObj.FTPRemoteInstallDirectory != null ? "/" + uObj.FTPRemoteInstallDirectory : "")
                + (removePath.Trim() != string.Empty ? "/" + removePath : "");
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(target));
                request.Credentials = credentials;
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.KeepAlive = true;
                request.UsePassive = uObj.UseFTPPassiveMode;
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                responseStream.Close();
                response.Close();
                return response.StatusCode;
            }
            catch (WebException e)
            {
                // A WebException without a response, such as a dropped connection, leaves this null.
                FtpWebResponse response = e.Response as FtpWebResponse;
                if (response == null)
                {
                    return FtpStatusCode.Undefined;
                }
                response.Close();
                return response.StatusCode;
            }

        }

        private bool DirectoryExists(UploaderObj obj, NetworkCredential credentials)
        {
            // Reports only whether the make-directory attempt came back with
            // ActionNotTakenFileUnavailable; any other code, Undefined included, gives false.
            return FTPOperation(obj, credentials) == FtpStatusCode.ActionNotTakenFileUnavailable;

        }

        public override void Upload(UploaderObj uObj, NetworkCredential credentials)
        {
            lock (this)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    string removePath = OriginalPath.Replace(RootPath, "");
                    string target=uObj.FTPRemoteHost +
                     (uObj.FTPRemoteInstallDirectory != null?"/" + uObj.FTPRemoteInstallDirectory:"") 
                     + (removePath.Trim() != string.Empty ? "/" + removePath : "");
                    //only create the directory if it is not a root directory
                    if (target != uObj.FTPRemoteHost)
                    {

                        // Called to send the MakeDirectory request; the returned flag is not used,
                        // so an existing remote directory or a failed request does not stop the
                        // children from uploading.
                        DirectoryExists(uObj, credentials);

                        //Give notifications to UI
                        FTPUploadEventArgs uploadArgs = new FTPUploadEventArgs(OriginalPath);
                        // The root, skipped above when no install directory is set, sends no
                        // notification in that case; WorkerWindow leaves it out of its total for
                        // the same reason.
                        progressWatcher.OnFileUploaded(uploadArgs);

                    }
                    // Each child is given this directory's current watcher before uploading.
                    // Subdirectories queue their own work items, so sibling subtrees can proceed
                    // in parallel.
                    foreach (DiskObject obj in objects)
                    {
                        obj.progressWatcher = progressWatcher;
                        obj.Upload(uObj, credentials);
                    }
                });
            }
        }

        public override long GetSize()
        {
            long retVal = 0;
            foreach (DiskObject obj in objects)
            {
                retVal += obj.GetSize();
            }

            return retVal;
        }

        /// <summary>
        /// Each directory adds 1 for itself: an empty directory returns 1, and a directory holding
        /// only that empty directory returns 2.
        /// </summary>
        public override long GetCount()
        {
            long retVal = 0;
            foreach (DiskObject obj in objects)
            {
                retVal+=obj.GetCount();
            }

            return retVal + 1;
        }

        public void addObjects(string originalPath)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(originalPath);
            FileInfo[] fileList = dirInfo.GetFiles();
            DirectoryInfo[] subDirList = dirInfo.GetDirectories();
            foreach (FileInfo fInfo in fileList)
            {
                FileObject file = new FileObject(progressWatcher,fInfo.FullName);
                objects.Add(file);
            }

            foreach (DirectoryInfo dInfo in subDirList)
            {
                DirectoryObject dir = new DirectoryObject(progressWatcher, dInfo.FullName);
                objects.Add(dir);
            }


        }


    }


}
