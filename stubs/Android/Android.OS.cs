// Stand-in for the Android host: Android.OS (bundles, binders), Android.Net.Uri, Android.Util (log to logcat.txt, display metrics), Android.Text, Android.Provider and the framework's Android.Resource ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Android
{
    /// <summary>Ids of the framework's own resources (android.R), with their values on a device.</summary>
    public sealed class Resource
    {
        private Resource()
        {
        }

        public sealed class Color
        {
            public const int Transparent = 17170445;

            private Color()
            {
            }
        }

        public sealed class Id
        {
            public const int Content = 16908290;

            public const int Home = 16908332;

            public const int Icon = 16908294;

            // The framework's own ids of a SearchView's parts: not public, found by name (GetIdentifier).
            internal const int SearchCloseBtn = 0x01020406;

            internal const int SearchMagIcon = 0x01020409;

            internal const int SearchPlate = 0x0102040a;

            internal const int SearchSrcText = 0x0102040b;

            private Id()
            {
            }
        }
    }
}

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>A key/value map.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values;

        public Bundle()
        {
            _values = new Dictionary<string, object>();
        }

        public Bundle(Bundle b)
        {
            _values = b == null ? new Dictionary<string, object>() : new Dictionary<string, object>(b._values);
        }

        public bool IsEmpty => _values.Count == 0;

        public bool ContainsKey(string key)
        {
            return key != null && _values.ContainsKey(key);
        }

        internal object Get(string key)
        {
            return key != null && _values.TryGetValue(key, out var value) ? value : null;
        }

        internal void Put(string key, object value)
        {
            // A null key throws ArgumentNullException from the dictionary here, while Android's
            // Bundle accepts null keys.
            _values[key] = value;
        }

        public void PutString(string key, string value) => Put(key, value);

        public void PutInt(string key, int value) => Put(key, value);

        /// <summary>Null when the key is missing or holds another kind of value.</summary>
        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key) is int value ? value : defaultValue;

        public IParcelable GetParcelable(string key) => Get(key) as IParcelable;

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "}]";
        }
    }

    public class Environment : Java.Lang.Object
    {
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26
    }
}

namespace Android.Net
{
    /// <summary>A URI as Android parses it: leniently, keeping the text it was made from.</summary>
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
            var rest = text;
            var colon = text.IndexOf(':');
            if (colon > 0 && text.IndexOfAny(new[] { '/', '?', '#' }, 0, colon) < 0)
            {
                Scheme = text.Substring(0, colon);
                rest = text.Substring(colon + 1);
            }
            var hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                Fragment = Decode(rest.Substring(hash + 1));
                rest = rest.Substring(0, hash);
            }
            // An opaque URI such as "mailto:x" has no path.
            if (Scheme != null && !rest.StartsWith("/", StringComparison.Ordinal))
                return;
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                var end = rest.IndexOfAny(new[] { '/', '?' }, 2);
                Authority = Decode(end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2));
                rest = end < 0 ? string.Empty : rest.Substring(end);
            }
            var question = rest.IndexOf('?');
            if (question >= 0)
            {
                Query = Decode(rest.Substring(question + 1));
                rest = rest.Substring(0, question);
            }
            Path = Decode(rest);
        }

        public string Scheme { get; }

        public string Authority { get; }

        /// <summary>The decoded path: "/sdcard/a b.jpg" for "file:///sdcard/a%20b.jpg", "/x" for "http://host/x".</summary>
        public string Path { get; }

        public string Query { get; }

        public string Fragment { get; }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        private static string Decode(string text)
        {
            try
            {
                return System.Uri.UnescapeDataString(text);
            }
            catch (UriFormatException)
            {
                return text;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other._text == _text;
        }

        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MiniKind = 1,
        FullScreenKind = 2,
        MicroKind = 3
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4
    }

    public class TextUtils : Java.Lang.Object
    {
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener : IJavaObject
    {
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    /// <summary>The logcat: each line is appended to logcat.txt in StandIn.Phone.DataDir, never written to the console.</summary>
    public static class Log
    {
        private static readonly object Gate = new object();

        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);

        public static void Debug(string tag, string format, params object[] args) => WriteLine(LogPriority.Debug, tag, string.Format(format, args));

        public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var level = priority switch
            {
                LogPriority.Verbose => 'V',
                LogPriority.Debug => 'D',
                LogPriority.Info => 'I',
                LogPriority.Warn => 'W',
                LogPriority.Error => 'E',
                _ => 'A'
            };
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {System.Environment.CurrentManagedThreadId,5} {level}/{tag}: {msg}{System.Environment.NewLine}";
            try
            {
                lock (Gate)
                {
                    Directory.CreateDirectory(StandIn.Phone.DataDir);
                    File.AppendAllText(Path.Combine(StandIn.Phone.DataDir, "logcat.txt"), line);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return line.Length;
        }
    }

    /// <summary>The stand-in phone's screen: 720 x 1280 pixels at 320 dpi (density 2).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
        }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }

        public float ScaledDensity { get; set; }

        public float Xdpi { get; set; }

        public float Ydpi { get; set; }

        internal DisplayMetrics SetToPhone()
        {
            WidthPixels = 720;
            HeightPixels = 1280;
            Density = 2f;
            ScaledDensity = 2f;
            Xdpi = 320f;
            Ydpi = 320f;
            return this;
        }
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; internal set; }

        public ConnectivityType Type { get; internal set; }
    }

    /// <summary>The phone's network, as StandIn.Phone.Network says.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// A non-null result always reports IsConnected true. Any Network value other than "none"
        /// or "mobile" counts as Wifi.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => StandIn.Phone.Network == "none" ? null
            : new NetworkInfo { IsConnected = true, Type = StandIn.Phone.Network == "mobile" ? ConnectivityType.Mobile : ConnectivityType.Wifi };
    }
}
