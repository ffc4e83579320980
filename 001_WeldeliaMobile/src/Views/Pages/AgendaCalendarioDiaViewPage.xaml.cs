/*
 * Builds a Syncfusion SfSchedule in day view at runtime, puts it in PnlSchedule, and keeps its
 * DataSource in step with the view model's Appointments. OnBindingContextChanged listens for
 * Appointments changes and pushes the new collection to the control on the main thread. The
 * _retorno flag is set by a cell tap before a command runs. While it is set, OnDisappearing keeps
 * the control and the next OnAppearing only rebinds data instead of rebuilding. Scrolling updates
 * DataAtual and, once the visible dates leave the DataInicial–DataFinal window, widens the window
 * and calls Init on a background task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using DLToolkit.PageFactory;

using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Mobile.Helpers;
using Xamarin.Forms.Xaml;
using Syncfusion.SfSchedule.XForms;
using Acr.UserDialogs;

namespace Weldelia.Mobile.Views.Pages
{
	public partial class AgendaCalendarioDiaViewPage : ContentPage, IBasePage<AgendaCalendarioDiaViewModel>
	{
		/// <summary>
		/// Set by a cell tap and cleared by OnAppearing; while true, the existing schedule is
		/// reused rather than torn down and recreated.
		/// </summary>
		bool _retorno;
		AgendaCalendarioDiaViewModel model;

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			try
			{
				model = this.GetPageModel();
				if (model == null)
					return;
				
				// A handler is added on each binding-context change and never removed. It takes
				// the sender as the model and marshals the DataSource assignment to the UI thread,
				// so changes raised off that thread, such as during the background Init calls,
				// still reach the control correctly.
				model.PropertyChanged += (sender, args) => 
				{
					if(args.PropertyName == "Appointments")
					{
						var vm = sender as AgendaCalendarioDiaViewModel;
						if (vm == null || Schedule == null)
							return;
						
						model = vm;
						Device.BeginInvokeOnMainThread(() => 
						{
							// Schedule is checked again inside the callback because OnDisappearing
							// can set it to null before the queued action runs.
							if (Schedule != null)
								Schedule.DataSource = vm.Appointments;
						});
					}
				};
			}
			catch(Exception ex)
			{
				ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, false);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			
			try
			{
				// Return path: keep the existing control and only rebind Appointments. In every
				// other case, including the first appearance and after the control was dropped, a
				// new schedule is built.
				if(_retorno && Schedule != null)
				{
					_retorno = false;
					if (model == null)
						return;
					
					Schedule.DataSource = model.Appointments;
				}
				else
				{
					CriarSchedule();
				}
			}
			catch(Exception ex)
			{
				ErrorHelper.TratarErro(this, "OnAppearing", ex, false);
			}
		}

		protected override void OnDisappearing()
		{
			try
			{
				// When leaving without a tap-driven navigation, handlers are detached and the
				// reference cleared so the next appearance builds a fresh control. When _retorno
				// is set, the control is left intact for the return.
				if(!_retorno)
				{
					if (Schedule == null)
						return;

					Schedule.OnAppointmentLoadedEvent -= Schedule_OnAppointmentLoadedEvent;
					Schedule.OnMonthCellLoadedEvent -= Schedule_OnMonthCellLoadedEvent;
					Schedule.VisibleDatesChangedEvent -= Schedule_OnVisibleDatesChangedEvent;
					Schedule.ScheduleCellTapped -= Schedule_OnScheduleCellTapped;
					Schedule = null;
				}
			}
			catch(Exception ex)
			{
				ErrorHelper.TratarErro(this, "OnDisappearing", ex, false);
			}
			
			base.OnDisappearing();
		}

		SfSchedule Schedule { get; set; }

		public AgendaCalendarioDiaViewPage()
		{
			try
			{
				InitializeComponent();

				NavigationPage.SetHasNavigationBar(this, true);
				NavigationPage.SetBackButtonTitle(this, string.Empty);
			}
			catch(Exception erro)
			{
				ErrorHelper.TratarErro(this, "contrutor", erro, false);
			}
		}

		void CriarSchedule()
		{
			try
			{
				// The control starts hidden and becomes visible only after a model is bound. If
				// model is null, it stays in the panel invisible and without data.
				Schedule = new SfSchedule
				{
					ScheduleView = ScheduleView.DayView
				};
				Schedule.HorizontalOptions = LayoutOptions.FillAndExpand;
				Schedule.VerticalOptions = LayoutOptions.FillAndExpand;
				Schedule.HeaderHeight = 0;
				Schedule.IsVisible = false;

				// Only Android gets a fixed view header height; other platforms keep the control's
				// default.
				if(Device.OS == TargetPlatform.Android)
				{
					Schedule.ViewHeaderHeight = 150;
				}
				
				Schedule.Locale = FormatHelper.GetString("CultureInfo");
				Schedule.WeekViewSettings = new WeekViewSettings
				{
					ShowAllDay = true
				};
				Schedule.WorkWeekViewSettings = new WorkWeekViewSettings
				{
					ShowAllDay = true
				};
				Schedule.ViewHeaderStyle = new ViewHeaderStyle()
				{
					DateTextColor = Color.Black,
					DayTextColor = Color.Black,
					BackgroundColor = Color.FromHex("#eeeeee"),
					DayTextStyle = Font.SystemFontOfSize(15),
					DateTextStyle = Font.SystemFontOfSize(10)
				};
				Schedule.DayViewSettings = new DayViewSettings
				{
					WorkStartHour = 7,
					WorkEndHour = 18,
					ShowAllDay = true,

					NonWorkingHoursTimeSlotBorderColor = FormatHelper.Style.Colors.LinhaDivisoria,
					TimeSlotBorderColor = FormatHelper.Style.Colors.LinhaDivisoria,
					TimeSlotBorderStrokeWidth = 1,

					VerticalLineColor = Color.Transparent,
					VerticalLineStrokeWidth = 0,
					
					DayLabelSettings = new DayLabelSettings
					{
						TimeFormat = "HH:mm"
					}
				};

				Schedule.AppointmentStyle = new AppointmentStyle()
				{
					TextColor = Color.White,
					TextSize = 12,
					BorderColor = Color.FromHex("#333333"),
					BorderWidth = 1.0,
					BorderCornerRadius = 5.0,
					SelectionTextColor = Color.White
				};

				Schedule.OnAppointmentLoadedEvent += Schedule_OnAppointmentLoadedEvent;
				Schedule.OnMonthCellLoadedEvent += Schedule_OnMonthCellLoadedEvent;
				Schedule.VisibleDatesChangedEvent += Schedule_OnVisibleDatesChangedEvent;
				Schedule.ScheduleCellTapped += Schedule_OnScheduleCellTapped;

				// Clearing first ensures a rebuild never leaves two schedules in the panel.
				PnlSchedule.Children.Clear();
				PnlSchedule.Children.Add(Schedule);

				if(model == null)
					return;

				Schedule.BindingContext = model;
				Schedule.DataSource = model.Appointments;

				// Scrolls the day view to DataAtual plus 7 hours. For a midnight DataAtual this
				// lands on 07:00, matching WorkStartHour above.
				Schedule.NavigateTo(model.DataAtual.AddHours(7));

				Schedule.IsVisible = true;				
			}
			catch(Exception erro)
			{
				ErrorHelper.TratarErro(this, "CriarSchedule", erro, false);
			}
		}

		/// <summary>
		/// Reapplies the same values as the AppointmentStyle set in CriarSchedule to each
		/// appointment as it is loaded.
		/// </summary>
		void Schedule_OnAppointmentLoadedEvent(object sender, AppointmentLoadedEventArgs args)
		{
			try
			{
				if(args.appointmentStyle != null)
				{
					args.appointmentStyle.TextColor = Color.White;
					args.appointmentStyle.TextSize = 12;
					args.appointmentStyle.BorderColor = Color.FromHex("#333333");
					args.appointmentStyle.BorderWidth = 1.0;
					args.appointmentStyle.BorderCornerRadius = 5.0;
					args.appointmentStyle.SelectionTextColor = Color.White;
				}
			}
			catch(Exception erro)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnOnAppointmentLoadedEvent", erro, false);
			}
		}

		void Schedule_OnScheduleCellTapped(object sender, ScheduleTappedEventArgs args)
		{
			var schedule = sender as SfSchedule;
			if(schedule == null)
				return;
			
			try
			{
				if(model != null)
				{
					// Set before any branch, so it stays true even when no command executes or the
					// past-date alert returns early.
					_retorno = true;
					if(schedule.ScheduleView == ScheduleView.DayView)
					{
						var appointment = args.selectedAppointment as ScheduleAppointment;
						if(appointment != null)
						{
							if(model.SelecionarCompCommand.CanExecute(appointment))
							{
								model.SelecionarCompCommand.Execute(appointment);
							}
						}
						else
						{
							// Tapping an empty slot earlier than the current time shows an alert
							// and creates nothing. The alert is not awaited.
							if(args.datetime < DateTime.Now)
							{
								UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CompromissoNoPassado"), null, null, null);
								return;
							}

							if(model.AdicionarCommand.CanExecute(args.datetime))
							{
								model.AdicionarCommand.Execute(args.datetime);
							}
						}
					}
					else
					{
						// Outside day view, a tap selects the whole day, passing the date with its
						// time stripped.
						if(model.SelecionarDiaCommand.CanExecute(args.datetime.Date))
						{
							model.SelecionarDiaCommand.Execute(args.datetime.Date);
						}
					}
				}
			}
			catch(Exception erro)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnScheduleCellTapped", erro, false);
			}
		}

		void Schedule_OnVisibleDatesChangedEvent(object sender, VisibleDatesChangedEventArgs args)
		{
			var schedule = sender as SfSchedule;
			if(schedule == null)
				return;
			
			try
			{
				// Day view uses the first visible date as the current one and keeps a window of 10
				// days on each side. For example, landing on day 15 outside the window reloads
				// days 5 to 25.
				if(schedule.ScheduleView == ScheduleView.DayView)
				{
					if(args.visibleDates.Count == 0)
						return;

					var dataAtual = args.visibleDates.FirstOrDefault();

					if(model == null)
						return;
					
					model.DataAtual = dataAtual;

					if(dataAtual < model.DataInicial || dataAtual > model.DataFinal)
					{
						model.DataInicial = dataAtual.Date.AddDays(-10);
						model.DataFinal = dataAtual.Date.AddDays(10);

						// Init runs on a thread-pool task that is not awaited, so exceptions
						// inside it are not caught by this handler's try block.
						Task.Factory.StartNew(() => {
							model.Init(model.DataInicial, model.DataFinal);
						});
					}
				}
				else
				{
					// Other views take the middle visible date; for example, with 35 dates this is
					// index 17. When the first or last visible date leaves the window, it is reset
					// to 6 months on either side of that middle date.
					if(args.visibleDates.Count < 2)
						return;
					
					var visibleDate = args.visibleDates[(args.visibleDates.Count / 2)];

					if(model == null)
						return;
					
					model.DataAtual = visibleDate;
					
					if(args.visibleDates.First().Date < model.DataInicial || args.visibleDates.Last().Date > model.DataFinal)
					{
						model.DataInicial = visibleDate.Date.AddMonths(-6);
						model.DataFinal = visibleDate.Date.AddMonths(6);

						Task.Factory.StartNew(() => {
							model.Init(model.DataInicial, model.DataFinal);
						});
					}
				}
			}
			catch(Exception erro)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnVisibleDatesChangedEvent", erro, false);
			}
		}

		void Schedule_OnMonthCellLoadedEvent(object sender, MonthCellLoadedEventArgs args)
		{
			// Month cell colouring applies only on iOS. Today is coloured first, then in-month
			// weekends and weekdays get different tags. Cells from adjacent months keep their
			// default style.
			if(Device.OS != TargetPlatform.iOS)
				return;
			
			try
			{
				if(args.isToday)
				{
					args.cellStyle.TextColor = FormatHelper.Style.GetColorTag("Calendario_hojeTexto");
				}
				else if(!args.isPreviousMonthDate && !args.isNextMonthDate)
				{
					if(args.date.DayOfWeek == DayOfWeek.Sunday || args.date.DayOfWeek == DayOfWeek.Saturday)
					{
						args.cellStyle.TextColor = FormatHelper.Style.GetColorTag("Calendario_diaEspecial");
					}
					else
					{
						args.cellStyle.TextColor = FormatHelper.Style.GetColorTag("Calendario_diaComum");
					}
				}
			}
			catch(Exception erro)
			{
				ErrorHelper.TratarErro(this, "Schedule_OnMonthCellLoadedEvent", erro, false);
			}
		}
	}
}
