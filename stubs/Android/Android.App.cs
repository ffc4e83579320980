// Stand-in for the Android host: Android.App (application, activities, services, alarms, notifications, pending intents) and AndroidHost, the hooks through which the phone program runs the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    /// <summary>
    /// Not part of Android: what the phone program sets and calls. It holds the installed package's
    /// values, the hooks through which the app leaves its process (each one's default records the
    /// request with StandIn.Phone.Record), the pending alarms, and the calls that drive an activity
    /// through its lifecycle as the system would.
    /// </summary>
    public static class AndroidHost
    {
        public static string PackageName = "com.yatapp.weldelia";

        public static string VersionName = "1.0";

        public static int VersionCode = 1;

        /// <summary>The app's string resources by id (for Context.GetString).</summary>
        public static readonly Dictionary<int, string> Strings = new Dictionary<int, string>();

        /// <summary>The app's generated Resource class, whose nested classes (Drawable, Id, Layout, ...) hold its resource ids.</summary>
        public static Type ResourceClass;

        public static Action<Context, Intent> StartActivity = (context, intent) => Phone.Record("startActivity: " + intent);

        public static Action<Context, Intent> StartService = (context, intent) => Phone.Record("startService: " + intent);

        public static Action<Context, Intent> SendBroadcast = (context, intent) => Phone.Record("sendBroadcast: " + intent);

        public static Action<Activity> Finish = activity => Phone.Record("finish: " + activity.GetType().FullName);

        /// <summary>The app's private folder (ApplicationInfo.DataDir): data/PACKAGE under StandIn.Phone.DataDir.</summary>
        public static string DataDir => Path.Combine(Phone.DataDir, "data", PackageName);

        /// <summary>The alarms set and not yet fired or cancelled, earliest first.</summary>
        public static IReadOnlyList<Alarm> Alarms
        {
            get
            {
                lock (AlarmManager.Pending)
                    return AlarmManager.Pending.OrderBy(a => a.TriggerAtMillis).ToList();
            }
        }

        /// <summary>Fires every alarm whose time is at or before the given moment; returns how many fired.</summary>
        public static int FireDueAlarms(DateTimeOffset now)
        {
            // Every alarm type is compared with Unix milliseconds here; Android counts
            // ElapsedRealtime and ElapsedRealtimeWakeup triggers from boot, so such a value set as
            // on a device is small and fires on the first call.
            var due = Alarms.Where(a => a.TriggerAtMillis <= now.ToUnixTimeMilliseconds()).ToList();
            foreach (var alarm in due)
                alarm.Fire();
            return due.Count;
        }

        /// <summary>Offers an exception to AndroidEnvironment.UnhandledExceptionRaiser as the runtime does; true when a handler took it.</summary>
        public static bool RaiseUnhandledException(Exception exception) => AndroidEnvironment.Raise(exception);

        public static void Create(Activity activity, Intent intent, Bundle savedInstanceState = null)
        {
            activity.Intent = intent ?? new Intent();
            activity.PerformCreate(savedInstanceState);
        }

        public static void NewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);

        public static void Resume(Activity activity) => activity.PerformResume();

        public static void Pause(Activity activity) => activity.PerformPause();

        public static void Destroy(Activity activity) => activity.PerformDestroy();

        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, PendingIntent operation)
            {
                Type = type;
                TriggerAtMillis = triggerAtMillis;
                Operation = operation;
            }

            public AlarmType Type { get; }

            /// <summary>Wall-clock time in milliseconds since 1970-01-01 UTC (RTC alarms).</summary>
            public long TriggerAtMillis { get; }

            public DateTimeOffset TriggerAt => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis);

            public PendingIntent Operation { get; }

            /// <summary>Removes the alarm and sends its pending intent.</summary>
            public void Fire()
            {
                lock (AlarmManager.Pending)
                {
                    if (!AlarmManager.Pending.Remove(this))
                        return;
                }
                Operation.Send();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool HardwareAccelerated { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public string Name { get; set; }

        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }

        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataMimeType { get; set; }

        public string Icon { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    /// <summary>The application object; the one made last (or a plain one, made on demand) is the application context.</summary>
    public class Application : ContextWrapper
    {
        private static Application _current;
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
            _current = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _current = this;
        }

        public static Context Context => Current;

        internal static Application Current
        {
            get
            {
                if (_current == null)
                    new Application();
                return _current;
            }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
                _callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
                _callbacks.Remove(callback);
        }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            var app = Current;
            IActivityLifecycleCallbacks[] callbacks;
            lock (app._callbacks)
                callbacks = app._callbacks.ToArray();
            foreach (var callback in callbacks)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract int TabCount { get; }

        public abstract Tab GetTabAt(int index);

        public abstract class Tab : Java.Lang.Object
        {
            public abstract Tab SetIcon(int resId);

            public abstract Tab SetText(string text);
        }

        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>
    /// An activity. Its content is a view tree under Window.DecorView: SetContentView(View) shows that
    /// view, SetContentView(int) the views of a layout resource (LayoutInflater). The base lifecycle
    /// methods report to the application's lifecycle callbacks.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        private Intent _intent;
        private Window _window;
        private LayoutInflater _inflater;
        private IWindowManager _windowManager;

        public Activity()
        {
        }

        public Intent Intent
        {
            get => _intent ??= new Intent();
            set => _intent = value;
        }

        /// <summary>Null: the stand-in's activities have no framework action bar (AppCompat activities use a toolbar).</summary>
        public virtual ActionBar ActionBar => null;

        public Window Window => _window ??= new Window(this);

        public IWindowManager WindowManager => _windowManager ??= new WindowManagerImpl();

        public LayoutInflater LayoutInflater => _inflater ??= new LayoutInflater(this);

        public string Title { get; set; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal int Progress { get; private set; }

        public View FindViewById(int id) => Window.Decor.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.Decor.FindViewById<T>(id);

        public virtual void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public virtual void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Content);
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            // Always true in this stub, and the feature is ignored; Android applies the requested
            // feature to the window and reports whether it could.
            return true;
        }

        public void RunOnUiThread(Action action)
        {
            // Always queued through Xamarin.Forms in this stub, even when already on the main
            // thread; Android's RunOnUiThread runs the action at once when called on the UI
            // thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        public void SetProgress(int progress)
        {
            Progress = progress;
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            AndroidHost.Finish?.Invoke(this);
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.Record("moveTaskToBack: " + GetType().FullName);
            return true;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnResume()
        {
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnDestroy()
        {
            Application.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            Application.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        /// <summary>
        /// The host can drive only create, new intent, resume, pause and destroy. Unlike Android,
        /// there is no start, stop, save or restore step, so OnSaveInstanceState and
        /// OnRestoreInstanceState are never reached through these calls, and no Started or Stopped
        /// callback is ever sent.
        /// </summary>
        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformDestroy() => OnDestroy();

        private sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StopSelf()
        {
            // Only records the request in this stub; on Android, stopSelf stops the service, and
            // the system then calls OnDestroy.
            Phone.Record("stopSelf: " + GetType().FullName);
        }
    }

    /// <summary>Handles each start request in OnHandleIntent; here on the caller's thread, one at a time.</summary>
    public abstract class IntentService : Service
    {
        /// <summary>
        /// One lock is shared by every IntentService subclass, so here two different services never
        /// handle intents at once; on Android, each IntentService has its own worker thread.
        /// </summary>
        private static readonly object Gate = new object();

        protected IntentService()
        {
        }

        /// <summary>
        /// The name is ignored here; Android uses it to name the worker thread.
        /// </summary>
        protected IntentService(string name)
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            lock (Gate)
                OnHandleIntent(intent);
            return StartCommandResult.NotSticky;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        OneShot = 0x40000000
    }

    /// <summary>
    /// An intent to start an activity or a service, or to broadcast, later. As on a device, asking again
    /// for a pending intent of the same kind, request code and intent (action, data, type, class) gives
    /// the existing one unless CancelCurrent is set; UpdateCurrent replaces its extras.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Activity,
            Service,
            Broadcast
        }

        private static readonly List<PendingIntent> Live = new List<PendingIntent>();

        private readonly Kind _kind;
        private readonly Context _context;
        private readonly int _requestCode;
        private readonly Intent _intent;
        private readonly bool _oneShot;
        private bool _cancelled;

        private PendingIntent(Kind kind, Context context, int requestCode, Intent intent, bool oneShot)
        {
            _kind = kind;
            _context = context;
            _requestCode = requestCode;
            _intent = intent;
            _oneShot = oneShot;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Activity, context, requestCode, intent, flags);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Service, context, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Broadcast, context, requestCode, intent, flags);

        private static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            if (intent == null)
                throw new ArgumentNullException(nameof(intent));
            lock (Live)
            {
                var existing = Live.FirstOrDefault(p => p._kind == kind && p._requestCode == requestCode && p._intent.FilterEquals(intent));
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    existing.CancelLocked();
                    existing = null;
                }
                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        existing._intent.ReplaceExtras(intent);
                    return existing;
                }
                var created = new PendingIntent(kind, context, requestCode, new Intent(intent), (flags & PendingIntentFlags.OneShot) != 0);
                Live.Add(created);
                return created;
            }
        }

        internal bool SameAs(PendingIntent other)
        {
            return other != null && (ReferenceEquals(other, this) || (other._kind == _kind && other._requestCode == _requestCode && other._intent.FilterEquals(_intent)));
        }

        /// <summary>Starts the activity or service, or broadcasts, through AndroidHost.</summary>
        public void Send()
        {
            lock (Live)
            {
                if (_cancelled)
                    throw new CanceledException();
                if (_oneShot)
                    CancelLocked();
            }
            var intent = new Intent(_intent);
            switch (_kind)
            {
                case Kind.Activity:
                    AndroidHost.StartActivity?.Invoke(_context, intent);
                    break;
                case Kind.Service:
                    AndroidHost.StartService?.Invoke(_context, intent);
                    break;
                default:
                    AndroidHost.SendBroadcast?.Invoke(_context, intent);
                    break;
            }
        }

        public void Cancel()
        {
            lock (Live)
                CancelLocked();
        }

        private void CancelLocked()
        {
            _cancelled = true;
            Live.Remove(this);
        }

        public override string ToString()
        {
            return $"PendingIntent {{ {_kind.ToString().ToLowerInvariant()} #{_requestCode} {_intent} }}";
        }

        public class CanceledException : Java.Lang.Exception
        {
            public CanceledException() : base("PendingIntent was cancelled")
            {
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    /// <summary>Keeps the alarms in AndroidHost.Alarms; the phone program fires them.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly List<AndroidHost.Alarm> Pending = new List<AndroidHost.Alarm>();

        internal AlarmManager()
        {
        }

        /// <summary>Replaces any alarm for the same pending intent.</summary>
        public void Set([GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            if (operation == null)
                throw new ArgumentNullException(nameof(operation));
            lock (Pending)
            {
                Pending.RemoveAll(a => a.Operation.SameAs(operation));
                Pending.Add(new AndroidHost.Alarm(type, triggerAtMillis, operation));
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (Pending)
                Pending.RemoveAll(a => a.Operation.SameAs(operation));
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2
    }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";

        public const string ExtraText = "android.text";

        public Bundle Extras { get; set; } = new Bundle();

        public PendingIntent ContentIntent { get; set; }

        public NotificationFlags Flags { get; set; }

        public int Icon { get; set; }

        public Bitmap LargeIcon { get; set; }

        public int Priority { get; set; }

        public Android.Net.Uri Sound { get; set; }

        /// <summary>Puts the notification on the phone's screen; opening it sends the content intent.</summary>
        internal void Post(string tag, int id)
        {
            // Only tag, id, title and text reach the phone's screen in this stub; Icon, LargeIcon,
            // Priority and Sound are ignored, while Android uses them when it shows the
            // notification.
            var shown = new StandIn.Notification
            {
                Tag = tag,
                Id = id,
                Title = Extras.GetString(ExtraTitle),
                Text = Extras.GetString(ExtraText)
            };
            var content = ContentIntent;
            var autoCancel = (Flags & NotificationFlags.AutoCancel) != 0;
            shown.Open = () =>
            {
                if (autoCancel)
                    Phone.Cancel(tag, id);
                try
                {
                    content?.Send();
                }
                catch (PendingIntent.CanceledException)
                {
                    Phone.Record("notification opened, its intent was cancelled: " + content);
                }
            };
            Phone.Notify(shown);
        }
    }

    /// <summary>The phone's notification shade.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        public void Notify(int id, Notification notification)
        {
            Notify(null, id, notification);
        }

        public void Notify(string tag, int id, Notification notification)
        {
            notification.Post(tag, id);
        }
    }

    /// <summary>Asks the phone for a time: a text dialog answered with "HH:mm" (Cancel or anything unreadable does nothing).</summary>
    public class TimePickerDialog : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly IOnTimeSetListener _listener;
        private readonly int _hourOfDay;
        private readonly int _minute;

        /// <summary>
        /// is24HourView is ignored in this stub, and the answer is always typed as HH:mm text;
        /// Android shows a time picker laid out by that flag.
        /// </summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
        {
            _context = context;
            _listener = listener;
            _hourOfDay = hourOfDay;
            _minute = minute;
        }

        public void Show()
        {
            var dialog = Phone.Show(null, $"{_hourOfDay:00}:{_minute:00}", "OK", "Cancel");
            dialog.Input = true;
            dialog.Answer.ContinueWith(t =>
            {
                var parts = (t.Result ?? string.Empty).Split(':');
                if (parts.Length == 2 && int.TryParse(parts[0], out var hour) && int.TryParse(parts[1], out var minute)
                    && hour >= 0 && hour < 24 && minute >= 0 && minute < 60)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        _listener?.OnTimeSet(new TimePicker(_context) { Hour = hour, Minute = minute }, hour, minute));
                }
            });
        }

        public interface IOnTimeSetListener : IJavaObject
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }
}
