// Stand-in for the Android half of Xamarin.Forms (Xamarin.Forms.Platform.Android and Xamarin.Forms.Forms): the Forms activity and the renderer bases that the Android part extends.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AAppCompatButton = Android.Support.V7.Widget.AppCompatButton;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using ABundle = Android.OS.Bundle;
using AEditText = Android.Widget.EditText;
using AListView = Android.Widget.ListView;
using AResources = Android.Content.Res.Resources;
using ASearchView = Android.Widget.SearchView;
using AndroidHost = Android.App.AndroidHost;
using ACanvas = Android.Graphics.Canvas;
using ATabLayout = Android.Support.Design.Widget.TabLayout;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity given to Init.</summary>
        public static AContext Context { get; private set; }

        public static void Init(AContext activity, ABundle bundle)
        {
            // Only the activity is kept and the bundle is ignored; the Xamarin.Forms Init also
            // sets up the platform services and renderer registration, which this stub replaces
            // with PhoneScreen.Install.
            Context = activity;
            Xamarin.Forms.Platform.Android.PhoneScreen.Install();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        /// <summary>The application given to LoadApplication (also Xamarin.Forms.Application.Current).</summary>
        public Application FormsApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            FormsApplication = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            PhoneScreen.Update();
        }

        /// <summary>
        /// The back button goes to the modal on top, else to the main page; when neither takes
        /// it, the activity finishes as Android does.
        /// </summary>
        public override void OnBackPressed()
        {
            var navegacao = Application.Current?.MainPage?.Navigation;
            var modal = navegacao?.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    navegacao.PopModalAsync();
                return;
            }
            if (Application.Current?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// A native view for a Forms element. SetElement attaches the element: it raises OnElementChanged
    /// and, until the next element, forwards the element's property changes to OnElementPropertyChanged.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer() : this(Forms.Context)
        {
        }

        protected VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// A renderer whose native view is Control. When an element is attached and there is no control
    /// yet, CreateNativeControl makes one of type TNativeView (with its (Context) or parameterless
    /// constructor) and it becomes the renderer's only child.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer()
        {
        }

        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl()
        {
            return AView.Create(typeof(TNativeView), Context) as TNativeView;
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
            {
                control.ParentGroup?.RemoveView(control);
                AddView(control);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                    SetNativeControl(control);
            }
            base.OnElementChanged(e);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            Control?.Layout(0, 0, r - l, b - t);
        }
    }

    public class FormsEditText : AEditText
    {
        public FormsEditText(AContext context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer()
        {
        }

        public EntryRenderer(AContext context) : base(context)
        {
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer()
        {
        }

        public EditorRenderer(AContext context) : base(context)
        {
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, AEditText>
    {
        public DatePickerRenderer()
        {
        }

        public DatePickerRenderer(AContext context) : base(context)
        {
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, AEditText>
    {
        public PickerRenderer()
        {
        }

        public PickerRenderer(AContext context) : base(context)
        {
        }
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, AEditText>
    {
        public TimePickerRenderer()
        {
        }

        public TimePickerRenderer(AContext context) : base(context)
        {
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer()
        {
        }

        public ListViewRenderer(AContext context) : base(context)
        {
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, ASearchView>
    {
        public SearchBarRenderer()
        {
        }

        public SearchBarRenderer(AContext context) : base(context)
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer()
        {
        }

        public PageRenderer(AContext context) : base(context)
        {
        }
    }

    /// <summary>Makes the native view of a list cell.</summary>
    public class CellRenderer
    {
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            return GetCellCore(item, convertView, parent, context);
        }

        /// <summary>Reuses convertView, or makes an empty container for the cell.</summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            return convertView ?? new AViewGroup(context);
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
        public ViewCellRenderer()
        {
        }

        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            // The cell's item is ignored, so a ViewCell's View is never put into the row, unlike
            // Xamarin.Forms, which renders that View into the cell.
            return convertView ?? new AViewGroup(context);
        }
    }

    public static class ColorExtensions
    {
        /// <summary>Each channel scaled to 0-255; Color.Default (all channels -1) gives transparent black.</summary>
        public static AColor ToAndroid(this Color self)
        {
            static int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return new AColor(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }

    public static class ResourceManager
    {
        /// <summary>The app's drawable id for a file name such as "chat.png" (the extension is dropped).</summary>
        public static int GetDrawableByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return 0;
            return AResources.Current.GetIdentifier(Path.GetFileNameWithoutExtension(name), "drawable", AndroidHost.PackageName);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class ButtonRenderer : ViewRenderer<Button, AAppCompatButton>
    {
        public ButtonRenderer()
        {
        }

        public ButtonRenderer(AContext context) : base(context)
        {
        }
    }

    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer()
        {
        }

        public NavigationPageRenderer(AContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// Shows the pages' tabs in a TabLayout (the private field _tabLayout), one tab per child page with
    /// its title; selecting a tab makes its page the current one.
    /// </summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        private ATabLayout _tabLayout;

        public TabbedPageRenderer()
        {
        }

        public TabbedPageRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// Tabs are built once, when an element is attached: later changes to Children, a page's
        /// Title or CurrentPage are not reflected, and the pages themselves are not shown. The
        /// Xamarin.Forms renderer follows those changes and also hosts the page content.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            if (_tabLayout != null)
            {
                RemoveView(_tabLayout);
                _tabLayout = null;
            }
            var page = e.NewElement;
            if (page != null)
            {
                _tabLayout = new ATabLayout(Context);
                foreach (var child in page.Children)
                    _tabLayout.AddTab(_tabLayout.NewTab().SetText(child.Title));
                _tabLayout.TabSelected = index =>
                {
                    if (index < page.Children.Count)
                        page.CurrentPage = page.Children[index];
                };
                AddView(_tabLayout);
            }
            base.OnElementChanged(e);
        }

        protected override void DispatchDraw(ACanvas canvas)
        {
            base.DispatchDraw(canvas);
        }
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
