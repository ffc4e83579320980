/*
 * Gives each native multi-line editor the LongTextEntry drawable as its background once its
 * element is attached. The change is posted to the hosting activity's UI thread. Exceptions from
 * setup or from the posted delegate go to ErrorHelper.TratarErro with false.
 */
using System;
using Android.App;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Droid.Library
{
    public class LongTextEntryRenderer : Xamarin.Forms.Platform.Android.EditorRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            try
            {
                base.OnElementChanged(e);

                // With no control, or a Context that is not an Activity, the editor keeps its
                // default background.
                if (Control != null)
                {
                    (Context as Activity)?.RunOnUiThread(delegate
                    {
                        try
                        {
                            Control.SetBackgroundResource(Resource.Drawable.LongTextEntry);
                        }
                        catch (Exception e2)
                        {
                            ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
                        }
                    });
                }
            }
            catch (Exception e3)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e3, false);
            }
        }
    }
}
