/*
 * Styles each native single-line entry for a dark background: white text, white-smoke hint text
 * and the blackentry drawable. The styling is set directly, not posted to the UI thread. A null
 * control skips it, and exceptions go to ErrorHelper.TratarErro with false.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Entry = Xamarin.Forms.Entry;
using Color = Android.Graphics.Color;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaBlackEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    Control.SetTextColor(Color.White);
                    Control.SetHintTextColor(Color.WhiteSmoke);
                    Control.SetBackgroundResource(Resource.Drawable.blackentry);
                }
            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }
        }
    }
}
