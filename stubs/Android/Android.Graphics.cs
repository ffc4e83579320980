// Stand-in for the Android host: Android.Graphics (colours, bitmaps that know their size but draw nothing, drawables) and Android.Media (a media player that keeps its state).
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Views;

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    /// <summary>An ARGB colour; converts to the int that the framework takes.</summary>
    public struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public static Color Transparent => new Color(0);

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color WhiteSmoke => new Color(unchecked((int)0xFFF5F5F5));

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public static bool operator ==(Color left, Color right) => left._argb == right._argb;

        public static bool operator !=(Color left, Color right) => left._argb != right._argb;

        public bool Equals(Color other) => other._argb == _argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => _argb;

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public enum Format
    {
        Translucent = -3,
        Transparent = -2,
        Opaque = -1,
        Unknown = 0,
        Rgba8888 = 1,
        Rgbx8888 = 2,
        Rgb888 = 3,
        Rgb565 = 4
    }

    public class Canvas : Java.Lang.Object
    {
    }

    /// <summary>
    /// A picture of known size. The stand-in does not decode pixels: it keeps the encoded bytes it was
    /// read from, and Compress writes those bytes back whatever format is asked for.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        /// <summary>The smallest JPEG: the bytes the phone's camera writes for a blank picture.</summary>
        internal static readonly byte[] Blank = { 0xFF, 0xD8, 0xFF, 0xD9 };

        private readonly byte[] _data;

        internal Bitmap(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            _data = data ?? Blank;
        }

        public int Width { get; }

        public int Height { get; }

        public bool IsRecycled { get; private set; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new ArgumentException("width and height must be > 0");
            // The new bitmap reuses the source's encoded bytes and ignores the filter flag, so
            // compressing it writes the source picture at its original size, not a rescaled one as
            // on Android.
            return new Bitmap(dstWidth, dstHeight, src._data);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled)
                throw new InvalidOperationException("Can't compress a recycled bitmap");
            stream.Write(_data, 0, _data.Length);
            return true;
        }

        public void Recycle()
        {
            // Only sets the flag: no pixel memory is freed, and the width and height stay
            // readable.
            IsRecycled = true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string _name;

            private CompressFormat(string name)
            {
                _name = name;
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");

            public static CompressFormat Png { get; } = new CompressFormat("PNG");

            public static CompressFormat Webp { get; } = new CompressFormat("WEBP");

            public override string ToString() => _name;
        }
    }

    /// <summary>
    /// Reads a picture's size from its header. Anything that starts like a JPEG or PNG
    /// file decodes (a header without a size gives 1 x 1); anything else gives null, as on a device.
    /// </summary>
    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (pathName == null || !File.Exists(pathName))
                return Decode(null, opts);
            return Decode(File.ReadAllBytes(pathName), opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null)
                return null;
            var slice = new byte[Math.Max(0, Math.Min(length, data.Length - offset))];
            Array.Copy(data, offset, slice, 0, slice.Length);
            return Decode(slice, null);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
                return null;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return Decode(copy.ToArray(), null);
        }

        /// <summary>The app's drawables are not on this phone: each one is a blank 1 x 1 picture; an id that is no drawable gives null.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return Resources.Find(id).Type == "Drawable" ? new Bitmap(1, 1, Bitmap.Blank) : null;
        }

        private static Bitmap Decode(byte[] data, Options opts)
        {
            if (opts != null)
            {
                opts.OutWidth = -1;
                opts.OutHeight = -1;
            }
            if (data == null || !TryReadSize(data, out var width, out var height))
                return null;
            // On Android the decoder rounds InSampleSize down to a power of two; here the exact
            // value divides the size. With a 1000 x 600 JPEG and InSampleSize 3, this gives 333 x
            // 200, where Android would sample by 2.
            var sample = opts == null || opts.InSampleSize < 1 ? 1 : opts.InSampleSize;
            width = Math.Max(1, width / sample);
            height = Math.Max(1, height / sample);
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            return new Bitmap(width, height, data);
        }

        private static bool TryReadSize(byte[] d, out int width, out int height)
        {
            width = height = 1;
            int Be16(int i) => i + 1 < d.Length ? d[i] << 8 | d[i + 1] : 0;
            int Be32(int i) => i + 3 < d.Length ? d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3] : 0;

            if (d.Length >= 2 && d[0] == 0xFF && d[1] == 0xD8)
            {
                // JPEG: walk the segments to the first start-of-frame marker.
                var i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = Be16(i + 5);
                        width = Be16(i + 7);
                        break;
                    }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF)
                    {
                        i += marker == 0xFF ? 1 : 2;
                        continue;
                    }
                    if (marker == 0xD9 || marker == 0xDA)
                        break;
                    i += 2 + Be16(i + 2);
                }
            }
            else if (d.Length >= 8 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
            {
                width = Be32(16);
                height = Be32(20);
            }
            else
            {
                // Only JPEG and PNG headers are read here. GIF, BMP and WebP data, which Android
                // decodes, give false, so Decode returns null for them.
                return false;
            }
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            return true;
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        private int _color;
        private int _strokeWidth;
        private int _strokeColor;

        public float CornerRadius { get; private set; }

        public void SetColor(int argb)
        {
            _color = argb;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        public void SetStroke(int width, int color)
        {
            _strokeWidth = width;
            _strokeColor = color;
        }

        public override string ToString()
        {
            return $"GradientDrawable(color=#{_color:X8}, stroke={_strokeWidth} #{_strokeColor:X8}, radius={CornerRadius})";
        }
    }
}

