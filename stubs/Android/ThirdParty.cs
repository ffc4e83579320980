// Stand-in for the Android halves of the third-party libraries (Gcm.Client, YouTube player, PhotoView, ImageCircle, Plugin.CurrentActivity, Plugin.Permissions, Syncfusion renderers, XLabs Android classes) and for the Facebook C# SDK, on the stand-in phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Widget;
using StandIn;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Gcm.Client
{
    public static class GcmClient
    {
        /// <summary>The phone always has push messaging.</summary>
        public static void CheckDevice(Context context)
        {
        }

        /// <summary>
        /// Checks nothing in this stub, unlike Gcm.Client, which throws when the manifest lacks the
        /// permissions or the receiver that push messaging needs.
        /// </summary>
        public static void CheckManifest(Context context)
        {
        }

        /// <summary>
        /// Records the request. The answer comes later, as on a device: an intent with action
        /// "com.google.android.c2dm.intent.REGISTRATION" and extra "registration_id" sent to the
        /// GcmServiceBase (see its OnStartCommand).
        /// </summary>
        public static void Register(Context context, params string[] senderIds)
        {
            Phone.Record("gcm register: senders=" + string.Join(",", senderIds ?? new string[0]));
        }
    }

    /// <summary>
    /// Receives push intents: "com.google.android.c2dm.intent.RECEIVE" goes to OnMessage;
    /// "...REGISTRATION" goes to OnRegistered (extra "registration_id"), OnUnRegistered (extra
    /// "unregistered") or OnError (extra "error").
    /// </summary>
    public abstract class GcmServiceBase : IntentService
    {
        public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";

        public const string ActionRegistration = "com.google.android.c2dm.intent.REGISTRATION";

        protected GcmServiceBase(params string[] senderIds) : base("GCMIntentService")
        {
            SenderIds = senderIds ?? new string[0];
        }

        public string[] SenderIds { get; }

        protected abstract void OnMessage(Context context, Intent intent);

        protected abstract void OnError(Context context, string errorId);

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected override void OnHandleIntent(Intent intent)
        {
            switch (intent?.Action)
            {
                case ActionReceive:
                    OnMessage(this, intent);
                    break;
                case ActionRegistration:
                    var error = intent.GetStringExtra("error");
                    var unregistered = intent.GetStringExtra("unregistered");
                    var registrationId = intent.GetStringExtra("registration_id");
                    if (error != null)
                        OnError(this, error);
                    else if (unregistered != null)
                        OnUnRegistered(this, unregistered);
                    else if (registrationId != null)
                        OnRegistered(this, registrationId);
                    break;
            }
        }
    }

    /// <summary>Hands each push intent to the service TService through Context.StartService.</summary>
    public class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var service = new Intent(intent).SetClass(context, typeof(TService));
            context.StartService(service);
        }
    }
}

namespace Google.YouTube.Player
{
    public interface IYouTubePlayer : IJavaObject
    {
        void CueVideo(string videoId);
    }

    public interface IYouTubePlayerProvider : IJavaObject
    {
        void Initialize(string developerKey, IYouTubePlayerOnInitializedListener listener);
    }

    public interface IYouTubePlayerOnInitializedListener : IJavaObject
    {
        void OnInitializationFailure(IYouTubePlayerProvider provider, YouTubeInitializationResult errorReason);

        void OnInitializationSuccess(IYouTubePlayerProvider provider, IYouTubePlayer player, bool wasRestored);
    }

    public sealed class YouTubeInitializationResult : Java.Lang.Object
    {
        private readonly string _name;

        private YouTubeInitializationResult(string name)
        {
            _name = name;
        }

        public static YouTubeInitializationResult ServiceMissing { get; } = new YouTubeInitializationResult("SERVICE_MISSING");

        public override string ToString() => _name;
    }

    public class YouTubeBaseActivity : Activity
    {
    }

