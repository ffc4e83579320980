/*
 * Sets the native picker's text size, in scaled pixels, from a WeldeliaPicker's FontSize when the
 * element is attached. Plain Picker elements keep the default size. Exceptions go to
 * ErrorHelper.TratarErro with false.
 */
using System;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Xamarin.Forms.Platform.Android.AppCompat;
using Picker = Xamarin.Forms.Picker;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaPickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    var picker = e.NewElement as WeldeliaPicker;
                    if (picker == null)
                        return;

                    // A FontSize whose absolute value is under 0.1 counts as unset and gives 14
                    // sp; 16 gives 16.
                    Control.SetTextSize(ComplexUnitType.Sp, Math.Abs(picker.FontSize) < 0.1 ? 14 : picker.FontSize);
                }
            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }
        }
    }
}
