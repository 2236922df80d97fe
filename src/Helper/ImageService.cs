using System.Net.Http;
using System.Threading.Tasks;

namespace DraveRen.Helper
{
    public static class ImageService
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The bytes at url, read over HTTP(S).
        /// </summary>
        public static Task<byte[]> DownloadImage(string url) => client.GetByteArrayAsync(url);
    }
}
