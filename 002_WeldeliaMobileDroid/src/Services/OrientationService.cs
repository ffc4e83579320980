/*
 * Locks or releases the Android screen orientation for shared Xamarin.Forms code, registered
 * through the assembly Dependency attribute. Each method takes the current Activity from
 * Forms.Context, silently does nothing if that is not an Activity, and writes RequestedOrientation
 * only when it differs.
 */
using Android.App;
using Android.Content.PM;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Droid.Services;

[assembly: Dependency(typeof(OrientationService))]
namespace Weldelia.Mobile.Droid.Services
{
    public class OrientationService:IOrientation
    {
        public void SetLandscape()
        {
            var context = Forms.Context as Activity;
            if (context == null)
                return;

            // Skipping an unchanged value avoids a needless orientation request to the Activity.
            if (context.RequestedOrientation != ScreenOrientation.Landscape)
            {
                context.RequestedOrientation = ScreenOrientation.Landscape;
            }
        }

        public void SetPortrait()
        {
            var context = Forms.Context as Activity;
            if (context == null)
                return;

            if (context.RequestedOrientation != ScreenOrientation.Portrait)
            {
                context.RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public void SetAuto()
        {
            var context = Forms.Context as Activity;
            if (context == null)
                return;

            // Sensor hands orientation back to the device sensor, so the screen rotates freely
            // again.
            if (context.RequestedOrientation != ScreenOrientation.Sensor)
            {
                context.RequestedOrientation = ScreenOrientation.Sensor;
            }
        }
    }
}
