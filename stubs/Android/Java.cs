// Stand-in for the Android host: the Java runtime types the Android part uses (Java.Lang, Java.IO, Java.Net, Java.Util) and the Xamarin runtime glue (Android.Runtime).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Android.Runtime;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>Marks a parameter or return value that is an int enum on the Java side.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that reaches the top of the UI thread (see AndroidHost.RaiseUnhandledException).</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>On a device this rewrites the generated resource ids of library projects; here the ids are final.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        /// <summary>
        /// The transfer argument is ignored in this stub, unlike Xamarin.Android, where it decides
        /// whether the wrapper takes over and later releases the JNI reference; here the handle is
        /// only stored.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in this stub: nothing is released, unlike Xamarin.Android, where disposing a
        /// Java.Lang.Object drops its JNI reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        /// Always IntPtr.Zero in this stub, while a Xamarin.Android Throwable wraps a real Java
        /// exception with its own handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public sealed class Class : Object
    {
        private readonly Type _type;

        private Class(Type type)
        {
            _type = type;
        }

        public string Name => _type.FullName;

        public static Class FromType(Type type)
        {
            return new Class(type ?? throw new ArgumentNullException(nameof(type)));
        }

        /// <summary>There are no Java fields here: every name gives a field whose writes change nothing.</summary>
        public Reflect.Field GetDeclaredField(string name)
        {
            // A field comes back for any name, even one the class does not have, unlike Java,
            // which throws NoSuchFieldException.
            return new Reflect.Field(name);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        internal Field(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Accessible { get; set; }

        /// <summary>
        /// Empty in this stub: the value is dropped and Accessible is never checked, while Java
        /// sets the field and throws IllegalAccessException when it is not accessible.
        /// </summary>
        public void SetBoolean(Java.Lang.Object obj, bool z)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    /// <summary>A path on the host's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(File parent, string child)
            : this(parent == null ? child : System.IO.Path.Combine(parent.Path, child))
        {
        }

        public static string Separator => System.IO.Path.DirectorySeparatorChar.ToString();

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

        public string AbsolutePath => System.IO.Path.IsPathRooted(Path) ? Path : System.IO.Path.Combine(Directory.GetCurrentDirectory(), Path);

        /// <summary>The absolute path with "." and ".." removed and symbolic links resolved.</summary>
        public string CanonicalPath
        {
            get
            {
                var full = System.IO.Path.GetFullPath(Path);
                var root = System.IO.Path.GetPathRoot(full) ?? string.Empty;
                var current = root;
                var parts = full.Substring(root.Length).Split(new[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var part in parts)
                {
                    current = System.IO.Path.Combine(current, part);
                    FileSystemInfo info = Directory.Exists(current) ? new DirectoryInfo(current) : new FileInfo(current);
                    if (info.Exists && info.LinkTarget != null)
                        current = info.ResolveLinkTarget(true)?.FullName ?? current;
                }
                return current;
            }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        /// <summary>Creates the folder and its parents; false when it already existed or could not be made.</summary>
        public bool Mkdirs()
        {
            if (Exists())
                return false;
            try
            {
                Directory.CreateDirectory(Path);
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private readonly Uri _uri;

        public URL(string spec)
        {
            // A null or non-absolute spec throws a plain IOException in this stub, while Java
            // throws MalformedURLException, a subclass of IOException, so catch blocks that handle
            // only MalformedURLException never see it here.
            if (spec == null || !Uri.TryCreate(spec, UriKind.Absolute, out _uri))
                throw new Java.IO.IOException("no protocol: " + spec);
        }

        internal Uri Uri => _uri;

        public URLConnection OpenConnection()
        {
            return new URLConnection(this);
        }

        public override string ToString()
        {
            return _uri.OriginalString;
        }
    }

    /// <summary>
    /// A connection made for real: a HEAD request for http and https, the file itself for file URLs.
    /// </summary>
    public class URLConnection : Java.Lang.Object
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly URL _url;
        private bool _connected;
        private long _contentLength = -1;

        internal URLConnection(URL url)
        {
            _url = url;
        }

        /// <summary>Milliseconds; 0 waits for ever.</summary>
        public int ConnectTimeout { get; set; }

        /// <summary>The length the server announced, or -1 when unknown or when the connection failed.</summary>
        public int ContentLength
        {
            get
            {
                try
                {
                    Connect();
                }
                catch (Java.IO.IOException)
                {
                    return -1;
                }
                return _contentLength > int.MaxValue ? -1 : (int)_contentLength;
            }
        }

        public virtual void Connect()
        {
            if (_connected)
                return;
            var uri = _url.Uri;
            try
            {
                if (uri.IsFile)
                {
                    var info = new FileInfo(uri.LocalPath);
                    if (!info.Exists)
                        throw new Java.IO.IOException(uri.LocalPath + " (No such file or directory)");
                    _contentLength = info.Length;
                }
                else
                {
                    // The timeout here cancels the whole HEAD request up to the response headers,
                    // unlike Java, where the connect timeout covers only opening the connection
                    // and a timeout surfaces as SocketTimeoutException.
                    using var cancel = ConnectTimeout > 0 ? new CancellationTokenSource(ConnectTimeout) : new CancellationTokenSource();
                    using var request = new HttpRequestMessage(HttpMethod.Head, uri);
                    using var response = Http.Send(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                    _contentLength = response.Content.Headers.ContentLength ?? -1;
                }
            }
            catch (HttpRequestException e)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
            catch (OperationCanceledException e)
            {
                throw new Java.IO.IOException("connect timed out", e);
            }
            catch (NotSupportedException e)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
            _connected = true;
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            // A null language or country becomes empty in this stub, while Java throws
            // NullPointerException.
            Language = (language ?? string.Empty).ToLowerInvariant();
            Country = (country ?? string.Empty).ToUpperInvariant();
        }

        public Locale(string language) : this(language, string.Empty)
        {
        }

        /// <summary>The phone's locale: the host's current culture, en_US when it has none.</summary>
        public static Locale Default
        {
            get
            {
                var name = System.Globalization.CultureInfo.CurrentCulture.Name;
                if (string.IsNullOrEmpty(name))
                    return new Locale("en", "US");
                var parts = name.Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : string.Empty);
            }
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>"pt_BR", or "pt" without a country.</summary>
        public override string ToString()
        {
            return Country.Length == 0 ? Language : Language + "_" + Country;
        }

        /// <summary>"pt-BR", or "pt" without a country.</summary>
        public string ToLanguageTag()
        {
            // An empty language gives an empty tag here, while Java gives "und".
            return Country.Length == 0 ? Language : Language + "-" + Country;
        }
    }
}
