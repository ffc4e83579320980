/*
 * A Picker carrying FontSize as a plain float, not as a bindable property.
 */
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaPicker : Picker
	{
		public float FontSize { get; set; }		
    }
}
