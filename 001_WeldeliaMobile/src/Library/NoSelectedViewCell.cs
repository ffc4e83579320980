using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	/// <summary>
	/// Keeps the press events of WeldeliaViewCell and adds nothing else.
	/// </summary>
	public class NoSelectedViewCell : WeldeliaViewCell
	{
		public NoSelectedViewCell()
		{
		}
	}
}
