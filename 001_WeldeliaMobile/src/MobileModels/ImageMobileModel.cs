/*
 * Carries an image's path, raw bytes, height, width and size as plain settable properties with no
 * logic of their own.
 */
namespace Weldelia.Mobile.MobileModels
{
    public class ImageMobileModel
    {
        public string Path { get; set; }
        public byte[] Bytes { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public long Size { get; set; }
    }
}
