/*
 * Sets every native list to single choice. For a WeldeliaListView it also ties StackFromBottom to
 * the Chat property, so the list fills from the bottom when Chat is true. The value is copied at
 * attach time, then kept in sync by a PropertyChanged handler that reacts only to Chat changes.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaListViewRenderer : Xamarin.Forms.Platform.Android.ListViewRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    // Single choice applies to every list, not only to WeldeliaListView.
                    Control.ChoiceMode = ChoiceMode.Single;

                    var listview = e.NewElement as WeldeliaListView;
                    if (listview != null)
                    {
                        Control.StackFromBottom = listview.Chat;

                        listview.PropertyChanged += (sender, args) =>
                        {
                            if (args.PropertyName == nameof(WeldeliaListView.Chat))
                            {
                                // The sender is cast again instead of reusing listview; a sender
                                // of any other type is ignored.
                                var list = sender as WeldeliaListView;
                                if (list != null)
                                {
                                    Control.StackFromBottom = list.Chat;
                                }
                            }
                        };
                    }
                }
            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }

        }
    }
}
