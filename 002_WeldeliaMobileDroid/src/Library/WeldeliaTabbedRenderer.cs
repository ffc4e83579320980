/*
 * Customizes the Android tab bar of a WeldeliaTabbedPage and keeps per-tab badge labels in sync
 * with the page. When a new element is attached, it reads the base renderer's private tab layout
 * by reflection and subscribes to the page's ChangeBadge event. It then clears every tab label and
 * gives each tab with a file icon an inflated badge layout, so later badge updates can find the
 * badge text. Every step catches its exceptions and passes them to ErrorHelper.TratarErro, so a
 * failure leaves the default tabs rather than crashing.
 */
using System;
using System.Reflection;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaTabbedRenderer : TabbedPageRenderer
    {
        private int currentIndex;
        private WeldeliaTabbedPage tabbedPage;
        private TabLayout _myTabLayout;

        public WeldeliaTabbedRenderer()
        {
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);
        }

        /// <summary>
        /// Sets icons on the legacy ActionBar tabs, pairing tab i with child page i and resolving
        /// each icon file name as a drawable resource of the app package; GetIdentifier yields 0
        /// when no drawable has that name.
        /// </summary>
        private void SetTabIcons()
        {
            try
            {
                var element = Element;

                if (element == null)
                    return;

                var activity = Context as Android.App.Activity;

                if (activity != null && activity.ActionBar != null && activity.ActionBar.TabCount > 0)
                {
                    for (int i = 0; i < element.Children.Count; i++)
                    {
                        var tab = activity.ActionBar.GetTabAt(i);
                        var page = element.Children[i];

                        if (tab != null && page != null && page.Icon != null)
                        {
                            int ix = Context.Resources.GetIdentifier(page.Icon.File, "drawable", Context.PackageName);
                            tab.SetIcon(ix);

                            // Clearing the text leaves the tab showing only its icon.
                            tab.SetText(string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "SetTabIcons", ex, false);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            try
            {
                // The base class keeps its TabLayout in a private field, so it is fetched by
                // reflection; if no such field exists, GetField returns null and the next line
                // throws into the catch below.
                var tabLayout = typeof(TabbedPageRenderer).GetField("_tabLayout",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                _myTabLayout = (TabLayout) tabLayout.GetValue(this);

                var oldElement = e.OldElement;
                if (e.NewElement != null)
                {
                    tabbedPage = (WeldeliaTabbedPage) e.NewElement;
                    // Subscribed before the count check, so badge updates still arrive when the
                    // custom views below are skipped.
                    tabbedPage.ChangeBadge += TabbedPageOnChangeBadge;

                    // Tabs are matched to child pages by index, so customizing is skipped unless
                    // the layout already holds one tab per child.
                    if (_myTabLayout.TabCount != Element.Children.Count)
                        return;

                    _myTabLayout.SetSelectedTabIndicatorColor(Element.BarTextColor.ToAndroid());
                    for (var i = 0; i < Element.Children.Count; i++)
                    {
                        _myTabLayout.GetTabAt(i).SetText(string.Empty); // workaround to avoid the icon color change when the label is null

                        var icon = Element.Children[i].Icon as FileImageSource;
                        // Only tabs whose icon converts to a non-empty string get the custom view;
                        // the others keep their emptied label.
                        if (!string.IsNullOrEmpty(icon))
                        {
                            var view = ((Android.App.Activity) Context).LayoutInflater.Inflate(
                                Resource.Layout.tab_custom_badge, null);
                            var imgNfe = view.FindViewById<AppCompatImageView>(Android.Resource.Id.Icon);
                            imgNfe.SetPadding(4, 4, 4, 4);
                            var resourceId = ResourceManager.GetDrawableByName(icon.File);
                            imgNfe.SetImageResource(resourceId);

                            // The inflated view supplies the badge_text view that
                            // TabbedPageOnChangeBadge looks up later.
                            _myTabLayout.GetTabAt(i).SetCustomView(view);
                        }
                    }

                    _myTabLayout.GetTabAt(0).Select();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnElementChanged", ex, false);
            }
        }

        /// <summary>
        /// Copies the page's Badges onto the tab badge views on the UI thread, pairing badges with
        /// tabs in order. A null or empty badge hides its view, and any other value shows it with
        /// that text. Tabs without a custom view are skipped through the null-conditional lookups.
        /// For example, with 3 tabs and badges "", "5", "2", "9", tab 0 is hidden, tabs 1 and 2
        /// show 5 and 2, and the loop stops before "9".
        /// </summary>
        private void TabbedPageOnChangeBadge()
        {
            try
            {
                var activity = Forms.Context as Android.App.Activity;

                if (_myTabLayout == null || activity == null)
                    return;

                // View changes must run on the UI thread; the lambda runs later, outside this try
                // block.
                activity.RunOnUiThread(() =>
                {
                    var i = 0;
                    foreach (var badge in tabbedPage.Badges)
                    {
                        var txtBadge = _myTabLayout.GetTabAt(i)?.CustomView?.FindViewById<TextView>(Resource.Id.badge_text);
                        if (txtBadge != null && string.IsNullOrEmpty(badge))
                        {
                            txtBadge.Visibility = ViewStates.Gone;
                        }
                        else if (txtBadge != null)
                        {
                            txtBadge.Visibility = ViewStates.Visible;
                            txtBadge.Text = badge;
                        }

                        i++;

                        // Stops once every tab has been visited, so extra badges are ignored.
                        if (_myTabLayout.TabCount == i)
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TabbedPageOnChangeBadge", ex, false);
            }
        }
    }
}
