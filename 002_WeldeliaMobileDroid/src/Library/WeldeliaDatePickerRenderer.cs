/*
 * Sets the native date picker's text size, in scaled pixels, from a WeldeliaDatePicker's FontSize
 * when the element is attached. Other DatePicker types keep the default size. Exceptions go to
 * ErrorHelper.TratarErro with false.
 */
using System;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Xamarin.Forms.Platform.Android.AppCompat;
using DatePicker = Android.Widget.DatePicker;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaDatePickerRenderer : Xamarin.Forms.Platform.Android.DatePickerRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    var datePicker = e.NewElement as WeldeliaDatePicker;
                    if (datePicker == null)
                        return;

                    // A FontSize within 0.1 of zero counts as unset and gives 14 sp; for example 0
                    // gives 14, and 18 stays 18.
                    Control.SetTextSize(ComplexUnitType.Sp, Math.Abs(datePicker.FontSize) < 0.1 ? 14 : datePicker.FontSize);
                }
            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }
        }
    }
}
