/*
 * An Entry subclass with an empty constructor and no members of its own.
 */
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaBlackEntry : Entry
	{
		public WeldeliaBlackEntry()
		{

		}
	}
}
