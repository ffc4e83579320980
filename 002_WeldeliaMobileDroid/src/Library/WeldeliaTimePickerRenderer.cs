/*
 * Replaces the time picker's native control with a plain EditText that shows the time as 24-hour
 * HH:mm. A click, or gaining focus, opens a 24-hour TimePickerDialog. The renderer is the dialog's
 * listener: OnTimeSet writes the chosen time to the element's TimeProperty and refreshes the text.
 * The dialog is created on first display and reused afterwards.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Library;
using static Android.Widget.TimePicker;
using static Android.App.TimePickerDialog;
using Android.App;

namespace Weldelia.Mobile.Droid.Library
{
    public class WeldeliaTimePickerRenderer : TimePickerRenderer, IOnTimeSetListener
    {
        TimePickerDialog dialog;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            // A new EditText replaces the base control on every element change, before the
            // WeldeliaTimePicker check, so other picker types get a blank field.
            this.SetNativeControl(new EditText(Xamarin.Forms.Forms.Context));

            if (Control != null)
            {
                var timePicker = e.NewElement as WeldeliaTimePicker;
                if (timePicker == null)
                    return;

                Control.SetTextSize(ComplexUnitType.Sp, Math.Abs(timePicker.FontSize) < 0.1 ? 14 : timePicker.FontSize);

                Control.Click += Control_Click;
                // Today's date is only a carrier for DateTime formatting; seconds are dropped, so
                // 9:05:30 shows as 09:05.
                Control.Text = (new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day,
                               timePicker.Time.Hours, timePicker.Time.Minutes, 0)).ToString("HH:mm");

                // A null KeyListener stops keyboard input, so the time changes only through the
                // dialog.
                Control.KeyListener = null;
                Control.FocusChange += Control_FocusChange;
            }
        }

        void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ShowTimePicker();
            }
        }

        void Control_Click(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        void ShowTimePicker()
        {
            // Because the dialog is built once, its starting hour and minute come from the
            // element's Time at first display, or from the current time if the element is not a
            // WeldeliaTimePicker.
            if (dialog == null)
            {
                var timePicker = Element as WeldeliaTimePicker;
                dialog = timePicker == null
                    ? new TimePickerDialog(Xamarin.Forms.Forms.Context, this, DateTime.Now.Hour, DateTime.Now.Minute, true)
                    : new TimePickerDialog(Xamarin.Forms.Forms.Context, this, timePicker.Time.Hours, timePicker.Time.Minutes, true);
            }

            dialog.Show();
        }

        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            TimeSpan time = new TimeSpan(hourOfDay, minute, 0);

            Element?.SetValue(Xamarin.Forms.TimePicker.TimeProperty, time);

            if (Control == null)
                return;

            // In a TimeSpan format, hh is the 0 to 23 hours part, so 14:05 shows as 14:05,
            // matching the HH:mm text set on attach.
            Control.Text = time.ToString(@"hh\:mm");
        }
    }
}
