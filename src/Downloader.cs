using System;
using System.IO;
using System.Linq;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace Dalrero
{
    /// <summary>
    /// Downloads videos into appController.sStorageDir, where AppController's
    /// PathNameForDownloadedFile puts them. A file is named by its file name or by a link that
    /// ends in it; both give the same file.
    /// </summary>
    public class Downloader
    {
        private readonly AppController appController;

        public Downloader(AppController vappController)
        {
            appController = vappController;
        }

        public string LocalFilePath(string sFile)
        {
            return Path.Combine(appController.sStorageDir, Path.GetFileName(sFile));
        }

        /// <summary>
        /// The file is in storage and no longer being written.
        /// </summary>
        public bool IsDownloaded(string sFile)
        {
            return !IsDownloading(sFile) && File.Exists(LocalFilePath(sFile));
        }

        public void InitializeDownload(string sUrl)
        {
            IDownloadFile file = CrossDownloadManager.Current.CreateDownloadFile(sUrl);
            CrossDownloadManager.Current.Start(file);
        }

        public bool IsDownloading(string sFile)
        {
            return GetDownload(sFile) != null;
        }

        /// <summary>
        /// Whole percent written so far; 0 until the size is known.
        /// </summary>
        public int DownloadPercentage(string sFile)
        {
            IDownloadFile file = GetDownload(sFile);
            if (file == null || file.TotalBytesExpected <= 0)
            {
                return 0;
            }
            return (int)(file.TotalBytesWritten * 100 / file.TotalBytesExpected);
        }

        private IDownloadFile GetDownload(string sFile)
        {
            string sName = Path.GetFileName(sFile);
            return CrossDownloadManager.Current.Queue.FirstOrDefault(f =>
                Path.GetFileName(new Uri(f.Url).AbsolutePath) == sName &&
                (f.Status == DownloadFileStatus.INITIALIZED || f.Status == DownloadFileStatus.PENDING ||
                 f.Status == DownloadFileStatus.RUNNING || f.Status == DownloadFileStatus.PAUSED));
        }
    }
}
