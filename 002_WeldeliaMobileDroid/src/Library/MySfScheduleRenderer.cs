using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Syncfusion.SfSchedule.XForms;
using Java.Util;
using System;

namespace Weldelia.Mobile.Droid.Library
{
    public class MySfScheduleRenderer : SfScheduleRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SfSchedule> e)
        {
            base.OnElementChanged(e);

            // The locale is split at "-", e.g. "pt-BR"; a value with no dash uses the language
            // alone.
            if (e.NewElement == null || Control == null) return;

            var v = e.NewElement.Locale.Split(Convert.ToChar("-"));
            Control.Locale = v.Length > 1 ? new Locale(v[0], v[1]) : new Locale(v[0]); //Android apenas

        }
    }

}
