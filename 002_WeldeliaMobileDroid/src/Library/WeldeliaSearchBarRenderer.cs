/*
 * On first attach, restyles the Android SearchView behind a SearchBar for a dark theme. It sets
 * plain text input, a custom search icon, a white-on-dark text field with the blackentry
 * background, and a transparent plate. Each inner part is found by resolving its framework id by
 * name at run time and looking it up in the view tree. The close button also runs the
 * WeldeliaSearchBar's OnCancel command.
 */
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Color = Android.Graphics.Color;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaSearchBarRenderer : SearchBarRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            // Styling and the close handler are applied only for the first element, so a reattach
            // adds no second Click handler.
            if (e.OldElement != null || Element == null)
                return;

            try
            {
                SearchView searchView = Control;

                searchView.SetInputType(Android.Text.InputTypes.ClassText);

                // GetIdentifier returns 0 for an unknown name. The lookup then yields null, the
                // next call throws, and the catch skips every step after that point.
                int searchIconId = searchView.Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
                var searchIcon = searchView.FindViewById(searchIconId) as ImageView;
                searchIcon.SetImageResource(Resource.Drawable.search_icon);
                // Layout(0, 0, 0, 0) gives the icon empty bounds at that moment; a later layout
                // pass can set them again.
                searchIcon.Layout(0, 0, 0, 0);

                int closeButtonId = searchView.Context.Resources.GetIdentifier("android:id/search_close_btn", null, null);
                var closeButton = searchView.FindViewById(closeButtonId) as ImageView;

                // Closing the search runs the element's OnCancel command, so the element must be a
                // WeldeliaSearchBar.
                closeButton.Click += (sender, args) => { (Element as WeldeliaSearchBar).OnCancel.Execute(true); };

                int searchTextViewId = searchView.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
                var searchTextView = searchView.FindViewById(searchTextViewId) as EditText;
                searchTextView.SetBackgroundResource(Resource.Drawable.blackentry);
                searchTextView.SetTextColor(Color.White);
                searchTextView.SetHintTextColor(Color.LightGray);
                searchTextView.SetHighlightColor(Color.White);

                int plateId = searchView.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
                searchView.FindViewById(plateId).SetBackgroundColor(Color.Transparent);

            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }

        }

        protected override void OnElementPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var control = Control;
        }
    }
}
