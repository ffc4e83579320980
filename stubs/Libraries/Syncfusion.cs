// Stand-in for Syncfusion SfSchedule for Xamarin.Forms (a paid control, not served by any
// registry here): a month or day calendar over a collection of appointments. It works out the
// visible dates, raises the load and tap events the pages handle, and lets the phone's screen
// list and tap the appointments; drawing is the renderer's. Also Syncfusion.Data's IndexOf
// extension, the one the app calls on a sorted sequence or with an untyped item.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public enum ScheduleView
    {
        DayView,
        WeekView,
        WorkWeekView,
        MonthView
    }

    public class ScheduleAppointment : BindableObject
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string Notes { get; set; }

        public Color Color { get; set; }
    }

    public class ScheduleAppointmentCollection : ObservableCollection<ScheduleAppointment>
    {
    }

    public class AppointmentStyle
    {
        public Color BorderColor { get; set; }

        public double BorderCornerRadius { get; set; }

        public double BorderWidth { get; set; }

        public Color SelectionTextColor { get; set; }

        public Color TextColor { get; set; }

        public double TextSize { get; set; }
    }

    public class MonthCellStyle
    {
        public Color TextColor { get; set; }
    }

    public class ViewHeaderStyle
    {
        public Color BackgroundColor { get; set; }

        public Color DateTextColor { get; set; }

        public Color DayTextColor { get; set; }

        public Font DateTextStyle { get; set; }

        public Font DayTextStyle { get; set; }
    }

    public class DayLabelSettings
    {
        public string TimeFormat { get; set; }
    }

    public class DayViewSettings
    {
        public DayLabelSettings DayLabelSettings { get; set; }

        public Color NonWorkingHoursTimeSlotBorderColor { get; set; }

        public bool ShowAllDay { get; set; }

        public Color TimeSlotBorderColor { get; set; }

        public double TimeSlotBorderStrokeWidth { get; set; }

        public Color VerticalLineColor { get; set; }

        public double VerticalLineStrokeWidth { get; set; }

        public double WorkStartHour { get; set; }

        public double WorkEndHour { get; set; }
    }

    public class WeekViewSettings
    {
        public bool ShowAllDay { get; set; }
    }

    public class WorkWeekViewSettings
    {
        public bool ShowAllDay { get; set; }
    }

    public class MonthViewSettings
    {
        public int VisibleCellAppointmentsCount { get; set; }
    }

    public class AppointmentLoadedEventArgs : EventArgs
    {
        public ScheduleAppointment appointment { get; set; }

        public AppointmentStyle appointmentStyle { get; set; }
    }

    public class MonthCellLoadedEventArgs : EventArgs
    {
        public MonthCellStyle cellStyle { get; set; }

        public DateTime date { get; set; }

        public bool isToday { get; set; }

        public bool isNextMonthDate { get; set; }

        public bool isPreviousMonthDate { get; set; }
    }

    public class ScheduleTappedEventArgs : EventArgs
    {
        public DateTime datetime { get; set; }

        public object selectedAppointment { get; set; }
    }

    public class VisibleDatesChangedEventArgs : EventArgs
    {
        public List<DateTime> visibleDates { get; set; }
    }

    public class SfSchedule : View
    {
        public ScheduleView ScheduleView { get; set; }

        /// <summary>
        /// DataSource is a plain property rather than a bindable one as in SfSchedule, so a XAML
        /// binding to it never updates it.
        /// </summary>
        public object DataSource { get; set; }

        public string Locale { get; set; }

        public double HeaderHeight { get; set; }

        public double ViewHeaderHeight { get; set; }

        public ViewHeaderStyle ViewHeaderStyle { get; set; }

        public AppointmentStyle AppointmentStyle { get; set; }

        public DayViewSettings DayViewSettings { get; set; }

        public WeekViewSettings WeekViewSettings { get; set; }

        public WorkWeekViewSettings WorkWeekViewSettings { get; set; }

        public MonthViewSettings MonthViewSettings { get; set; }

        public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChangedEvent;

        public event EventHandler<AppointmentLoadedEventArgs> OnAppointmentLoadedEvent;

        public event EventHandler<MonthCellLoadedEventArgs> OnMonthCellLoadedEvent;

        public event EventHandler<ScheduleTappedEventArgs> ScheduleCellTapped;

        /// <summary>The month shown, or the day shown in the day view.</summary>
        public DateTime Date { get; private set; } = DateTime.Today;

        public List<DateTime> VisibleDates
        {
            get
            {
                // Week and work-week views get only the one date here, where SfSchedule shows
                // seven or five days.
                if (ScheduleView != ScheduleView.MonthView)
                    return new List<DateTime> { Date.Date };
                var first = new DateTime(Date.Year, Date.Month, 1);
                // The month grid always starts on a Sunday and spans six weeks, because no
                // first-day-of-week setting applies, while SfSchedule has one.
                var start = first.AddDays(-(int)first.DayOfWeek);
                return Enumerable.Range(0, 42).Select(i => start.AddDays(i)).ToList();
            }
        }

        /// <summary>The appointments of the visible dates, each styled by the page as it loads.</summary>
        public List<ScheduleAppointment> VisibleAppointments
        {
            get
            {
                var dates = VisibleDates;
                var first = dates.First();
                var end = dates.Last().AddDays(1);
                // Only ScheduleAppointment items are read, so a DataSource of other objects gives
                // no appointments, where SfSchedule can map custom objects through
                // AppointmentMapping.
                var list = (DataSource as IEnumerable<ScheduleAppointment> ?? Enumerable.Empty<ScheduleAppointment>())
                    .Where(a => a.StartTime < end && a.EndTime >= first).OrderBy(a => a.StartTime).ToList();
                // The page's loaded handler runs again on every read of this property, each time
                // with a fresh style.
                foreach (var appointment in list)
                    OnAppointmentLoadedEvent?.Invoke(this, new AppointmentLoadedEventArgs { appointment = appointment, appointmentStyle = new AppointmentStyle() });
                return list;
            }
        }

        public void NavigateTo(DateTime date)
        {
            Date = date;
            var dates = VisibleDates;
            if (ScheduleView == ScheduleView.MonthView)
            {
                foreach (var day in dates)
                    OnMonthCellLoadedEvent?.Invoke(this, new MonthCellLoadedEventArgs
                    {
                        cellStyle = new MonthCellStyle(),
                        date = day,
                        isToday = day == DateTime.Today,
                        isPreviousMonthDate = day < new DateTime(date.Year, date.Month, 1),
                        isNextMonthDate = day > new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1)
                    });
            }
            VisibleDatesChangedEvent?.Invoke(this, new VisibleDatesChangedEventArgs { visibleDates = dates });
        }

        /// <summary>A tap on a date cell, or on one of its appointments.</summary>
        public void Tap(DateTime datetime, ScheduleAppointment appointment)
        {
            ScheduleCellTapped?.Invoke(this, new ScheduleTappedEventArgs { datetime = datetime, selectedAppointment = appointment });
        }
    }
}

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>The position of the item in the sequence, or -1.</summary>
        public static int IndexOf(this System.Collections.IEnumerable source, object item)
        {
            var index = 0;
            foreach (var current in source)
            {
                if (Equals(current, item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
