/*
 * Abstract base for nodes of a local file tree to be uploaded over FTP. Each node keeps the local
 * path it was built from and a progress watcher, and subclasses supply size, count and upload.
 */
using System.Net;

namespace WordPressUploader.IxneTra.UploaderCore.FTP
{
    public abstract class DiskObject
    {

       

        public string OriginalPath
        {
            get;
            private set;
        }

        public FTPProgressWatcher progressWatcher
        {
            get;
            set;
        }

        

        public static string RootPath
        {
            get;
            set;
        }

        public DiskObject(FTPProgressWatcher progressWatcher, string originalPath)
        {
            OriginalPath = originalPath;
            this.progressWatcher = progressWatcher;
        }

        public abstract long GetSize();
        public abstract long GetCount();
        public abstract void Upload(UploaderObj obj, NetworkCredential credentials);
    }
}
