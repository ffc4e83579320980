using Android.App;
using Android.Views;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Droid.Services;

[assembly: Dependency(typeof(StatusBarService))]
namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Android implementation of IStatusBar: the activity's window goes full screen to hide the
    /// status bar.
    /// </summary>
    public class StatusBarService : IStatusBar
    {
        public void HideStatusBar()
        {
            (Forms.Context as Activity)?.Window.AddFlags(WindowManagerFlags.Fullscreen);
        }

        public void ShowStatusBar()
        {
            (Forms.Context as Activity)?.Window.SetFlags(0, WindowManagerFlags.Fullscreen);
        }
    }
}
