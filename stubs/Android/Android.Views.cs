// Stand-in for the Android host: Android.Views, views that keep the state set on them (id, visibility, background, layout, children) and raise their click, long-click and focus events when performed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        ImmersiveSticky = 4096
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
        InsideInset = 16777216,
        OutsideOverlay = 33554432,
        OutsideInset = 50331648
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        Progress = 2
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        TranslucentNavigation = 134217728
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        /// <summary>Raised after a layout pass; the phone lays nothing out, so it never is.</summary>
        public event EventHandler GlobalLayout;
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private bool _focused;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        /// <summary>The whole 720x1280 screen: the phone shows no keyboard or bars over the app.</summary>
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect)
        {
            outRect.Set(0, 0, 720, 1280);
        }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public Drawable Background { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        public bool ScrollbarFadingEnabled { get; set; }

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public bool IsFocused => _focused;

        internal ViewGroup ParentGroup { get; set; }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool HasOnClickListeners => Click != null;

        /// <summary>Raises Click; false when nobody listens.</summary>
        public bool PerformClick()
        {
            var handler = Click;
            if (handler == null)
                return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Raises LongClick; true when a handler left it handled.</summary>
        public bool PerformLongClick()
        {
            var handler = LongClick;
            if (handler == null)
                return false;
            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Always returns true here and never takes focus away from another view. On Android the
        /// call returns false when the view cannot take focus, and the window's previously focused
        /// view loses focus.
        /// </summary>
        public bool RequestFocus()
        {
            if (!_focused)
            {
                _focused = true;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        public void ClearFocus()
        {
            if (!_focused)
                return;
            _focused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Both sizes come straight from the specs whatever their mode, and no OnMeasure is called.
        /// Android passes the specs to onMeasure, whose default uses the view's minimum size for an
        /// Unspecified spec. For example, MakeMeasureSpec(300, MeasureSpecMode.Unspecified) still
        /// gives a MeasuredWidth of 300 here.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            MeasuredHeight = MeasureSpec.GetSize(heightMeasureSpec);
        }

        /// <summary>
        /// The body is empty here; on Android this call schedules a new measure and layout pass.
        /// </summary>
        public void RequestLayout()
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        public virtual void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackgroundDrawable(Drawable background)
        {
            Background = background;
        }

        public virtual void SetBackgroundResource(int resid)
        {
            Background = resid == 0 ? null : Android.Content.Res.Resources.Current.GetDrawable(resid);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>This view or a descendant with the id, or null.</summary>
        public View FindViewById(int id)
        {
            return id == NoId ? null : FindTraversal(id);
        }

        /// <summary>This view or a descendant with the id, or null.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            var found = FindViewById(id);
            if (found == null)
                return null;
            return found as T ?? throw new InvalidCastException($"The view with id {id} is a {found.GetType().FullName}, not a {typeof(T).FullName}.");
        }

        internal virtual View FindTraversal(int id)
        {
            return Id == id ? this : null;
        }

        /// <summary>A view of the given type made with its (Context) or parameterless constructor; null when it has neither.</summary>
        internal static View Create(Type type, Context context)
        {
            if (type.IsAbstract || !typeof(View).IsAssignableFrom(type))
                return null;
            try
            {
                var withContext = type.GetConstructor(new[] { typeof(Context) });
                if (withContext != null)
                    return (View)withContext.Invoke(new object[] { context });
                var plain = type.GetConstructor(Type.EmptyTypes);
                return plain == null ? null : (View)plain.Invoke(null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public class MeasureSpec : Java.Lang.Object
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, [GeneratedEnum] MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & ModeMask);
            }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public virtual void AddView(View child)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.ParentGroup != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.ParentGroup = this;
            _children.Add(child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            if (child != null)
                child.LayoutParameters = @params;
            AddView(child);
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && _children.Remove(view))
                view.ParentGroup = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children)
                child.ParentGroup = null;
            _children.Clear();
        }

        internal override View FindTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in _children)
            {
                var found = child.FindTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }
        }
    }

    /// <summary>
    /// Makes the views of a layout resource from the app's layout XML (copied beside the phone, in
    /// layout/): each element becomes the stand-in view of its class (by the class's name; a plain
    /// ViewGroup or View when there is none), with the id its android:id names.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        /// <summary>Returns the layout, or root with the layout added to it when root is given.</summary>
        public virtual View Inflate(int resource, ViewGroup root)
        {
            var layout = Android.Content.Res.Resources.Find(resource);
            if (layout.Type != "Layout")
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            // aapt takes only lower-case file names.
            var view = Make(XElement.Load(Path.Combine(AppContext.BaseDirectory, "layout", layout.Name.ToLowerInvariant() + ".xml")));
            if (root == null)
                return view;
            root.AddView(view);
            return root;
        }

        private View Make(XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var name = element.Name.LocalName.Substring(element.Name.LocalName.LastIndexOf('.') + 1);
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = View.Create(type, _context);
            var id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = Android.Content.Res.Resources.Current.GetIdentifier(id.TrimStart('@', '+'), null, AndroidHost.PackageName);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Make(child));
            return view;
        }
    }

    public interface IMenu : IJavaObject
    {
        bool HasVisibleItems { get; }

        IMenuItem GetItem(int index);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
    }

    public interface ISurfaceHolderCallback : IJavaObject
    {
        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder : IJavaObject
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The stand-in phone's screen (see DisplayMetrics).</summary>
    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.SetToPhone();
        }
    }

    /// <summary>A view with a drawing surface. No surface is ever made here, so the holder's callbacks are only kept.</summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder { get; } = new SurfaceHolder();

        private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            private readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                if (callback != null)
                    _callbacks.Add(callback);
            }
        }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        private static readonly ViewConfiguration Instance = new ViewConfiguration();

        private ViewConfiguration()
        {
        }

        public static ViewConfiguration Get(Context context)
        {
            return Instance;
        }
    }

    /// <summary>An activity's window: its flags and its view tree (DecorView, holding the content frame).</summary>
    public class Window : Java.Lang.Object
    {
        private readonly Context _context;
        private ViewGroup _decor;
        private ViewGroup _content;

        internal Window(Context context)
        {
            _context = context;
        }

        public View DecorView => Decor;

        internal ViewGroup Decor
        {
            get
            {
                if (_decor == null)
                {
                    _decor = new ViewGroup(_context);
                    _content = new ViewGroup(_context) { Id = Android.Resource.Id.Content };
                    _decor.AddView(_content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                }
                return _decor;
            }
        }

        internal ViewGroup Content => Decor == null ? null : _content;

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }
    }
}
