/*
 * Shows the agenda view model's appointments in a month calendar that is built in code rather than
 * declared in XAML. When the binding context is set, the page takes its view model, sets a loaded
 * window from six months before to six months after today, and calls Init. It listens for
 * Appointments changes and copies the collection into the calendar on the main thread. The
 * calendar is rebuilt on each appearance on Android, and only on the first appearance elsewhere.
 * Taps, month changes and iOS cell colouring are handled here, and moving past the loaded window
 * reloads a new one on a background task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.PageFactory;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.ViewModels;


using Syncfusion.SfSchedule.XForms;
using Acr.UserDialogs;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class AgendaCalendarioViewPage : ContentPage, IBasePage<AgendaCalendarioViewModel>
    {
        /// <summary>
        /// Null until the binding context yields a view model, so the handlers check it; the
        /// Appointments handler replaces it with the sender.
        /// </summary>
        private AgendaCalendarioViewModel model;

        /// <summary>
        /// Null before the first OnAppearing and, on Android, after each OnDisappearing; the null
        /// checks across the page depend on this.
        /// </summary>
        private SfSchedule Schedule { get; set; }

        public AgendaCalendarioViewPage ()
        {
			try
			{
				InitializeComponent ();

				NavigationPage.SetHasNavigationBar(this, true);
				NavigationPage.SetBackButtonTitle(this, string.Empty);
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "contrutor", err, false);
			}
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged ();

			try
			{
				// Connect model to page.
				this.model = this.GetPageModel();

				if (this.model == null)
					return;

				// A new handler is added on every binding-context change; it reacts only to the
				// Appointments property.
				model.PropertyChanged += delegate (object sender, System.ComponentModel.PropertyChangedEventArgs args) {
					if (args.PropertyName == "Appointments")
					{
						var item = sender as AgendaCalendarioViewModel;
						// Changes that arrive before the calendar exists are dropped;
						// CriarSchedule reads Appointments directly when it builds the calendar.
						if (item == null || Schedule == null)
							return;
						model = item;

						// Init may run on a background task (see the visible-dates handler), so
						// the control is touched only on the main thread, and Schedule is checked
						// again because it may have been cleared in between.
						Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
						{
							if (Schedule != null)
								Schedule.DataSource = item.Appointments;
						});
					}
				};

				// Example: if the UTC date is 10 April, the window runs from 10 October of the
				// previous year to 10 October.
				model.DataAtual = DateTime.UtcNow.Date;
				model.DataInicial = model.DataAtual.Date.AddMonths(-6);
				model.DataFinal = model.DataAtual.Date.AddMonths(6);

				model.Init(model.DataInicial, model.DataFinal);
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "OnBindingContextChanged", err, false);
			}
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();

			try
			{
				// On Android the calendar is always rebuilt, because OnDisappearing drops it
				// there; other platforms reload the same window and rebind the existing control.
				if (Device.OS == TargetPlatform.Android || Schedule == null)
				{
					CriarSchedule();
				}
				else if (model != null)
				{
					model.Init(model.DataInicial, model.DataFinal);
					Schedule.DataSource = model.Appointments;
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "OnAppearing", err, false);
			}
        }

		protected override void OnDisappearing()
		{
			try
			{
				if (Schedule == null)
					return;

				if (Device.OS == TargetPlatform.Android)
				{
					// Handlers are detached before the reference is dropped, so the discarded
					// control no longer calls into this page.
					Schedule.OnAppointmentLoadedEvent -= Schedule_OnAppointmentLoadedEvent;
					Schedule.OnMonthCellLoadedEvent -= Schedule_OnMonthCellLoadedEvent;
					Schedule.VisibleDatesChangedEvent -= Schedule_OnVisibleDatesChangedEvent;
					Schedule.ScheduleCellTapped -= Schedule_OnScheduleCellTapped;
					Schedule = null;
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "OnDisappearing", err, false);
			}

			base.OnDisappearing();
		}

        private void CriarSchedule ()
        {
			try
			{
				// HeaderHeight 0 hides the built-in header; it is set again after the style below.
				Schedule = new SfSchedule
				{
					ScheduleView = ScheduleView.MonthView,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HeaderHeight = 0
				};

				if (Device.OS == TargetPlatform.Android)
				{
					Schedule.ViewHeaderHeight = 150;
				}

				// The calendar locale comes from the "CultureInfo" string resource.
				Schedule.Locale = FormatHelper.GetString("CultureInfo");

				Schedule.ViewHeaderStyle = new ViewHeaderStyle
				{
					BackgroundColor = Color.FromHex("#eeeeee"),
				};
				Schedule.HeaderHeight = 0;

				// A month cell shows up to five appointments.
				Schedule.MonthViewSettings = new MonthViewSettings()
				{
					VisibleCellAppointmentsCount = 5,
				};

				Schedule.WeekViewSettings = new WeekViewSettings()
				{
					ShowAllDay = true,
				};

				Schedule.WorkWeekViewSettings = new WorkWeekViewSettings()
				{
					ShowAllDay = true,
				};

				Schedule.OnMonthCellLoadedEvent += Schedule_OnMonthCellLoadedEvent;
				Schedule.VisibleDatesChangedEvent += Schedule_OnVisibleDatesChangedEvent;
				Schedule.ScheduleCellTapped += Schedule_OnScheduleCellTapped;

				// Clearing first keeps a single calendar in the panel when it is rebuilt.
				PnlSchedule.Children.Clear();
				PnlSchedule.Children.Add(Schedule);

				if (model == null)
					return;

				Schedule.DataSource = model.Appointments;
				// Returns to the last recorded DataAtual, so a rebuilt Android calendar reopens on
				// the month the user was viewing.
				Schedule.NavigateTo(model.DataAtual);
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "CriarSchedule", err, false);
			}
        }

		private void Schedule_OnAppointmentLoadedEvent(object sender, AppointmentLoadedEventArgs args)
		{
			try
			{
				if (args.appointmentStyle != null)
				{
					args.appointmentStyle.TextColor = Color.White;
					args.appointmentStyle.TextSize = 12;
					args.appointmentStyle.BorderColor = Color.FromHex("#333333");
					args.appointmentStyle.BorderWidth = 1;
					args.appointmentStyle.BorderCornerRadius = 5;
					args.appointmentStyle.SelectionTextColor = Color.White;

					// Text is white by default; an appointment bound to a CompromissoMobileModel
					// uses that model's CorTexto instead.
					var comp = args.appointment.BindingContext as CompromissoMobileModel;
					if (comp != null)
					{
						args.appointmentStyle.TextColor = comp.CorTexto;
					}
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnOnAppointmentLoadedEvent", err, false);
			}
		}

		private void Schedule_OnScheduleCellTapped(object sender, ScheduleTappedEventArgs args)
		{
			var schedule = sender as SfSchedule;
			if (schedule == null)
				return;

			try
			{
				{
					if (model != null)
					{
						// In month view a tap selects the day, using the date part only. In other
						// views a tapped appointment is opened, and a tapped empty slot creates an
						// appointment at that time.
						if (schedule.ScheduleView == ScheduleView.MonthView)
						{
							if (model.SelecionarDiaCommand.CanExecute(args.datetime.Date))
								model.SelecionarDiaCommand.Execute(args.datetime.Date);
						}
						else
						{
							var comp = args.selectedAppointment as ScheduleAppointment;
							if (comp != null)
							{
								if (model.SelecionarCompCommand.CanExecute(comp))
									model.SelecionarCompCommand.Execute(comp);
							}
							else
							{
								// Slots earlier than the local current time only show an alert,
								// and no appointment is added.
								if (args.datetime < DateTime.Now) 
								{
									UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CompromissoNoPassado"));
									return;
								}

								if (model.AdicionarCommand.CanExecute(args.datetime))
									model.AdicionarCommand.Execute(args.datetime);
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnScheduleCellTapped", err, false);
			}
		}

		private void Schedule_OnVisibleDatesChangedEvent(object sender, VisibleDatesChangedEventArgs args)
		{
			var schedule = sender as SfSchedule;
			if (schedule == null)
				return;

			try
			{
				if(schedule.ScheduleView == ScheduleView.MonthView)
				{
					// Month notifications with fewer than two dates are ignored.
					if (args.visibleDates.Count < 2)
						return;
					
					// The middle date is taken as the current day. For example, with 42 visible
					// cells, index 21 is always inside the displayed month, because the month
					// starts within the first seven cells and has at least 28 days.
					var dia = args.visibleDates[args.visibleDates.Count / 2];

					model.DataAtual = dia;

					// A reload happens only when the visible grid leaves the loaded window; the
					// new twelve-month window is centred on the middle date. The results come back
					// through the Appointments handler.
					if (args.visibleDates.First().Date < model.DataInicial || args.visibleDates.Last().Date > model.DataFinal)
					{
						model.DataInicial = dia.Date.AddMonths(-6);
						model.DataFinal = dia.Date.AddMonths(6);

						System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							model.Init(model.DataInicial, model.DataFinal);
						});
					}
				}
				else
				{
					if (args.visibleDates.Count == 0)
						return;

					// Outside month view, the first visible date becomes the current day.
					var dia = args.visibleDates.FirstOrDefault();

					if (model == null)
						return;

					model.DataAtual = dia;
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnVisibleDatesChangedEvent", err, false);
			}
		}

		private void Schedule_OnMonthCellLoadedEvent (object sender, MonthCellLoadedEventArgs args)
		{
			// Cell colouring is applied only on iOS.
			if (Device.OS != TargetPlatform.iOS)
				return;

			try
			{
				// Today's colour takes priority; days from the neighbouring months keep the
				// default colour, and Saturdays and Sundays use the special-day colour.
				if (args.isToday)
				{
					args.cellStyle.TextColor = FormatHelper.Style.GetColorTag("Calendario_hojeTexto");
				}
				else if (!args.isPreviousMonthDate && !args.isNextMonthDate)
				{
					if (args.date.DayOfWeek == DayOfWeek.Sunday || args.date.DayOfWeek == DayOfWeek.Saturday)
						args.cellStyle.TextColor = FormatHelper.Style.GetColorTag("Calendario_diaEspecial");
					else
						args.cellStyle.TextColor = FormatHelper.Style.GetColorTag("Calendario_diaComum");
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnMonthCellLoadedEvent", err, false);
			}
		}
    }
}
