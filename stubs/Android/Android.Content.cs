// Stand-in for the Android host: Android.Content (contexts, intents, receivers, the clipboard) with Android.Content.PM and Android.Content.Res, answering from the stand-in phone (StandIn.Phone) and AndroidHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";

        public const string ClipboardService = "clipboard";

        public const string NotificationService = "notification";

        public const string ConnectivityService = "connectivity";

        private static readonly AlarmManager Alarms = new AlarmManager();
        private static readonly ClipboardManager Clipboard = new ClipboardManager();
        private static readonly NotificationManager Notifications = new NotificationManager();

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { DataDir = AndroidHost.DataDir };

        /// <summary>DataDir/files, created on first use.</summary>
        public virtual Java.IO.File FilesDir => AppFolder("files");

        /// <summary>DataDir/cache, created on first use.</summary>
        public virtual Java.IO.File CacheDir => AppFolder("cache");

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Resources Resources => Resources.Current;

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        /// <summary>The phone-wide alarm, clipboard and notification managers; null for any other name.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Only these four names give a manager here; Android also serves many other services,
            // such as window or location, for which this stub returns null.
            switch (name)
            {
                case AlarmService:
                    return Alarms;
                case ClipboardService:
                    return Clipboard;
                case NotificationService:
                    return Notifications;
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            AndroidHost.StartActivity?.Invoke(this, intent);
        }

        public virtual void StartService(Intent service)
        {
            AndroidHost.StartService?.Invoke(this, service);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            AndroidHost.SendBroadcast?.Invoke(this, intent);
        }

        private static Java.IO.File AppFolder(string name)
        {
            var path = Path.Combine(AndroidHost.DataDir, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
        protected ContextWrapper()
        {
        }

        /// <summary>
        /// The base context is ignored in this stub; Android's ContextWrapper forwards its calls to
        /// it.
        /// </summary>
        public ContextWrapper(Context @base)
        {
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        ReorderToFront = 0x20000,
        BroughtToFront = 0x400000,
        NewTask = 0x10000000
    }

    /// <summary>An intent: action, data, type, target class, flags and an extras map.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";

        public const string ActionSend = "android.intent.action.SEND";

        public const string ActionView = "android.intent.action.VIEW";

        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public const string ExtraStream = "android.intent.extra.STREAM";

        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            ComponentType = o.ComponentType;
            Flags = o.Flags;
            _extras = o._extras == null ? null : new Bundle(o._extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        /// <summary>The MIME type.</summary>
        public string Type { get; private set; }

        /// <summary>The class the intent is addressed to (an activity, service or receiver), or null.</summary>
        public System.Type ComponentType { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => _extras == null || _extras.IsEmpty ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetClass(Context packageContext, System.Type type)
        {
            ComponentType = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        private Intent Put(string name, object value)
        {
            _extras ??= new Bundle();
            _extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public IParcelable GetParcelableExtra(string name) => _extras?.GetParcelable(name);

        /// <summary>True when both intents match for intent resolution: action, data, type and class (extras and flags are not compared).</summary>
        public bool FilterEquals(Intent other)
        {
            return other != null && other.Action == Action && Equals(other.Data, Data) && other.Type == Type && other.ComponentType == ComponentType;
        }

        /// <summary>Replaces the extras with those of another intent (what PendingIntentFlags.UpdateCurrent does).</summary>
        internal void ReplaceExtras(Intent other)
        {
            _extras = other._extras == null ? null : new Bundle(other._extras);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
                parts.Add("act=" + Action);
            if (Data != null)
                parts.Add("dat=" + Data);
            if (Type != null)
                parts.Add("typ=" + Type);
            if (Flags != 0)
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (ComponentType != null)
                parts.Add("cmp=" + ComponentType.FullName);
            if (_extras != null && !_extras.IsEmpty)
                parts.Add("extras=" + _extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>The phone's clipboard, one for every context.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager()
        {
        }

        public ClipData PrimaryClip { get; set; }

        public bool HasPrimaryClip => PrimaryClip != null;
    }

    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> _items = new List<Item>();

        public ClipData(string label, string[] mimeTypes, Item item)
        {
            Label = label;
            // A null MIME list becomes an empty array in this stub; Android's ClipData throws for
            // a null mimeTypes argument.
            MimeTypes = mimeTypes ?? new string[0];
            _items.Add(item ?? throw new ArgumentNullException(nameof(item)));
        }

        public string Label { get; }

        public string[] MimeTypes { get; }

        public int ItemCount => _items.Count;

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, new[] { "text/plain" }, new Item(text));
        }

        public Item GetItemAt(int index)
        {
            return _items[index];
        }

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public string DataDir { get; set; }
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Receivers = 2,
        Services = 4,
        MetaData = 128
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    /// <summary>Knows one installed package: the app's, as AndroidHost describes it.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public virtual PackageInfo GetPackageInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags)
        {
            // Only the app's own package is known here; Android answers for any installed package
            // and throws NameNotFoundException only for unknown ones. The flags are ignored.
            if (packageName != AndroidHost.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = AndroidHost.VersionName, VersionCode = AndroidHost.VersionCode };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    /// <summary>
    /// The resources of the process. Strings come from AndroidHost.Strings; the resources and their ids
    /// are those of the generated Resource classes: the app's (AndroidHost.ResourceClass) and the
    /// framework's (Android.Resource).
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Current = new Resources();

        private readonly Android.Util.DisplayMetrics _metrics = new Android.Util.DisplayMetrics().SetToPhone();

        private Resources()
        {
        }

        public Android.Util.DisplayMetrics DisplayMetrics => _metrics;

        /// <summary>Accepts "name" with type and package, or "package:type/name" with nulls; 0 when there is no such resource.</summary>
        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
                return 0;
            var package = defPackage;
            var type = defType;
            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                type = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            // A generated class names "search_mag_icon" SearchMagIcon (framework) and "exibirvideo" ExibirVideo (app).
            static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Replace("_", string.Empty), b.Replace("_", string.Empty), StringComparison.OrdinalIgnoreCase);
            // Matching ignores case and underscores, so this accepts spellings that Android's
            // exact lookup rejects; when nothing matches, the default tuple gives 0.
            return All().FirstOrDefault(r => r.Package == package && Same(r.Type, type) && Same(r.Name, name)).Id;
        }

        /// <summary>The resource with the id (its type is the generated class's name: Drawable, Id, Layout, ...); all null when there is none.</summary>
        internal static (string Package, string Type, string Name, int Id) Find(int id)
        {
            return All().FirstOrDefault(r => r.Id == id);
        }

        private static IEnumerable<(string Package, string Type, string Name, int Id)> All()
        {
            foreach (var (package, root) in new[] { ("android", typeof(Android.Resource)), (AndroidHost.PackageName, AndroidHost.ResourceClass) })
                foreach (var type in root?.GetNestedTypes() ?? Type.EmptyTypes)
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        yield return (package, type.Name, field.Name, (int)field.GetValue(null));
        }

        public string GetString(int id)
        {
            lock (AndroidHost.Strings)
            {
                if (AndroidHost.Strings.TryGetValue(id, out var value))
                    return value;
            }
            throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            // Any id, including 0 or an unknown one, gives a drawable in this stub; Android throws
            // Resources.NotFoundException for an id with no drawable.
            return new ResourceDrawable(id);
        }

        private sealed class ResourceDrawable : Android.Graphics.Drawables.Drawable
        {
            private readonly int _id;

            public ResourceDrawable(int id)
            {
                _id = id;
            }

            public override string ToString() => "@0x" + _id.ToString("x8");
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }
}
