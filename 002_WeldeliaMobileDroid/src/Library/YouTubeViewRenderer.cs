/*
 * Displays a YoutubeView by starting a separate YouTubePlayerActivity and passing it the element's
 * YouTube ID as the "youtubeID" intent extra. This happens only when the renderer is first given
 * an element. The class also implements the player initialized listener, and on success it cues
 * that same ID.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.OS;
using Android.Webkit;
using Google.YouTube.Player;
using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Droid.Library
{
    using global::Android.Runtime;

    public class YouTubeViewRenderer : ViewRenderer<YoutubeView, Android.Widget.RelativeLayout>, IYouTubePlayerOnInitializedListener
    {
        protected override void OnElementPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var videoView = Element;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<YoutubeView> e)
        {
            base.OnElementChanged(e);

            // Launches only on first attachment, so swapping or clearing the element does not
            // start the activity again.
            if (e.OldElement != null || Element == null)
                return;

            var activity = Context as Activity;
            var intent = new Intent(activity, typeof(YouTubePlayerActivity));
            intent.PutExtra("youtubeID", Element.YouTubeID);
            activity.StartActivity(intent);
        }

        public void Show(string youtubeID)
        {
        }

        private void webViewOnClick(object sender, EventArgs eventArgs)
        {
        }

        public void OnInitializationFailure(IYouTubePlayerProvider p0, YouTubeInitializationResult p1)
        {
        }

        public void OnInitializationSuccess(IYouTubePlayerProvider p0, IYouTubePlayer p1, bool p2)
        {
            // CueVideo loads the video without starting playback.
            p1.CueVideo(Element.YouTubeID);
        }
    }
}
