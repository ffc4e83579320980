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

            // The locale is split at "-", so it must look like "pt-BR"; a value with no dash fails
            // on v[1].
            if (e.NewElement == null || Control == null) return;

            var v = e.NewElement.Locale.Split(Convert.ToChar("-"));
            Control.Locale = new Locale(v[0], v[1]); //Android apenas

        }
    }

}
