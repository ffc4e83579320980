/*
 * Builds native views for list cells. For a WeldeliaViewCell it subscribes to LongPressActivated,
 * so raising that event performs a long click on the built Android view. Recycled views are handed
 * to the base untouched and not subscribed again.
 */
using System.Resources;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Weldelia.Mobile.Helpers;
using Java.Lang;
using Object = Java.Lang.Object;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using TextUtils = Android.Text.TextUtils;
using Weldelia.Mobile.Library;
using View = Android.Views.View;

namespace Weldelia.Mobile.Droid.Library
{
    /// <summary>
    /// Lets WeldeliaViewCell raise a native long click on its view.
    /// </summary>
    public class WeldeliaCellRenderer : ViewCellRenderer
    {
        public WeldeliaCellRenderer() : base() { }

        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, global::Android.Content.Context context)
        {
            if (convertView != null)
                return base.GetCellCore(item, convertView, parent, context);

            // The base view is built before the type check, with null passed so that a fresh view
            // is always created.
            View cell = base.GetCellCore(item, null, parent, context);

            try
            {
                WeldeliaViewCell weldelia = item as WeldeliaViewCell;
                // Other cell types get null, even though a base view was created for them.
                if (weldelia == null)
                    return null;

                // The null-conditional call keeps the handler from throwing if the base returned
                // no view.
                weldelia.LongPressActivated += (object sender, System.EventArgs args)
                    => cell?.PerformLongClick();
            }
            catch
            { }
            return cell;
        }
    }
}
