/*
 * A ContentPage carrying a public CancelsTouchesInView flag that defaults to true.
 */
using Xamarin.Forms;
namespace Weldelia.Mobile.Library
{
	public class KeyboardResizingAwareContentPage : ContentPage
	{
		public bool CancelsTouchesInView = true;
	}
}
