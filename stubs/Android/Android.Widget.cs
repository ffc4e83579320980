// Stand-in for the Android host: Android.Widget and Android.Webkit, widgets that keep the text, colours, images and settings set on them; Toast shows on the stand-in phone (StandIn.Phone).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private readonly ToastLength _duration;

        private Toast(string text, ToastLength duration)
        {
            _text = text;
            _duration = duration;
        }

        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            Phone.ShowToast(_text, _duration == ToastLength.Long ? 3500 : 2000);
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
            var metrics = Android.Content.Res.Resources.Current.DisplayMetrics;
            TextSize = 14 * metrics.ScaledDensity;
        }

        public string Text { get; set; }

        public IKeyListener KeyListener { get; set; }

        /// <summary>
        /// These default colours are fixed here whatever the theme, while an Android TextView takes
        /// them from its theme.
        /// </summary>
        public int CurrentTextColor { get; private set; } = unchecked((int)0xDE000000);

        public int CurrentHintTextColor { get; private set; } = unchecked((int)0x61000000);

        public int HighlightColor { get; private set; } = unchecked((int)0x6633B5E5);

        /// <summary>In pixels.</summary>
        public float TextSize { get; private set; }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public void SetHintTextColor(Color color)
        {
            CurrentHintTextColor = color;
        }

        public void SetHighlightColor(Color color)
        {
            HighlightColor = color;
        }

        public void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
        {
            var metrics = Android.Content.Res.Resources.Current.DisplayMetrics;
            // A unit not listed here keeps the raw size, whereas Android's
            // TypedValue.applyDimension gives 0 for it.
            TextSize = unit switch
            {
                ComplexUnitType.Px => size,
                ComplexUnitType.Dip => size * metrics.Density,
                ComplexUnitType.Sp => size * metrics.ScaledDensity,
                ComplexUnitType.Pt => size * metrics.Xdpi / 72f,
                ComplexUnitType.In => size * metrics.Xdpi,
                ComplexUnitType.Mm => size * metrics.Xdpi / 25.4f,
                _ => size
            };
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        private ScaleType _scaleType = ScaleType.FitCenter;

        public ImageView(Context context) : base(context)
        {
        }

        internal Bitmap ImageBitmap { get; private set; }

        internal int ImageResource { get; private set; }

        internal Android.Net.Uri ImageUri { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
            ImageResource = 0;
            ImageUri = null;
        }

        public void SetImageResource(int resId)
        {
            ImageBitmap = null;
            ImageResource = resId;
            ImageUri = null;
        }

        public void SetImageURI(Android.Net.Uri uri)
        {
            ImageBitmap = null;
            ImageResource = 0;
            ImageUri = uri;
        }

        public void SetScaleType(ScaleType scaleType)
        {
            _scaleType = scaleType ?? throw new ArgumentNullException(nameof(scaleType));
        }

        public ScaleType GetScaleType()
        {
            return _scaleType;
        }

        /// <summary>
        /// Only Center and FitCenter exist in this stub; Android's ScaleType also has others such
        /// as CenterCrop and FitXY.
        /// </summary>
        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string _name;

            private ScaleType(string name)
            {
                _name = name;
            }

            public static ScaleType Center { get; } = new ScaleType("CENTER");

            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");

            public override string ToString() => _name;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        public Color CacheColorHint { get; set; }

        public ChoiceMode ChoiceMode { get; set; }

        public bool StackFromBottom { get; set; }

        internal int Selector { get; private set; }

        public void SetSelector(int resID)
        {
            Selector = resID;
        }
    }

    /// <summary>A search box made, as on a device, of a search icon, a text field, a close button and the plate behind them, each found by its "android:id/..." name.</summary>
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            var resources = Android.Content.Res.Resources.Current;
            AddView(new ImageView(context) { Id = resources.GetIdentifier("android:id/search_mag_icon", null, null) });
            var plate = new LinearLayout(context) { Id = resources.GetIdentifier("android:id/search_plate", null, null) };
            plate.AddView(new EditText(context) { Id = resources.GetIdentifier("android:id/search_src_text", null, null) });
            plate.AddView(new ImageView(context) { Id = resources.GetIdentifier("android:id/search_close_btn", null, null) });
            AddView(plate);
        }

        public InputTypes InputType { get; private set; } = InputTypes.ClassText;

        public void SetInputType([GeneratedEnum] InputTypes inputType)
        {
            InputType = inputType;
        }
    }

    public class DatePicker : ViewGroup
    {
        public DatePicker(Context context) : base(context)
        {
        }
    }

    public class TimePicker : ViewGroup
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public class VideoView : SurfaceView
    {
        public VideoView(Context context) : base(context)
        {
        }

        internal MediaController MediaController { get; private set; }

        public void SetMediaController(MediaController controller)
        {
            MediaController = controller;
        }
    }

    /// <summary>Playback controls; the phone can reach the player through the control it was given.</summary>
    public class MediaController : ViewGroup
    {
        public MediaController(Context context) : base(context)
        {
        }

        public bool Enabled { get; set; } = true;

        internal View Anchor { get; private set; }

        internal IMediaPlayerControl Player { get; private set; }

        public void SetAnchorView(View view)
        {
            Anchor = view;
        }

        public void SetMediaPlayer(IMediaPlayerControl player)
        {
            Player = player;
        }

        public interface IMediaPlayerControl : IJavaObject
        {
            int AudioSessionId { get; }

            int BufferPercentage { get; }

            int CurrentPosition { get; }

            int Duration { get; }

            bool IsPlaying { get; }

            bool CanPause();

            bool CanSeekBackward();

            bool CanSeekForward();

            void Pause();

            void SeekTo(int pos);

            void Start();
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        private bool _supportZoom = true;

        internal WebSettings()
        {
        }

        public bool JavaScriptEnabled { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public void SetSupportZoom(bool support)
        {
            _supportZoom = support;
        }

        public bool SupportZoom()
        {
            return _supportZoom;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }
    }

    /// <summary>
    /// A browser with no engine: LoadUrl fetches nothing, it only makes the page current and tells the
    /// clients it finished loading. The phone "navigates" by calling LoadUrl with the next address.
    /// </summary>
    public class WebView : ViewGroup
    {
        private WebViewClient _client;
        private WebChromeClient _chromeClient;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            _chromeClient = client;
        }

        public void LoadUrl(string url)
        {
            Url = url;
            Phone.Record("webView: " + url);
            _chromeClient?.OnProgressChanged(this, 100);
            _client?.OnPageFinished(this, url);
        }
    }
}
