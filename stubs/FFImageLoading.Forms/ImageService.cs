// Stand-in for the FFImageLoading package (not served here): only the members this app calls.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        internal static readonly HttpClient Http = new HttpClient();

        public ImageLoad LoadUrl(string url) => new ImageLoad(new Uri(url));
    }

    public class ImageLoad
    {
        readonly Uri _url;

        internal ImageLoad(Uri url)
        {
            _url = url;
        }

        /// <summary>
        /// Downloads the image without showing it; the bytes are not kept. A failure faults the task.
        /// </summary>
        public async Task DownloadOnly()
        {
            using (var response = await ImageService.Http.GetAsync(_url))
            {
                response.EnsureSuccessStatusCode();
                await response.Content.ReadAsByteArrayAsync();
            }
        }
    }
}
