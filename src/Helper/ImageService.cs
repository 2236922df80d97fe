// PLACEHOLDER: replaced by the real class.
using System.Threading.Tasks;

namespace DraveRen.Helper
{
    public static class ImageService
    {
        public static Task<byte[]> DownloadImage(string url) => Task.FromResult(new byte[0]);
    }
}
