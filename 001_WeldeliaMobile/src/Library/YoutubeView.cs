/*
 * A BoxView that fills its parent and holds a YouTube video id, plus commands for play, pause or
 * stop and load completion.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class YoutubeView : BoxView
	{
		public YoutubeView()
		{
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
		}

		public ICommand Play { get; set; }

		public ICommand PauseOrStop { get; set; }

		public ICommand LoadComplete { get; set; }

		public string YouTubeID { get; set; }
	}
}
