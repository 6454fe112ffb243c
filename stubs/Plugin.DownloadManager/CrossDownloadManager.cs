// Replacement for Xam.Plugins.DownloadManager (Plugin.DownloadManager), which the registry does
// not serve. Downloads run for real with HttpClient, one task each, into the path that
// PathNameForDownloadedFile gives; the queue holds the files until they end, as the plugin's does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        CANCELED,
        FAILED
    }

    public interface IDownloadFile
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
        float TotalBytesExpected { get; }
        float TotalBytesWritten { get; }
    }

    public interface IDownloadManager
    {
        IEnumerable<IDownloadFile> Queue { get; }
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new HttpDownloadManager();
    }

    class DownloadFile : IDownloadFile
    {
        public string Url { get; set; }
        public DownloadFileStatus Status { get; set; }
        public float TotalBytesExpected { get; set; }
        public float TotalBytesWritten { get; set; }
    }

    class HttpDownloadManager : IDownloadManager
    {
        static readonly HttpClient Client = new HttpClient();
        readonly List<IDownloadFile> queue = new List<IDownloadFile>();

        public IEnumerable<IDownloadFile> Queue
        {
            get
            {
                lock (queue)
                    return queue.ToList();
            }
        }

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFile { Url = url, Status = DownloadFileStatus.INITIALIZED };
        }

        public void Start(IDownloadFile file)
        {
            var download = (DownloadFile)file;
            download.Status = DownloadFileStatus.PENDING;
            lock (queue)
                queue.Add(download);
            Task.Run(() => Download(download));
        }

        async Task Download(DownloadFile file)
        {
            string path = PathNameForDownloadedFile(file);
            try
            {
                using (var response = await Client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    file.TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
                    file.Status = DownloadFileStatus.RUNNING;
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            file.TotalBytesWritten += read;
                        }
                    }
                }
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception)
            {
                file.Status = DownloadFileStatus.FAILED;
                File.Delete(path);
            }
            lock (queue)
                queue.Remove(file);
        }
    }
}