namespace Android.Media
{
    public class ThumbnailUtils : Java.Lang.Object
    {
        /// <summary>A blank picture of the kind's size for a video file that exists, null otherwise.</summary>
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
        {
            if (filePath == null || !File.Exists(filePath))
                return null;
            return kind == ThumbnailKind.MicroKind ? new Bitmap(96, 96, Bitmap.Blank) : new Bitmap(512, 384, Bitmap.Blank);
        }
    }

    /// <summary>
    /// A player with no decoder: it checks that a local source exists, reports itself prepared at once,
    /// and keeps the play/pause/seek state. Once prepared, every video is 640 x 360 and lasts 10 seconds.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private Android.Net.Uri _source;
        private bool _prepared;
        private IOnPreparedListener _onPrepared;
        private IOnBufferingUpdateListener _onBufferingUpdate;
        /// <summary>
        /// The buffering and completion listeners are stored but never called. CurrentPosition
        /// moves only through SeekTo, so playback never advances or ends.
        /// </summary>
        private IOnCompletionListener _onCompletion;

        public MediaPlayer()
        {
        }

        public int AudioSessionId { get; } = 1;

        public int CurrentPosition { get; private set; }

        public int Duration => _prepared ? 10000 : 0;

        public bool IsPlaying { get; private set; }

        public int VideoWidth => _prepared ? 640 : 0;

        public int VideoHeight => _prepared ? 360 : 0;

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            _source = uri ?? throw new ArgumentNullException(nameof(uri));
        }

        public void Prepare()
        {
            if (_source == null)
                throw new InvalidOperationException("setDataSource must be called before prepare");
            var local = _source.Scheme == null || _source.Scheme == "file";
            if (local && (_source.Path == null || !File.Exists(_source.Path)))
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            _prepared = true;
            _onPrepared?.OnPrepared(this);
        }

        public void Start()
        {
            // Start before Prepare is silently ignored here, where Android raises an error.
            if (_prepared)
                IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void SeekTo(int msec)
        {
            CurrentPosition = Math.Max(0, msec);
        }

        public void Reset()
        {
            _source = null;
            _prepared = false;
            IsPlaying = false;
            CurrentPosition = 0;
        }

        public void Release()
        {
            Reset();
            _onPrepared = null;
            _onBufferingUpdate = null;
            _onCompletion = null;
        }

        /// <summary>
        /// This method, SetScreenOnWhilePlaying and SetWakeMode do nothing in this stub.
        /// </summary>
        public void SetDisplay(ISurfaceHolder sh)
        {
        }

        public void SetScreenOnWhilePlaying(bool screenOn)
        {
        }

        public void SetWakeMode(Context context, [GeneratedEnum] Android.OS.WakeLockFlags mode)
        {
        }

        public void SetOnPreparedListener(IOnPreparedListener listener) => _onPrepared = listener;

        public void SetOnBufferingUpdateListener(IOnBufferingUpdateListener listener) => _onBufferingUpdate = listener;

        public void SetOnCompletionListener(IOnCompletionListener listener) => _onCompletion = listener;

        public interface IOnPreparedListener : IJavaObject
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IOnBufferingUpdateListener : IJavaObject
        {
            void OnBufferingUpdate(MediaPlayer mp, int percent);
        }

        public interface IOnCompletionListener : IJavaObject
        {
            void OnCompletion(MediaPlayer mp);
        }
    }
}
