/*
 * Turns a broadcast carrying a JSON notification model into a system notification that opens
 * MainActivity with the model attached. OnReceive does the parsing, session check, sound choice
 * and posting in one pass. Any exception raised there goes to ErrorHelper rather than up to the
 * caller.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Weldelia.Models.Notificacao;
using Android.Support.V4.App;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using DLToolkit.PageFactory;
using Weldelia.Mobile.MobileServices;
using Newtonsoft.Json;
using Android.Net;

namespace Weldelia.Mobile.Droid.DroidService
{
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Plugin Broadcast Receiver", Name = "com.yatapp.ScheduledAlarmHandler")]
    public class ScheduledAlarmHandler : BroadcastReceiver
    {
        public const string LocalNotificationKey = "LocalNotification";

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // Dates in the payload are converted to UTC while parsing.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    DateTimeZoneHandling=DateTimeZoneHandling.Utc
                };

                WeldeliaNotificacaoModel parameters = JsonConvert.DeserializeObject<WeldeliaNotificacaoModel>(intent.GetStringExtra(LocalNotificationKey),settings);
                NotificationCompat.Builder builder = new NotificationCompat.Builder(context);
                builder.SetContentTitle(parameters.Titulo);
                builder.SetAutoCancel(true);
                builder.SetPriority((int)NotificationPriority.Max);
                
                // The session lookup below needs a UnitOfWork, and the receiver may run before one
                // exists, so one is created on demand.
                if (UnitOfWork.Current == null)
                    UnitOfWork.Current = new UnitOfWork();

                // The module number becomes the PendingIntent request code, so notifications of
                // the same module share one PendingIntent.
                int intentId = Convert.ToInt32(parameters.Modulo);
                // Without a session nothing is posted, and the broadcast is dropped silently.
                if (new UsuarioMobileService(UnitOfWork.Current).Sessao == null)
                    return;
                
                builder.SetSmallIcon(Resource.Drawable.icon);

                // Only Campainha and Alarme get a custom raw sound; any other value leaves the
                // notification without a sound set here.
                switch (parameters.TipoSom)
                {
                    case TipoSom.Campainha:
                        builder.SetSound(Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + Resource.Raw.weldelia_nao_lida));
                        break;
                    case TipoSom.Alarme:
                        builder.SetSound(Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + Resource.Raw.weldelia_nao_lida_2));
                        break;
                }

                builder.SetContentText(parameters.Mensagem);
                builder.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.yatlogo));

                Intent backupIntent = new Intent(context, typeof(MainActivity));
                backupIntent.PutExtra("objeto", Newtonsoft.Json.JsonConvert.SerializeObject(parameters));
                // UpdateCurrent makes a later notification of the same module overwrite the extras
                // of the earlier PendingIntent, so tapping an older notification opens the newest
                // payload.
                builder.SetContentIntent(PendingIntent.GetActivity(context, intentId, backupIntent, PendingIntentFlags.UpdateCurrent));

                ((NotificationManager)context.GetSystemService("notification")).Notify(parameters.Modulo.ToString(), parameters.Id, builder.Build());
            }
            catch(Exception ex)
            {
                // The exception is reported and not rethrown, so a malformed payload ends here
                // without posting anything.
                ErrorHelper.TratarErro(this, "OnReceive", ex, false);
            }
        }

    }

}