    /// <summary>Initializes at once with a player that records the videos it is asked to cue.</summary>
    public class YouTubePlayerView : AViewGroup, IYouTubePlayerProvider
    {
        public YouTubePlayerView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The developer key is never checked here, and success is reported during this call. The
        /// YouTube player library instead connects to the YouTube app first and reports the result
        /// later, as a failure when that app is missing.
        /// </summary>
        public void Initialize(string developerKey, IYouTubePlayerOnInitializedListener listener)
        {
            listener?.OnInitializationSuccess(this, new Player(), false);
        }

        private sealed class Player : Java.Lang.Object, IYouTubePlayer
        {
            public void CueVideo(string videoId)
            {
                Phone.Record("youtube cue: " + videoId);
            }
        }
    }
}

namespace UK.CO.Senab.Photoview
{
    /// <summary>Pinch-zoom for an image view; there are no touches here, so PhotoTap is never raised.</summary>
    public class PhotoViewAttacher : Java.Lang.Object
    {
        public PhotoViewAttacher(ImageView imageView) : this(imageView, true)
        {
        }

        /// <summary>
        /// zoomable is ignored in this stub, unlike PhotoView, where false turns zooming off.
        /// </summary>
        public PhotoViewAttacher(ImageView imageView, bool zoomable)
        {
            ImageView = imageView;
        }

        internal ImageView ImageView { get; }

        public event EventHandler<PhotoTapEventArgs> PhotoTap;

        /// <summary>
        /// Does nothing in this stub, while in PhotoView it recomputes the zoom and position after
        /// the image changes.
        /// </summary>
        public void Update()
        {
        }

        public class PhotoTapEventArgs : EventArgs
        {
            public PhotoTapEventArgs(AView view, float x, float y)
            {
                View = view;
                X = x;
                Y = y;
            }

            public AView View { get; }

            public float X { get; }

            public float Y { get; }
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }
    }
}

namespace Plugin.Permissions
{
    /// <summary>The phone grants every permission up front, so no request is ever waiting for a result.</summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Syncfusion.SfSchedule.Android
{
    public class SfSchedule : global::Android.Views.ViewGroup
    {
        public SfSchedule(global::Android.Content.Context context) : base(context)
        {
        }

        public global::Java.Util.Locale Locale { get; set; }
    }
}

namespace Syncfusion.SfSchedule.XForms
{
    public class SfScheduleRenderer : ViewRenderer<SfSchedule, global::Syncfusion.SfSchedule.Android.SfSchedule>
    {
        public SfScheduleRenderer()
        {
        }
    }
}

namespace Syncfusion.SfNumericUpDown.XForms.Droid
{
    public class SfNumericUpDownRenderer
    {
        public SfNumericUpDownRenderer()
        {
        }
    }
}

namespace XLabs.Forms
{
    using XLabs.Platform.Mvvm;

    /// <summary>The XLabs app object for the Forms activity; its events are never raised.</summary>
    public class XFormsAppDroid : IXFormsApp<FormsAppCompatActivity>
    {
        public FormsAppCompatActivity AppContext { get; set; }

        public event EventHandler Closing;

        public event EventHandler<EventArgs> Error;

        public event EventHandler Initialize;

        public event EventHandler Resumed;

        public event EventHandler Rotation;

        public event EventHandler Startup;

        public event EventHandler Suspended;
    }
}

namespace XLabs.Platform.Device
{
    /// <summary>The stand-in phone; Id, Name and Manufacturer can be changed by the phone program.</summary>
    public class AndroidDevice : IDevice
    {
        private static readonly AndroidDevice Instance = new AndroidDevice();

        private AndroidDevice()
        {
        }

        public static IDevice CurrentDevice => Instance;

        public string Id { get; set; } = "standin-phone-1";

        public string Name { get; set; } = "StandIn Phone";

        public string Manufacturer { get; set; } = "StandIn";

        public IDisplay Display { get; } = new PhoneDisplay();

