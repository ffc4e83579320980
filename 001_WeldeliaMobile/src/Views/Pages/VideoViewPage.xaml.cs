using System;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Full screen video page that only the iOS branches open; on Android, ShowVideoPlayer plays
    /// the video in ExibirVideoActivity.
    /// </summary>
    public partial class VideoViewPage : ContentPage
    {
        public VideoViewPage()
        {
            InitializeComponent();
        }

        private async void VoltarClicked(object sender, EventArgs e)
        {
            // The page is always pushed modally by its callers.
            await Navigation.PopModalAsync();
        }
    }
}
