/*
 * Once the renderer gets its element, the native button's background is replaced with the
 * btn_clear drawable. The change is posted to the UI thread through the hosting activity. Any
 * exception, whether raised during setup or inside the posted delegate, goes to
 * ErrorHelper.TratarErro with false and is not rethrown.
 */
using System;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using WeldeliaButton = Xamarin.Forms.Button;

namespace Weldelia.Mobile.Droid.Library
{
    public class ButtonNoBorderRenderer : Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<WeldeliaButton> e)
        {
            try
            {
                base.OnElementChanged(e);

                // If Control is null, or Context is not an Activity, nothing is posted and the
                // button keeps its default background.
                if (Control != null)
                {
                    (Context as Activity)?.RunOnUiThread(delegate
                    {
                        try
                        {
                            Control.SetBackgroundResource(Resource.Drawable.btn_clear);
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