        private sealed class PhoneDisplay : IDisplay
        {
            /// <summary>
            /// Fixed in this stub, unlike XLabs on Android, which reads the scale from the device's
            /// display metrics.
            /// </summary>
            public double Scale => 2.0;
        }
    }
}

namespace XLabs.Platform.Services
{
    public class TextToSpeechService : ITextToSpeechService
    {
    }
}

namespace XLabs.Platform.Services.Email
{
    /// <summary>Drafts go to the phone's record (StandIn.Phone.Log).</summary>
    public class EmailService : IEmailService
    {
        public bool CanSend => true;

        public void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments = null)
        {
            var files = attachments == null ? string.Empty : " attachments=" + string.Join(",", attachments);
            Phone.Record($"email draft: to={to} subject={subject} html={html} body={body}{files}");
        }
    }
}

namespace XLabs.Platform.Services.Media
{
    public class MediaPicker : IMediaPicker
    {
    }
}

namespace Facebook
{
    public class FacebookOAuthResult
    {
        internal FacebookOAuthResult(IDictionary<string, string> values)
        {
            values.TryGetValue("access_token", out var token);
            values.TryGetValue("error", out var error);
            values.TryGetValue("error_description", out var description);
            AccessToken = token;
            Error = error;
            ErrorDescription = description;
        }

        public string AccessToken { get; }

        public string Error { get; }

        public string ErrorDescription { get; }

        public bool IsSuccess => string.IsNullOrEmpty(Error) && !string.IsNullOrEmpty(AccessToken);
    }

    public class FacebookMediaObject
    {
        private byte[] _value;

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public FacebookMediaObject SetValue(byte[] value)
        {
            _value = value;
            return this;
        }
    }

    /// <summary>
    /// The Facebook sign-in service is not rebuilt here: login URLs are built and parsed, but every
    /// Graph API call fails with a WebException, as it would with no network.
    /// </summary>
    public class FacebookClient
    {
        public FacebookClient()
        {
        }

        public FacebookClient(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; set; }

        /// <summary>The OAuth dialog address with the given parameters (a dictionary or an object's properties).</summary>
        public virtual Uri GetLoginUrl(object parameters)
        {
            var query = string.Join("&", ToPairs(parameters).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)));
            return new Uri("https://www.facebook.com/dialog/oauth" + (query.Length == 0 ? string.Empty : "?" + query));
        }

        /// <summary>True when the address carries an OAuth answer (access_token or error in its fragment or query).</summary>
        public virtual bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult facebookOAuthResult)
        {
            facebookOAuthResult = null;
            if (url == null)
                return false;
            var values = new Dictionary<string, string>();
            foreach (var part in new[] { url.Query.TrimStart('?'), url.Fragment.TrimStart('#') })
            {
                foreach (var pair in part.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var equals = pair.IndexOf('=');
                    var key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                    values[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                }
            }
            if (!values.ContainsKey("access_token") && !values.ContainsKey("error"))
                return false;
            facebookOAuthResult = new FacebookOAuthResult(values);
            return true;
        }

        public virtual Task<object> GetTaskAsync(string path)
        {
            return Unreachable(path);
        }

        public virtual Task<object> PostTaskAsync(string path, object parameters)
        {
            return Unreachable(path);
        }

        private static Task<object> Unreachable(string path)
        {
            return Task.FromException<object>(new WebException("graph.facebook.com cannot be reached from the stand-in phone (" + path + ")", WebExceptionStatus.NameResolutionFailure));
        }

        private static IEnumerable<KeyValuePair<string, object>> ToPairs(object parameters)
        {
            switch (parameters)
            {
                case null:
                    return Enumerable.Empty<KeyValuePair<string, object>>();
                case IDictionary<string, object> dictionary:
                    return dictionary;
                case IDictionary map:
                    return map.Keys.Cast<object>().Select(k => new KeyValuePair<string, object>(Convert.ToString(k), map[k]));
                default:
                    return parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetIndexParameters().Length == 0)
                        .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(parameters)));
            }
        }
    }
}
