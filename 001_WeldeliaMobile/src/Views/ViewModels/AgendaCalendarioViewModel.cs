/*
 * Feeds a month calendar: Init queries the agenda service for a date window, turns each
 * appointment into a ScheduleAppointment and publishes the set through Appointments, while the
 * three commands open the edit, detail and day pages from what the calendar hands them. The view
 * model observes AgendaMobileService from construction until finalization, and any change to
 * appointments reloads the last window requested; changes to attendees or attachments are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DLToolkit.PageFactory;
using Syncfusion.SfSchedule.XForms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// Month calendar of the confirmed appointments between DataInicial and DataFinal; a day
    /// opens the day view, an appointment opens it, and a free slot starts a new one.
    /// </summary>
    public class AgendaCalendarioViewModel : BasePageModel, IAgendaObserver
    {
        public AgendaCalendarioViewModel()
        {
            Titulo = FormatHelper.GetString("Agenda");
            Icone = "menu_agenda";
            AdicionarCommand = new PageFactoryCommand<DateTime>(AdicionarCommandCall);
            SelecionarCompCommand = new PageFactoryCommand<ScheduleAppointment>(SelecionarCompCommandCall);
            SelecionarDiaCommand = new PageFactoryCommand<DateTime>(SelecionarDiaCommandCall);
            // Registered once here: Init also runs from UpdateItem, inside the service's loop over
            // its observers, which must not change then.
            AgendaMobileService.RegistrarObservador(this);
        }

        ~AgendaCalendarioViewModel()
        {
            // The only place the observer registration is undone.
            AgendaMobileService.RemoverObservador(this);
        }

        public string Icone { get { return GetField<string>(); } set { SetField(value); } }

        public string Titulo { get { return GetField<string>(); } set { SetField(value); } }

        /// <summary>
        /// Replaced as a whole on each load, never changed in place.
        /// </summary>
        public ScheduleAppointmentCollection Appointments { get { return GetField<ScheduleAppointmentCollection>(); } set { SetField(value); } }

        public DateTime DataAtual { get { return GetField<DateTime>(); } set { SetField(value); } }

        public DateTime DataInicial { get { return GetField<DateTime>(); } set { SetField(value); } }

        public DateTime DataFinal { get { return GetField<DateTime>(); } set { SetField(value); } }

        public ICommand AdicionarCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public ICommand SelecionarCompCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public ICommand SelecionarDiaCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        /// <summary>
        /// Loads the window given, in local dates; the service's changes load it again.
        /// </summary>
        public async void Init(DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                // The window is stored before the query, so a reload triggered by the service asks
                // for the same range even when this load fails.
                DataInicial = dataInicial;
                DataFinal = dataFinal;
                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    // The window arrives in local time and is converted to UTC for the query;
                    // CriarAppointment converts each result back to local time.
                    var lista = await servico.ListarCompromissosPorIntervalo(FormatHelper.GetUtcDate(dataInicial), FormatHelper.GetUtcDate(dataFinal));
                    var appointments = new ScheduleAppointmentCollection();
                    foreach (var item in lista)
                        appointments.Add(CriarAppointment(item));
                    // Assigned only after every item is converted, so a failure keeps the previous
                    // set on screen.
                    Appointments = appointments;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex, false);
            }
        }

        private static ScheduleAppointment CriarAppointment(CompromissoMobileModel item)
        {
            // BindingContext keeps the model, which is how SelecionarCompCommandCall finds the
            // appointment again.
            return new ScheduleAppointment
            {
                StartTime = FormatHelper.GetLocalDate(item.DataHoraInicial),
                EndTime = FormatHelper.GetLocalDate(item.DataHoraFinal),
                Subject = item.Titulo,
                Location = item.Local,
                Notes = item.Descricao,
                Color = item.CorFundo,
                BindingContext = item
            };
        }

        private void AdicionarCommandCall(DateTime data)
        {
            // The tapped slot, in local time, becomes the UTC start of an otherwise empty
            // appointment.
            PageFactory.GetPageAsNewInstance<AgendaEditViewModel>().PushPage().SendActionToPageModel(v => v.Init(new CompromissoMobileModel { DataHoraInicial = FormatHelper.GetUtcDate(data) }));
        }

        private void SelecionarCompCommandCall(ScheduleAppointment appointment)
        {
            var compromisso = appointment.BindingContext as CompromissoMobileModel;
            // Appointments without a model in their BindingContext are ignored.
            if (compromisso != null)
                PageFactory.GetPageAsNewInstance<AgendaTabbedViewModel>().PushPage().SendActionToPageModel(v => v.Init(compromisso));
        }

        private void SelecionarDiaCommandCall(DateTime data)
        {
            // The day page gets the collection already loaded here rather than querying again.
            PageFactory.GetPageAsNewInstance<AgendaCalendarioDiaViewModel>().PushPage().SendActionToPageModel(v => v.Init(Appointments, data));
        }

        public void UpdateItem(CompromissoMobileModel item)
        {
            // Any appointment change reloads the whole window, whether or not the changed item
            // falls inside it.
            Init(DataInicial, DataFinal);
        }

        public void UpdateList(IList<CompromissoMobileModel> lista)
        {
            Init(DataInicial, DataFinal);
        }

        /// <summary>
        /// Attendee and attachment changes do not alter the calendar, so these handlers do nothing.
        /// </summary>
        public void UpdateItem(CompromissoUsuarioMobileModel item) { }

        public void UpdateList(IList<CompromissoUsuarioMobileModel> lista) { }

        public void UpdateItem(CompromissoAnexoMobileModel item) { }

        public void UpdateList(IList<CompromissoAnexoMobileModel> lista) { }
    }
}
