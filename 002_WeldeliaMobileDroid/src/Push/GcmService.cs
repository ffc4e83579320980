/*
 * Handles GCM callbacks: the registration id becomes App.DeviceToken, and incoming messages are
 * checked before display. OnMessage reads the extras, ensures a current UnitOfWork, and loads the
 * local company through EmpresaMobileService. If that company's id differs from the empresaId
 * extra, the message is dropped. Otherwise the JSON in the objeto extra becomes a notification
 * model, takes the entidade extra as its object when needed, and is displayed by
 * NotificationService. Failures go to ErrorHelper and are not rethrown to the GCM base.
 */
using Gcm.Client;
using Android.App;
using Android.Content;
using Android.Widget;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices;
using Weldelia.Models.Notificacao;
using Newtonsoft.Json;
using System;
using Weldelia.Models;

namespace Weldelia.Mobile.Droid.Push
{
    [Service]
    public class GcmService : GcmServiceBase
    {
        /// <summary>
        /// The base receives the same sender ids that the broadcast receiver declares.
        /// </summary>
        public GcmService() : base(GcmBroadcastReceiver.SENDER_IDS)
        {
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            App.DeviceToken = registrationId;
            System.Console.WriteLine("RegistrationId: {0}", registrationId);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            System.Console.WriteLine("RegistrationId: {0}", registrationId);
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            try
            {
                var message = intent.Extras.GetString("message");
                var objeto = intent.Extras.GetString("objeto");
                var entidade = intent.Extras.GetString("entidade");
                var empresaId = intent.Extras.GetString("empresaId");

                // The shared UnitOfWork is created only when none is current; an existing one is
                // reused.
                if (UnitOfWork.Current == null)
                {
                    UnitOfWork.Current = new UnitOfWork();
                }

                using (EmpresaMobileService serv = new EmpresaMobileService(UnitOfWork.Current))
                {
                    // .Result blocks this callback until the company has been loaded.
                    var empresa = serv.Obter(false).Result;

                    // A missing local company, or an id that differs when compared as strings,
                    // rejects the message: it is logged as an error and nothing is shown.
                    if (empresa == null || empresa.Id.ToString() != empresaId)
                    {
                        ErrorHelper.TratarErro(this, "OnMessage", new Exception($"Mensagem recebida de empresa incorreta: {empresaId}"), false);
                        return;
                    }
                }

                // Dates in the payload are converted to UTC during deserialization.
                var notificacao = JsonConvert.DeserializeObject<WeldeliaNotificacaoModel>(objeto, new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                });

                // Generic notifications always take the entidade extra as Objeto; other types take
                // it only when their own Objeto is null or empty.
                if (notificacao.Tipo == TipoNotificacao.Genérica || string.IsNullOrEmpty(notificacao.Objeto))
                {
                    notificacao.Objeto = entidade;
                }

                new NotificationService().Show(notificacao);
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "OnMessage", e, false);
            }
        }

        private async void Notificar(string tipoNotificacao, IUnitOfWork unitOfWork)
        {
            try
            {
                switch (tipoNotificacao)
                {
                    case "MensagemUsuario":
                        await new MensagemMobileService(unitOfWork).SincronizarConversas(true);
                        break;
                    case "MensagemGrupo":
                        await new MensagemMobileService(unitOfWork).SincronizarConversasGrupo(true);
                        break;
                    case "Publicacao":
                        await new PublicacaoMobileService(unitOfWork).Sincronizar();
                        break;
                }
            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        protected override void OnError(Context context, string errorId)
        {
            System.Console.WriteLine("ErrorId: {0}", errorId);
            Toast.MakeText(ApplicationContext, string.Format("ErrorId: {0}", errorId), ToastLength.Long).Show();
        }
    }
}
