// Stand-in for Splat's BitmapLoader (Splat.Drawing is not served by any registry here): loads a
// bundled image by resource name, here the name alone since the images are blank placeholders.
using System.Threading.Tasks;

namespace Splat
{
    public interface IBitmap
    {
        string Name { get; }
    }

    public interface IBitmapLoader
    {
        Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight);
    }

    public static class BitmapLoader
    {
        private sealed class Bitmap : IBitmap
        {
            public string Name { get; set; }
        }

        private sealed class Loader : IBitmapLoader
        {
            public Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight)
            {
                return Task.FromResult<IBitmap>(new Bitmap { Name = source });
            }
        }

        public static IBitmapLoader Current { get; set; } = new Loader();
    }
}
