/*
 * Subclasses the AppCompat navigation page renderer without overriding anything, so navigation
 * pages render as the base does. The parameterless constructor only calls the base constructor.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Library;
using AToolbar = Android.Support.V7.Widget.Toolbar;
using Android.Support.V4.App;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaNavigationRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        public WeldeliaNavigationRenderer() : base()
        {
        }
    }
}
