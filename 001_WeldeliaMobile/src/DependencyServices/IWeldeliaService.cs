/*
 * Declares an iOS animation toggle and viewers for an image, a YouTube path and a video path.
 */
namespace Weldelia.Mobile.DependencyServices
{
    public interface IWeldeliaService
    {
        void EnabledAnimationIOS(bool enable);

        void ShowImageView(string foto);
        void ShowYoutubePlayer(string path);
        void ShowVideoPlayer(string path);
    }
}
