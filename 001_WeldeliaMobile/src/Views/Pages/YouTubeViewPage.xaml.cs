/*
 * Shows a YouTube video for a bound page item. When the binding context becomes a PageItem, its
 * Codigo is used as an attachment id, the attachment's path is parsed for a video id, and a
 * YoutubeView replaces the contents of PnlPrincipal. Appearing hides the status bar and allows any
 * orientation, and the back button handler restores both before going back.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.Views.Pages
{
	public partial class YouTubeViewPage : ContentPage
    {
        public YouTubeViewPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                if (BindingContext is Base.PageItem)
                {
                    // Convert.ToInt64 throws if Codigo is not numeric, and the catch below passes
                    // that error to ErrorHelper.
                    this.PopularTela(Convert.ToInt64((BindingContext as Base.PageItem).Codigo));
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", e, false);
            }
        }

		protected override void OnAppearing()
		{
            base.OnAppearing();
            DependencyService.Get<IStatusBar>().HideStatusBar();
            DependencyService.Get<IOrientation>().SetAuto();
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            DependencyService.Get<IStatusBar>().ShowStatusBar();
            DependencyService.Get<IOrientation>().SetPortrait();
            this.OnBackButtonPressed();
        }

        private void PopularTela(long id)
        {
            try
            {
                using (PublicacaoMobileService pmServ = new PublicacaoMobileService(App.UnitOfWork))
                {
                    AnexoMobileService anxServ = new AnexoMobileService(App.UnitOfWork);
                    // A null path makes Regex.Match throw, which PopularTela's own catch reports.
                    var youtubeId = GetYoutubeID(anxServ.ObterAnexo(id).Path);

                    // With no recognizable YouTube link, the panel keeps whatever it already held.
                    if (!string.IsNullOrEmpty(youtubeId))
                    {
                        YoutubeView video = new YoutubeView();
                        video.YouTubeID = youtubeId;
                        // The loading indicator hides once the player reports it has loaded, and
                        // Barra is hidden while playing and shown again on pause or stop.
                        video.LoadComplete = new Command(() => {
                            ProgLoad.IsVisible = false;
                        });

                        video.Play = new Command(() => {
                            Barra.IsVisible = false;
                        });

                        video.PauseOrStop = new Command(() => {
                            Barra.IsVisible = true;
                        });

                        // Clearing first keeps a second binding from stacking a second player.
                        PnlPrincipal.Children.Clear();
                        PnlPrincipal.Children.Add(video);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "PopularTela", e, false);
            }
        }

        public static string GetYoutubeID(string url)
        {
            // For "youtube.com/watch?v=abc&t=5", ".*v=" consumes "watch?v=" and group 1 stops
            // before "&", giving "abc". For "youtu.be/abc", group 1 is "abc".
            var regex = new Regex(@"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)");
            var match = regex.Match(url);
            if (!match.Success) return null;
            return match.Groups[1].Value;
        }
    }
}
