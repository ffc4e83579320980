/*
 * Hosts a YouTubePlayerView in a full-screen portrait activity and starts its initialization with
 * an API key. When the player is ready, it cues the video whose id comes from the "youtubeID"
 * intent extra. On destroy it asks OrientationService to switch back to portrait.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Google.YouTube.Player;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using Debug = System.Diagnostics.Debug;

namespace Weldelia.Mobile.Droid
{
    [Activity(Label = "NWO"
        , Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen"
        , Icon = "@drawable/icone"
        , ScreenOrientation = ScreenOrientation.Portrait
        , ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class YouTubePlayerActivity : global::Google.YouTube.Player.YouTubeBaseActivity,
        IYouTubePlayerOnInitializedListener
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window.AddFlags(WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.YouTubePlayer);
            var youTubePlayerView = FindViewById<YouTubePlayerView>(Resource.Id.youtubeView);
            const string youTubeKey = "YOUR_YOUTUBE_API_KEY";
            youTubePlayerView.Initialize(youTubeKey, this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Runs as the activity closes, so portrait orientation is requested once more on the
            // way out.
            new OrientationService().SetPortrait();
        }



        /// <summary>
        /// Because the attribute lists Orientation and ScreenSize in ConfigurationChanges, these
        /// changes arrive here instead of recreating the activity and restarting the player.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        public void OnInitializationFailure(IYouTubePlayerProvider p0, YouTubeInitializationResult p1)
        {

        }

        /// <summary>
        /// CueVideo loads the video without playing it. When the player was restored it keeps its
        /// own state, so nothing is cued again.
        /// </summary>
        public void OnInitializationSuccess(IYouTubePlayerProvider p0, IYouTubePlayer p1, bool wasRestored)
        {
            if (!wasRestored)
            {
                p1.CueVideo(Intent.Extras.GetString("youtubeID"));
            }
        }
    }
}
