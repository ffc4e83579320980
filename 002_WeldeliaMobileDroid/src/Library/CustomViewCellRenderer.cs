/*
 * Builds native views for list cells so that raising a NoSelectedViewCell's LongPressActivated
 * event performs a native long click on its Android view. It also makes the hosting ListView's
 * selector and cache color hint transparent.
 */
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Views;
using Android.Widget;
using Weldelia.Mobile.Library;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;

namespace Weldelia.Mobile.Droid.Library
{
    public class CustomViewCellRenderer : ViewCellRenderer
    {
        public CustomViewCellRenderer()
        {
        }

        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            // A recycled convertView goes straight to the base, with no new subscription and no
            // change to the list.
            if (convertView != null)
                return base.GetCellCore(item, convertView, parent, context);

            if (parent is ListView)
            {
                ((ListView)parent).SetSelector(Android.Resource.Color.Transparent);
                ((ListView)parent).CacheColorHint = Android.Graphics.Color.Transparent;
            }

            var noSelectedViewCell = item as NoSelectedViewCell;

            // Cells of any other type get null in place of a view.
            if (noSelectedViewCell == null)
                return null;
            
            View cell = base.GetCellCore(item, convertView, parent, context);
            // The lambda captures this particular view, so each event targets the view built here.
            noSelectedViewCell.LongPressActivated += (sender, args) => cell.PerformLongClick();


            return cell;
        }
    }
}
