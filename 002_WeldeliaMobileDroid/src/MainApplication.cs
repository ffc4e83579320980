/*
 * Sets up the Android application object: at startup it installs handlers for unhandled exceptions
 * and registers itself to get activity lifecycle callbacks. Created and resumed activities are
 * stored in CrossCurrentActivity.Current.Activity so plugin code can reach the foreground
 * activity. That reference is cleared only when a MainActivity is destroyed. Registration in
 * OnCreate is paired with unregistration in OnTerminate, and each non-empty handler catches its
 * own exceptions and logs them to the Android log.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Plugin.CurrentActivity;
using System;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Droid
{

    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The runtime uses this handle constructor to create the managed object for the Java-side
        /// application instance.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            try
            {
                this.RegisterActivityLifecycleCallbacks(this);
                AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
                {
                    ErrorHelper.TratarErro(this, "UnhandledExceptionRaiser", args.Exception, false);
                    // Marking the exception handled stops the Android runtime from passing it on,
                    // so the app is not shut down after ErrorHelper reports it.
                    args.Handled = true;
                };
                AppDomain.CurrentDomain.UnhandledException += delegate (object s, UnhandledExceptionEventArgs e)
                {
                    Exception exception = (Exception)e.ExceptionObject;
                    if (exception != null)
                    {
                        // Exceptions whose message is exactly "sqlite3_close_v2" are dropped
                        // without reporting. The match is exact and case-sensitive.
                        if (exception.Message == "sqlite3_close_v2")
                            return;

                        ErrorHelper.TratarErro(this, "UnhandledException", exception, false);
                    }
                };
                Log.Debug("WELDELIA - MainApplication", "OnCreate");
            }
            catch (Exception ex)
            {
                Log.Error("WELDELIA - MainApplication", ex.Message);
            }

        }

        public override void OnTerminate()
        {
            try
            {
                this.UnregisterActivityLifecycleCallbacks(this);
                Log.Debug("WELDELIA - MainApplication", "OnTerminate");
            }
            catch (Exception ex)
            {
                Log.Error("WELDELIA - MainApplication", ex.Message);
            }

            // The base call sits outside the try block, so it still runs if unregistering throws.
            base.OnTerminate();
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            try
            {
                CrossCurrentActivity.Current.Activity = activity;
                Log.Debug("WELDELIA - MainApplication", "OnActivityCreated");
            }
            catch (Exception ex)
            {
                Log.Error("WELDELIA - MainApplication", ex.Message);
            }
        }

        public void OnActivityDestroyed(Activity activity)
        {
            try
            {
                // Destroying any other activity leaves the stored reference in place until the
                // next create or resume replaces it.
                if (activity is MainActivity)
                {
                    CrossCurrentActivity.Current.Activity = null;
                }
                Log.Debug("WELDELIA - MainApplication", string.Format("OnActivityDestroyed: {0}", activity.GetType().Name));
            }
            catch (Exception ex)
            {
                Log.Error("WELDELIA - MainApplication", ex.Message);
            }
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            try
            {
                // Setting it again on resume keeps the reference right when the user returns to an
                // activity that was created earlier.
                CrossCurrentActivity.Current.Activity = activity;
                Log.Debug("WELDELIA - MainApplication", "OnActivityResumed");
            }
            catch (Exception ex)
            {
                Log.Error("WELDELIA - MainApplication", ex.Message);
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
