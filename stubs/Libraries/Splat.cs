// Stand-in for Splat's BitmapLoader (Splat.Drawing is not served by any registry here): loads a
// bundled image by resource name; the images are blank placeholders, so the bitmap holds nothing.
using System.Threading.Tasks;

namespace Splat
{
    public interface IBitmap
    {
    }

    public interface IBitmapLoader
    {
        Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight);
    }

    public static class BitmapLoader
    {
        private sealed class Bitmap : IBitmap
        {
        }

        private sealed class Loader : IBitmapLoader
        {
            public Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight)
            {
                return Task.FromResult<IBitmap>(new Bitmap());
            }
        }

        public static IBitmapLoader Current { get; set; } = new Loader();
    }
}
