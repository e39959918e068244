using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using static LearnAzure204.DAL.MainRepository;

namespace LearnAzure204.Services
{
    /// <summary>
    /// Keeps downloaded texts, audio and images in a folder of the app data, one CacheFiles row
    /// per URL. A row whose file is still there is reused; otherwise the URL is downloaded again.
    /// </summary>
    public class CacheEngine
    {
        public static CacheEngine Instance { get; } = new CacheEngine();

        private readonly HttpClient _http = new HttpClient();
        private static string Folder => Path.Combine(FileSystem.AppDataDirectory, "cache");

        public string GetMdText(string url)
        {
            return File.ReadAllText(GetFile(url, LocalCacheFile.Text).file_path);
        }

        /// <summary>
        /// The local file when the audio is downloaded; otherwise the URL, to play remotely.
        /// </summary>
        public string GetAudio(string url, bool isDownloaded)
        {
            return isDownloaded ? GetFile(url, LocalCacheFile.Audio).file_path : url;
        }

        public string GetImage(string url)
        {
            return GetFile(url, LocalCacheFile.Image).file_path;
        }

        /// <summary>
        /// Null when the URL is not cached and forceDownload is false.
        /// </summary>
        public LocalCacheFile MarkAsDownloadedByUser(string url, bool forceDownload = false)
        {
            var file = forceDownload ? GetFile(url, null) : CacheFiles.FirstOrDefault(f => f.url == url);
            if (file == null)
                return null;

            file.is_downloaded_by_user = true;
            _DB.Update(file);
            return file;
        }

        /// <summary>
        /// Deletes the file; the row stays, so DeleteRelatedContent can still find what belongs
        /// to it.
        /// </summary>
        public void DeletedByUser(string url)
        {
            var file = CacheFiles.FirstOrDefault(f => f.url == url);
            if (file == null)
                return;

            File.Delete(file.file_path);
            file.is_downloaded_by_user = false;
            _DB.Update(file);
        }

        /// <summary>
        /// Deletes the files and rows related to the URL's row.
        /// </summary>
        public void DeleteRelatedContent(string url)
        {
            var file = CacheFiles.FirstOrDefault(f => f.url == url);
            if (file == null)
                return;

            var id = file.id;
            foreach (var related in CacheFiles.Where(f => f.related_content_id == id).ToList())
            {
                File.Delete(related.file_path);
                _DB.Delete(related);
            }
        }

        private LocalCacheFile GetFile(string url, string type)
        {
            var file = CacheFiles.FirstOrDefault(f => f.url == url);
            if (file != null && File.Exists(file.file_path))
                return file;

            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + Path.GetExtension(new Uri(url).AbsolutePath));
            File.WriteAllBytes(path, _http.GetByteArrayAsync(url).GetAwaiter().GetResult());

            if (file == null)
            {
                file = new LocalCacheFile { url = url, type = type, file_path = path };
                _DB.Insert(file);
            }
            else
            {
                file.file_path = path;
                _DB.Update(file);
            }
            return file;
        }
    }
}
