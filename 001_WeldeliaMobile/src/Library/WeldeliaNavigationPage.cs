/*
 * A NavigationPage whose constructors only pass through to the base, with or without a root page.
 */
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaNavigationPage : NavigationPage
	{
		public WeldeliaNavigationPage()
			: base()
		{
		    
		}

		public WeldeliaNavigationPage(Page root)
			: base(root)
		{
           
        }
	}
}
