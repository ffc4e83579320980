using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	/// <summary>
	/// Button whose renderer draws no border or background.
	/// </summary>
	public class ButtonNoBorder : Button
	{
	}
}
