/*
 * Day-view calendar model built on AgendaCalendarioViewModel. Init keeps only appointments lying
 * fully within ten days either side of the chosen date. On iOS it adds a white one-minute
 * placeholder when that day has no appointments. It then registers the model with
 * AgendaMobileService as an observer.
 */
using DLToolkit.PageFactory;
using Syncfusion.SfSchedule.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class AgendaCalendarioDiaViewModel : AgendaCalendarioViewModel
    {


        #region |Inicializacao|
        public AgendaCalendarioDiaViewModel()
            : base()
        {
            
        }
       
        public void Init(ScheduleAppointmentCollection appointments, DateTime dataAtual)
        {
            try
            {
                // A fresh collection is used, so the caller's collection is never changed.
                Appointments = new ScheduleAppointmentCollection();
                DataAtual = dataAtual;
                DataInicial = dataAtual.AddDays(-10);
                DataFinal = dataAtual.AddDays(10);
                // For dataAtual on the 15th at 00:00 the window runs from the 5th to the 25th. An
                // appointment starting on the 4th or ending after the 25th is dropped. ToList
                // takes a snapshot before adding.
                foreach (var a in appointments.Where(p => p.StartTime >= DataInicial && p.EndTime <= DataFinal).ToList())
                {
                    Appointments.Add(a);
                }
                if (Device.OS == TargetPlatform.iOS)
                {
                    // Counts only appointments with positive length that start at or after
                    // dataAtual and end before the same time next day. If dataAtual carries a time
                    // of day, earlier appointments that day do not count.
                    if (!Appointments.Any(p => p.StartTime >= dataAtual && p.EndTime < dataAtual.AddDays(1) && p.EndTime > p.StartTime))
                    {
                        //quando gera o calendario pelo iOS da um bug se nao tiver nada na tela ele buga na parte de cima
                        //esse appointment é para nao haver o bug
                        var d = DateTime.SpecifyKind(dataAtual, DateTimeKind.Local);
                        // SpecifyKind marks the date as local without shifting its value. The
                        // placeholder starts at dataAtual and lasts one minute.
                        Appointments.Add(new ScheduleAppointment()
                        {
                            Subject = "manobra",
                            Location = "x",
                            Notes = "n",
                            StartTime = d,
                            EndTime = d.AddMinutes(1),
                            Color = Color.White
                        });
                    }
                }
                // Registration runs only if everything above succeeded. An exception skips it and
                // goes to ErrorHelper.
                AgendaMobileService.RegistrarObservador(this);
            }
            catch (Exception ex)
            {
                Helpers.ErrorHelper.TratarErro(this, "Init", ex);
            }
        }
        #endregion
    }
}
