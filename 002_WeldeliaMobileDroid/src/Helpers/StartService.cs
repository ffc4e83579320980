/*
 * Receives notification taps while the app has a current activity and routes the serialized
 * "objeto" payload. When MainActivity is open, the payload is deserialized and handed to
 * NotificationService behind a loading dialog. Otherwise MainActivity is relaunched with the same
 * extra.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.Droid.Helpers
{
    [Service]
    public class StartService : Service
    {
        /// <summary>
        /// The service is started, not bound, so binding returns no interface.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Only intents carrying the "objeto" extra are routed; any exception is reported
            // through ErrorHelper.
            try
            {
                //verifica se recebeu notificacao push
                if (intent.Extras.ContainsKey("objeto"))
                    Open(intent);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnStartCommand", ex);
            }

            // The base class decides the restart policy returned to the system.
            return base.OnStartCommand(intent, flags, startId);
        }

        private void Open(Intent intent)
        {
            try
            {
                if (MainActivity.Current != null && MainActivity.Current.IsOpen)
                {
                    // Dates in the payload are deserialized as UTC.
                    var notif = JsonConvert.DeserializeObject<WeldeliaNotificacaoModel>(
                       intent.Extras.GetString("objeto"), new JsonSerializerSettings
                       {
                           DateTimeZoneHandling = DateTimeZoneHandling.Utc
                       });

                    // The loading dialog stays up while OpenNotication runs.
                    UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Aguarde"));
                    new NotificationService().OpenNotication(notif);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // The raw JSON string is passed on unchanged, and NewTask is added because the
                    // activity is started from a service context.
                    var uiIntent = new Intent(Application.Context, typeof(MainActivity));
                    uiIntent.PutExtra("objeto", intent.Extras.GetString("objeto"));
                    uiIntent.AddFlags(ActivityFlags.NewTask);
                    StartActivity(uiIntent);
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Open", ex);
            }
        }
    }
}
