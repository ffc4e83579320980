/*
 * A StackLayout that re-raises long and single presses as its own events, with itself as sender.
 * The Handle methods match the event-handler signature.
 */
using System;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class StackLayoutLongClick : StackLayout
	{
		public event EventHandler LongPressActivated;

		public void HandleLongPress(object sender, EventArgs e)
		{
			LongPressActivated?.Invoke(this, new EventArgs());
		}

		public event EventHandler SinglePressActivated;

		public void HandleSinglePress(object sender, EventArgs e)
		{
			SinglePressActivated?.Invoke(this, new EventArgs());
		}
	}
}
