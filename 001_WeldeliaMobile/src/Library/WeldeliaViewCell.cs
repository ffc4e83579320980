/*
 * A ViewCell that re-raises long and single presses as its own events, with itself as sender; the
 * Handle methods take no arguments.
 */
using System;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaViewCell : ViewCell
	{
		public event EventHandler LongPressActivated;

		public void HandleLongPress()
		{
			LongPressActivated?.Invoke(this, new EventArgs());
			
		}

		public event EventHandler SinglePressActivated;

		public void HandleSinglePress()
		{
			SinglePressActivated?.Invoke(this, new EventArgs());
		}
	}
}
