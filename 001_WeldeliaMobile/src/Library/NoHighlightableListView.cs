/*
 * A ListView that sets SelectedItem back to null after each item tap, so tapped rows do not stay
 * selected. Both constructors attach the same handler, and errors go to ErrorHelper.TratarErro.
 */
using System;
using Weldelia.Mobile.Helpers;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class NoHighlightableListView : ListView
	{
		public NoHighlightableListView()
		{
			ItemTapped += (sender, e) =>
			{
				try
				{
					// A tap that carries no item is ignored.
					if (e.Item == null) return;
					((ListView)sender).SelectedItem = null; 
				}
				catch (Exception ex)
				{
					ErrorHelper.TratarErro(this, "ItemTapped", ex);
				}
			};
		}

		public NoHighlightableListView(ListViewCachingStrategy cachingStrategy)
			: base(cachingStrategy)
		{
			ItemTapped += (sender, e) =>
			 {
				 try
				 {
					 if (e.Item == null) return;
					 ((ListView)sender).SelectedItem = null;
				 }
				 catch (Exception ex)
				 {
					 ErrorHelper.TratarErro(this, "ItemTapped", ex);
				 }
			 };
		}
	}
}
