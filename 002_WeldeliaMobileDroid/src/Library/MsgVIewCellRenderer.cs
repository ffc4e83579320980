/*
 * Builds native views for list cells so that a MsgViewCell's LongPressActivated event performs a
 * native long click on its Android view. It also clears the hosting ListView's selector and cache
 * color hint.
 */
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Views.ViewContent;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;

namespace Weldelia.Mobile.Droid.Library
{
    public class MsgVIewCellRenderer : ViewCellRenderer
    {
        public MsgVIewCellRenderer() : base() { }

        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, global::Android.Content.Context context)
        {
            // Recycled views go to the base unchanged, so each view subscribes only when it is
            // first built.
            if (convertView != null)
                return base.GetCellCore(item, convertView, parent, context);
            View cell = base.GetCellCore(item, null, parent, context);

            // Any exception while wiring is swallowed, and the already built cell is still
            // returned.
            try
            {
                if (parent is ListView)
                {
                    ((ListView)parent).SetSelector(Android.Resource.Color.Transparent);
                    ((ListView)parent).CacheColorHint = Android.Graphics.Color.Transparent;
                }

                var msg = item as MsgViewCell;
                // The base view already exists here, yet items that are not a MsgViewCell still
                // get null.
                if (msg == null)
                    return null;

                msg.LongPressActivated += (sender, args) => cell?.PerformLongClick();
            }
            catch
            { }
            return cell;
        }
    }
}
