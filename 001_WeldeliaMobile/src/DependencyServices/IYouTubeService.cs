/*
 * Declares a URL check plus title, id and thumbnail lookups by URL.
 */
namespace Weldelia.Mobile.DependencyServices
{
    public interface IYouTubeService
    {
        bool CheckUrl(string url);
        string GetTitle(string url);
        string GetIdVideo(string url);
        string GetThumbnailUrl(string url);
    }
}
