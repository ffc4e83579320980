/*
 * A BoxView that fills and expands both ways, holding a tap command and an image source string as
 * plain properties.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class ImageScrollView : BoxView
	{
		public ImageScrollView()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
		}

		public ICommand Tappad { get; set; }

		public string ImageSource { get; set; }
	}
}
