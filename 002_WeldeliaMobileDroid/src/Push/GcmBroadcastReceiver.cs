/*
 * Receives GCM message, registration and retry broadcasts, only from senders that hold the C2DM
 * SEND permission, and hands them to GcmService. SENDER_IDS holds one id, read from the
 * gcm_defaultSenderId resource when the class is first used.
 */
using Android.Content;
using Gcm.Client;
using Android.App;

namespace Weldelia.Mobile.Droid.Push
{
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "@PACKAGE_NAME@" })]
    public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
    {
        public static string[] SENDER_IDS = new string[] { Application.Context.GetString(Resource.String.gcm_defaultSenderId) };
    }
}
