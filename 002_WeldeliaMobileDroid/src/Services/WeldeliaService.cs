/*
 * Opens full-screen Android activities for YouTube videos, other videos and photos. Each item is
 * passed as a string intent extra, and the activity is started from the current Forms activity.
 * CrossCurrentActivity's current activity is cleared before each start. The iOS animation switch
 * does nothing here.
 */
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Android.Content;
using System.Text.RegularExpressions;
using Weldelia.Mobile.DependencyServices;

namespace Weldelia.Mobile.Droid.Services
{
    [Preserve(AllMembers = true)]
    public class WeldeliaService : IWeldeliaService
    {
        public void EnabledAnimationIOS(bool enable) { }

        public void ShowYoutubePlayer(string path)
        {
            var activity = Xamarin.Forms.Forms.Context as Android.App.Activity;

            var intent = new Intent(activity, typeof(YouTubePlayerActivity));
            // The extra holds the parsed id, which is null when the URL does not match the
            // pattern.
            intent.PutExtra("youtubeID", GetYoutubeID(path));

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = null;

            activity.StartActivity(intent);
        }

        public void ShowVideoPlayer(string video)
        {
            var activity = Xamarin.Forms.Forms.Context as Android.App.Activity;

            var intent = new Intent(activity, typeof(ExibirVideoActivity));
            intent.PutExtra("video", video);

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = null;

            activity.StartActivity(intent);
        }

        public void ShowImageView(string foto)
        {
            var activity = Xamarin.Forms.Forms.Context as Android.App.Activity;

            var intent = new Intent(activity, typeof(ExibirFotoActivity));
            intent.PutExtra("foto", foto);

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = null;

            activity.StartActivity(intent);
        }

        public static string GetYoutubeID(string url)
        {
            // Group 1 captures the id after youtu.be/, after v/ or v= on youtube.com, or after the
            // last path slash. For example, youtu.be/abc123 and youtube.com/watch?v=abc123 both
            // give abc123.
            string pattern = @"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)";
            Match match = new Regex(pattern).Match(url);

            if (!match.Success)
            {
                return null;
            }

            return match.Groups[1].Value;
        }
    }
}
