/*
 * Declares image opening, resizing and video-frame extraction, each giving back an
 * ImageMobileModel.
 */
using System.Threading.Tasks;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.DependencyServices
{
    public interface IImageService
    {
        /// <summary>
        /// Omitted limits default to 0. Height comes before width here, the reverse of ResizeImage.
        /// </summary>
        ImageMobileModel OpenImage(string path, int maxHeight = default(int), int maxWidth = default(int));

        void ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight);

        ImageMobileModel ResizeImage(byte[] sourceFile, float maxWidth, float maxHeight);

        Task<ImageMobileModel> GetImageFromVideo(string path);
    }
}
