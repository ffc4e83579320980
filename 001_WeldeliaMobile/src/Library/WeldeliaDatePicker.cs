/*
 * A DatePicker carrying FontSize as a plain float, not as a bindable property.
 */
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaDatePicker : DatePicker
	{
		public float FontSize { get; set; }
    }
}
