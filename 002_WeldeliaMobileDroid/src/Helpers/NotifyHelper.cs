/*
 * Builds and posts Android notifications for four kinds of incoming events: chat or attendance
 * messages, publications, new or removed agenda appointments, and attendance confirmations on an
 * appointment. Each overload follows the same path. It picks the tap target: MainActivity when no
 * activity is current, otherwise the StartService service. It looks up fresh data through mobile
 * services that share UnitOfWork.Current. It then stores a serialized WeldeliaNotificacaoModel in
 * the "objeto" extra, sets title, text, icons and sound, and posts the notification under an id
 * that decides which earlier notification it replaces. Exceptions raised inside each main body are
 * passed to ErrorHelper.TratarErro and not rethrown, so a failure simply means no notification.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Weldelia.Models;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Models.Publicacao;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Models.Agenda;
using Weldelia.Models.Mensagem;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.Droid.Helpers
{
    /// <summary>
    /// Helper para criar uma notificação
    /// </summary>
    public class NotifyHelper
    {
        /// <summary>
        /// Cria uma  notificação dentro do sistema
        /// </summary>
        /// <param name="msg"></param>
        public static void CreateNotification(MensagemModel msg)
        {
            // A null message produces no notification at all.
            if (msg == null)
                return;

            // Suppresses the notification while the user is already viewing this exact
            // conversation: the static ConversaAtiva must match both the message's conversation
            // type and its conversation id. Any other open conversation still notifies.
            if (MensagemMobileService.ConversaAtiva != null && MensagemMobileService.ConversaAtiva.Tipo == msg.TipoConversa && MensagemMobileService.ConversaAtiva.Id == msg.ConversaId)
                return;

            // foto stays null unless a photo download has already finished; each SetLargeIcon call
            // below falls back to a bundled resource when it is null.
            Bitmap foto = null;
            Intent uiIntent = null;
            try
            {
                //cria builder
                var mBuilder = new NotificationCompat.Builder(Application.Context);
                mBuilder.SetSmallIcon(17301646);
                // Auto-cancel removes the notification from the tray once the user taps it.
                mBuilder.SetAutoCancel(true);

                // With no activity tracked by CrossCurrentActivity, the tap launches MainActivity
                // directly. Otherwise the tap goes through StartService, which either hands the
                // payload to the running MainActivity or relaunches it.
                if (CrossCurrentActivity.Current.Activity == null)
                    uiIntent = new Intent(Application.Context, typeof(MainActivity));
                else
                    uiIntent = new Intent(Application.Context, typeof(StartService));

                //cria texto
                string texto = string.Empty;

                // The same unit-of-work instance is passed to every service created in this
                // method.
                var unitOfWork = UnitOfWork.Current;

                // Everything up to and including Notify runs inside this using block, so the
                // message service is disposed only after the notification is posted.
                using (var servico = new MensagemMobileService(unitOfWork))
                {
                    //verifica se a msg tem atendimento e busca o atendimento na api
                    //caso o contrario, não tem atendimento
                    var conversa = (msg.AtendimentoId != null && (long)msg.AtendimentoId > 0) ? servico.ObterAtendimento().Result : servico.ObterConversa(msg.TipoConversa, msg.ConversaId);
                    // A null, zero or negative AtendimentoId skips this branch and is treated as
                    // an ordinary conversation message.
                    if (msg.AtendimentoId != null && (long)msg.AtendimentoId > 0)
                    {
                        conversa = servico.ObterAtendimento().Result;
                        // The attendance record is looked up by the cast id. When it is not found,
                        // a generic attendance payload without Id or Objeto is used instead.
                        var atendimento = new AtendimentoMobileService(unitOfWork).Obter((long)msg.AtendimentoId);
                        if (atendimento != null)
                        {
                            // The tap payload is a WeldeliaNotificacaoModel serialized to JSON
                            // under the "objeto" extra, with the entity itself serialized again
                            // inside Objeto; StartService and MainActivity read this key.
                            uiIntent.PutExtra("objeto", JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                            {
                                Tipo = TipoNotificacao.Alerta,
                                Id = Convert.ToInt32(atendimento.Id),
                                Modulo = ModuloSistema.Atendimento,
                                Objeto = JsonConvert.SerializeObject(atendimento)
                            })));

                            // The large icon is only touched when the conversation names a photo;
                            // otherwise the notification keeps the default appearance.
                            if (!string.IsNullOrEmpty(conversa.Foto))
                            {
                                // Only a download whose status is already Concluido is decoded.
                                // This overload never starts or waits for a download, so an image
                                // not yet on disk leaves the bundled fallback icon.
                                var download = new DownloadHelper().GetDownload("http://storage.example/app/small/" + conversa.Foto, null, false);
                                if (download.Status == StatusDownload.Concluido)
                                    foto = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                                mBuilder.SetLargeIcon(foto ?? BitmapFactory.DecodeResource(Application.Context.Resources, 2130837771));
                            }

                            mBuilder.SetContentTitle(conversa.Titulo);

                            // With more than one unread message, a localized count string is used,
                            // e.g. 3 unread gives the per-person template filled with 3. With one
                            // or none, the message text is shown, or, when the message has an
                            // attachment, a description of its TipoAnexo.
                            if (conversa.TotalMensagensNaoLidas > 1)
                                texto = FormatHelper.GetString("VocePossuiNMensagensNaoLidasDestaPessoa", new Localize().GetCurrentCultureInfo(), conversa.TotalMensagensNaoLidas);
                            else
                                texto = msg.AnexoId == null ? msg.Texto : FormatHelper.GetAnexoString(msg.Anexo.TipoAnexo);
                        }
                        else
                        {
                            // The attendance record was not found, so the payload carries only the
                            // module and the tap opens attendance without a specific record.
                            uiIntent.PutExtra("objeto", JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                            {
                                Tipo = TipoNotificacao.Alerta,
                                Modulo = ModuloSistema.Atendimento
                            })));

                            texto = FormatHelper.GetString("VocePossuiUmaNovaConversa", new Localize().GetCurrentCultureInfo());
                        }
                    }
                    else
                    {
                        //cria objeto com conversa
                        if (conversa != null)
                        {
                            // Intera conversations are tagged with the Conversa module and every
                            // other type with Grupo. Both payloads carry the conversation's id and
                            // its full JSON.
                            if (conversa.Tipo == TipoConversa.Intera)
                            {
                                uiIntent.PutExtra("objeto", JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                                {
                                    Tipo = TipoNotificacao.Alerta,
                                    Id = Convert.ToInt32(conversa.Id),
                                    Modulo = ModuloSistema.Conversa,
                                    Objeto = JsonConvert.SerializeObject(conversa)
                                })));
                            }
                            else
                            {
                                uiIntent.PutExtra("objeto", JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                                {
                                    Tipo = TipoNotificacao.Alerta,
                                    Id = Convert.ToInt32(conversa.Id),
                                    Modulo = ModuloSistema.Grupo,
                                    Objeto = JsonConvert.SerializeObject(conversa)
                                })));
                            }

                            // Same photo handling as the attendance branch: a cached small-size
                            // image or the bundled fallback, with no download started here.
                            if (!string.IsNullOrEmpty(conversa.Foto))
                            {
                                var download = new DownloadHelper().GetDownload("http://storage.example/app/small/" + conversa.Foto, null, false);
                                if (download.Status == StatusDownload.Concluido)
                                    foto = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                                mBuilder.SetLargeIcon(foto ?? BitmapFactory.DecodeResource(Application.Context.Resources, 2130837771));
                            }

                            mBuilder.SetContentTitle(conversa.Titulo);

                            // Example: a group with 5 unread shows the group count template, and a
                            // one-to-one conversation with 5 unread shows the per-person template.
                            // With a single unread message, a group shows "Remetente: Texto" and
                            // any other type shows only the text.
                            if (conversa.TotalMensagensNaoLidas > 1)
                                if (conversa.Tipo == TipoConversa.Grupo)
                                    texto = FormatHelper.GetString("VocePossuiNMensagensNaoLidasNesseGrupo", new Localize().GetCurrentCultureInfo(), conversa.TotalMensagensNaoLidas);
                                else
                                    texto = FormatHelper.GetString("VocePossuiNMensagensNaoLidasDestaPessoa", new Localize().GetCurrentCultureInfo(), conversa.TotalMensagensNaoLidas);
                            else
                                if (conversa.Tipo == TipoConversa.Grupo)
                                    texto = string.Format("{0}: {1}", msg.Remetente, msg.Texto);
                                else
                                    texto = msg.Texto;
                        }
                        else
                        {
                            // The conversation could not be found, so the module is derived from
                            // the message's own TipoConversa and no Id is sent.
                            uiIntent.PutExtra("objeto", JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                            {
                                Tipo = TipoNotificacao.Alerta,
                                Modulo = msg.TipoConversa == TipoConversa.Intera ? ModuloSistema.Conversa : ModuloSistema.Grupo
                            })));

                            texto = FormatHelper.GetString("VocePossuiUmaNovaConversa", new Localize().GetCurrentCultureInfo());
                        }
                    }

                    //escreve texto
                    mBuilder.SetContentText(texto);

                    // The sound is an app-packaged resource addressed through the android.resource
                    // scheme and the running package name.
                    mBuilder.SetSound(Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + 2131099649));
                    // Requests the highest NotificationCompat priority for this notification.
                    mBuilder.SetPriority(NotificationCompat.PriorityMax);
                    if (CrossCurrentActivity.Current.Activity == null)
                    {
                        // Starting an activity from a PendingIntent outside an activity context
                        // needs NewTask; ClearTask also discards any existing task, so
                        // MainActivity starts fresh.
                        uiIntent.AddFlags(ActivityFlags.ClearTask);
                        uiIntent.AddFlags(ActivityFlags.NewTask);
                        // The request code and the notification id both come from
                        // conversa.IdInterno, or 0 when no conversation was found. Separate
                        // conversations therefore keep separate notifications, while a new message
                        // in the same conversation replaces the previous one. OneShot lets the
                        // PendingIntent fire only once.
                        mBuilder.SetContentIntent(PendingIntent.GetActivity(Application.Context, conversa?.IdInterno ?? 0, uiIntent, PendingIntentFlags.OneShot));
                    }
                    else
                    {
                        // SetFlags overwrites any flags already on the intent; the service
                        // receives the intent through OnStartCommand.
                        uiIntent.SetFlags(ActivityFlags.BroughtToFront | ActivityFlags.ReorderToFront);
                        mBuilder.SetContentIntent(PendingIntent.GetService(Application.Context, conversa?.IdInterno ?? 0, uiIntent, PendingIntentFlags.OneShot));
                    }

                    //envia a notificacao pro dispositivo
                    var mNotificationManager = (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);
                    // Posting with an id already in the tray replaces that notification instead of
                    // adding another.
                    mNotificationManager.Notify(conversa?.IdInterno ?? 0, mBuilder.Build());
                }
            }
            catch (Exception ex)
            {
                // The error is reported with the class and method name, and the method ends
                // without posting anything.
                ErrorHelper.TratarErro(typeof(NotifyHelper), "CreateNotification", ex);
            }
        }

        /// <summary>
        /// cria notificação para publicações (alerta e info)
        /// </summary>
        /// <param name="pub"></param>
        public static async void CreateNotification(PublicacaoModel pub)
        {
            // A null publication produces no notification.
            if (pub == null)
                return;

            Bitmap foto = null;
            try
            {
                //cria builder
                var mBuilder = new NotificationCompat.Builder(Application.Context);
                mBuilder.SetSmallIcon(17301567);
                mBuilder.SetAutoCancel(true);

                // Same tap-target rule as the message overload: MainActivity when no activity is
                // current, otherwise StartService.
                Intent uiIntent;
                if (CrossCurrentActivity.Current.Activity == null)
                    uiIntent = new Intent(Application.Context, typeof(MainActivity));
                else
                    uiIntent = new Intent(Application.Context, typeof(StartService));

                //cria texto
                string texto = string.Empty;

                var unitOfWork = UnitOfWork.Current;

                using (var servico = new PublicacaoMobileService(unitOfWork))
                {
                    //verifica se existe a publicacao e busca a mesma na API
                    var publicacao = await servico.Obter(pub.Id);

                    var empresa = new EmpresaMobileService(unitOfWork).Obter(false).Result;

                    // The title is always the localized publications string, whether or not the
                    // publication was found.
                    var titulo = FormatHelper.GetString("Publicacoes", new Localize().GetCurrentCultureInfo());

                    //escreve titulo
                    mBuilder.SetContentTitle(titulo);

                    if (publicacao != null)
                    {
                        // A picture is attempted only when the publication has an attachment with
                        // a photo name. A name starting with "http" is used as a full URL; any
                        // other name is appended to the medium-size storage path.
                        if (publicacao.AnexoId != null && !string.IsNullOrEmpty(publicacao.Anexo.Foto))
                        {
                            IDownloadHelper download;
                            if (publicacao.Anexo.Foto.StartsWith("http"))
                                download = new DownloadHelper().GetDownload(publicacao.Anexo.Foto, null, false);
                            else
                                download = new DownloadHelper().GetDownload("http://storage.example/app/medium/" + publicacao.Anexo.Foto, null, false);

                            // Unlike the other overloads, this one waits for the image. A finished
                            // download is decoded at once. A download in Default status is started
                            // first, and the loop then polls every 200 ms, ending only when the
                            // status reaches Erro or Concluido.
                            if (download.Status == StatusDownload.Concluido)
                                foto = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                            else
                            {
                                if (download.Status == StatusDownload.Default)
                                    download.IniciarDownload();

                                while (download.Status != StatusDownload.Erro &&
                                       download.Status != StatusDownload.Concluido)
                                    await Task.Delay(200);

                                if (download.Status == StatusDownload.Concluido)
                                    foto = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                            }

                            // The large icon falls back to the bundled resource when no picture
                            // could be decoded.
                            mBuilder.SetLargeIcon(foto ?? BitmapFactory.DecodeResource(Application.Context.Resources, 2130837771));

                            // The expanded big-picture style is used only when the picture was
                            // actually decoded.
                            if (foto != null)
                                mBuilder.SetStyle(new NotificationCompat.BigPictureStyle().BigPicture(foto));
                        }

                        // An empty publication text is replaced by the localized "new publication"
                        // string.
                        texto = string.IsNullOrEmpty(publicacao.Texto) ? FormatHelper.GetString("VocePossuiUmaNovaPublicacao", new Localize().GetCurrentCultureInfo()) : publicacao.Texto;

                        //cria objeto com a publicacao
                        uiIntent.PutExtra("objeto", JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                        {
                            Tipo = TipoNotificacao.Alerta,
                            Id = Convert.ToInt32(publicacao.Id),
                            Modulo = ModuloSistema.Publicacao,
                            Objeto = JsonConvert.SerializeObject(publicacao)
                        })));
                    }
                    else
                    {
                        // When the publication is not found, a generic text is shown and the
                        // payload has only the module, with no Id.
                        texto = FormatHelper.GetString("VocePossuiUmaNovaPublicacao", new Localize().GetCurrentCultureInfo());
                        uiIntent.PutExtra("objeto", JsonConvert.SerializeObject(new WeldeliaNotificacaoModel
                        {
                            Tipo = TipoNotificacao.Alerta,
                            Modulo = ModuloSistema.Publicacao
                        }));
                    }

                    //escreve texto
                    mBuilder.SetContentText(texto);

                    mBuilder.SetSound(Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + 2131099649));
                    mBuilder.SetPriority(NotificationCompat.PriorityMax);
                    if (CrossCurrentActivity.Current.Activity == null)
                    {
                        uiIntent.AddFlags(ActivityFlags.ClearTask);
                        uiIntent.AddFlags(ActivityFlags.NewTask);
                        // The fixed id -4 is used as both the request code and the notification
                        // id, so each new publication notification replaces the previous one.
                        mBuilder.SetContentIntent(PendingIntent.GetActivity(Application.Context, -4, uiIntent, PendingIntentFlags.OneShot));
                    }
                    else
                    {
                        uiIntent.SetFlags(ActivityFlags.BroughtToFront | ActivityFlags.ReorderToFront);
                        mBuilder.SetContentIntent(PendingIntent.GetService(Application.Context, -4, uiIntent, PendingIntentFlags.OneShot));
                    }

                    //envia a notificacao pro dispositivo
                    var mNotificationManager = (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);
                    // Posts with the fixed id -4, replacing any publication notification still in
                    // the tray.
                    mNotificationManager.Notify(-4, mBuilder.Build());
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(typeof(NotifyHelper), "CreateNotification", ex);
            }
        }

        /// <summary>
        /// cria notificação para novos compromissos
        /// </summary>
        /// <param name="comp"></param>
        public static void CreateNotification(CompromissoMobileModel comp)
        {
            // A null appointment produces no notification.
            if (comp == null)
                return;

            Intent uiIntent = null;
            try
            {
                //cria builder
                var mBuilder = new NotificationCompat.Builder(Application.Context);
                mBuilder.SetSmallIcon(17301646);
                mBuilder.SetAutoCancel(true);

                if (CrossCurrentActivity.Current.Activity == null)
                    uiIntent = new Intent(Application.Context, typeof(MainActivity));
                else
                    uiIntent = new Intent(Application.Context, typeof(StartService));

                //cria texto
                string texto = string.Empty;

                var unitOfWork = UnitOfWork.Current;

                using (var servico = new AgendaMobileService(unitOfWork))
                {
                    //verifica se existe o compromisso e busca o mesmo na API
                    var compro = servico.Obter(comp.Id);

                    // The session's UserId is used below to decide whether a deleted appointment
                    // is reported as removed.
                    var sessao = new UsuarioMobileService(unitOfWork).Sessao;

                    // The title is always the localized agenda string.
                    var titulo = FormatHelper.GetString("Agenda", new Localize().GetCurrentCultureInfo());

                    //escreve titulo
                    mBuilder.SetContentTitle(titulo);

                    if (compro != null)
                    {
                        // The "modulo" extra is set only in this overload and only when the
                        // appointment is found. A deleted appointment is reported as removed when
                        // it has a positive UsuarioBackOfficeId or belongs to another user. For
                        // example, a deleted appointment with no back-office id owned by the
                        // session user falls to the else branch and is presented as a new
                        // appointment.
                        uiIntent.PutExtra("modulo", ModuloSistema.Agenda.ToString());
                        //se apagado, envia excluido caso contrario, novo
                        if (compro.Apagado && (compro.UsuarioBackOfficeId > 0 || compro.UsuarioId != sessao.UserId))
                        {
                            //cria objeto
                            uiIntent.PutExtra("objeto",
                                JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                                {
                                    Tipo = TipoNotificacao.Alerta,
                                    Modulo = ModuloSistema.Agenda
                                })));

                            texto = FormatHelper.GetString("UmCompromissoFoiRemovidoDeSuaAgenda", new Localize().GetCurrentCultureInfo());
                        }
                        else
                        {
                            //cria objeto
                            uiIntent.PutExtra("objeto",
                                JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                                {
                                    Tipo = TipoNotificacao.Alerta,
                                    Id = Convert.ToInt32(compro.Id),
                                    Modulo = ModuloSistema.Agenda,
                                    Objeto = JsonConvert.SerializeObject(compro)
                                })));

                            // An empty appointment title is replaced by the localized "new
                            // appointment" string.
                            texto = string.IsNullOrEmpty(compro.Titulo)
                                        ? FormatHelper.GetString("VocePossuiUmNovoCompromisso",
                                            new Localize().GetCurrentCultureInfo())
                                        : compro.Titulo;
                        }
                    }
                    else
                    {
                        //cria objeto
                        uiIntent.PutExtra("objeto",
                                JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                                {
                                    Tipo = TipoNotificacao.Alerta,
                                    Modulo = ModuloSistema.Agenda
                                })));

                        // When the appointment is not found, a generic "new appointment" text is
                        // shown and the payload carries only the module.
                        texto = FormatHelper.GetString("VocePossuiUmNovoCompromisso", new Localize().GetCurrentCultureInfo());
                    }

                    //escreve texto
                    mBuilder.SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, 2130837786));
                    // The large icon set just above is always a bundled resource; appointments
                    // never download a picture.
                    mBuilder.SetContentText(texto);

                    mBuilder.SetSound(Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + 2131099649));
                    mBuilder.SetPriority(NotificationCompat.PriorityMax);
                    if (CrossCurrentActivity.Current.Activity == null)
                    {
                        uiIntent.AddFlags(ActivityFlags.ClearTask);
                        uiIntent.AddFlags(ActivityFlags.NewTask);
                        // The fixed id -8 is shared with the confirmation overload, so an
                        // appointment notification and a confirmation notification replace each
                        // other.
                        mBuilder.SetContentIntent(PendingIntent.GetActivity(Application.Context, -8, uiIntent, PendingIntentFlags.OneShot));
                    }
                    else
                    {
                        uiIntent.SetFlags(ActivityFlags.BroughtToFront | ActivityFlags.ReorderToFront);
                        mBuilder.SetContentIntent(PendingIntent.GetService(Application.Context, -8, uiIntent, PendingIntentFlags.OneShot));
                    }

                    //envia a notificacao pro dispositivo
                    var mNotificationManager = (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);
                    // Posts with the shared id -8.
                    mNotificationManager.Notify(-8, mBuilder.Build());
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(typeof(NotifyHelper), "CreateNotification", ex);
            }
        }

        /// <summary>
        /// Cria notificação quando uma pessoa confirma ou cancela participação em um compromisso
        /// </summary>
        /// <param name="notif"></param>
        public static void CreateNotification(CompromissoUsuarioNotificacaoModel notif)
        {
            // The session is read before the null check and outside the try block.
            var unitOfWork = UnitOfWork.Current;
            var sessao = new UsuarioMobileService(unitOfWork).Sessao;

            // Returns without notifying when there is no notification or session, when the current
            // user is the one who answered, or when the status is still Pendente.
            if (notif == null || sessao == null || sessao.UserId == notif.UsuarioId || notif.Status == StatusConfirmacaoCompromisso.Pendente)
                return;

            Intent uiIntent = null;
            Bitmap foto = null;
            try
            {
                //cria builder
                var mBuilder = new NotificationCompat.Builder(Application.Context);
                mBuilder.SetSmallIcon(17301646);
                mBuilder.SetAutoCancel(true);

                if (CrossCurrentActivity.Current.Activity == null)
                    uiIntent = new Intent(Application.Context, typeof(MainActivity));
                else
                    uiIntent = new Intent(Application.Context, typeof(StartService));

                using (var servico = new AgendaMobileService(unitOfWork))
                {
                    var compro = servico.Obter(notif.CompromissoId);

                    // Only the owner of the appointment is notified; a missing appointment or
                    // another owner ends the method.
                    if (compro == null || compro.UsuarioId != sessao.UserId)
                        return;

                    var mensagem = string.Empty;

                    //escreve titulo
                    mBuilder.SetContentTitle(FormatHelper.GetString("Agenda", new Localize().GetCurrentCultureInfo()));

                    //cria objeto
                    uiIntent.PutExtra("objeto",
                        JsonConvert.SerializeObject((new WeldeliaNotificacaoModel
                        {
                            Tipo = TipoNotificacao.Alerta,
                            Id = Convert.ToInt32(compro.Id),
                            Modulo = ModuloSistema.Agenda,
                            Objeto = JsonConvert.SerializeObject(compro)
                        })));

                    // Confirmado selects the "confirmed" template; any other status reaching this
                    // point selects the "cancelled" template. In both cases notif.Nome is
                    // formatted into the localized string.
                    if (notif.Status == StatusConfirmacaoCompromisso.Confirmado)
                        mensagem = string.Format(FormatHelper.GetString("XConfirmouParticipacaoEmUmCompromisso", new Localize().GetCurrentCultureInfo()), notif.Nome);
                    else
                        mensagem = string.Format(FormatHelper.GetString("XCancelouParticipacaoEmUmCompromisso", new Localize().GetCurrentCultureInfo()), notif.Nome);

                    // The person's photo is looked up under the small-size storage path, and only
                    // an already finished download is decoded.
                    if (!string.IsNullOrEmpty(notif.Foto))
                    {
                        var download = new DownloadHelper().GetDownload("http://storage.example/app/small/" + notif.Foto, null, false);
                        if (download.Status == StatusDownload.Concluido)
                            foto = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                        mBuilder.SetLargeIcon(foto ?? BitmapFactory.DecodeResource(Application.Context.Resources, 2130837786));
                    }

                    //escreve texto
                    mBuilder.SetContentText(mensagem);

                    mBuilder.SetSound(Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + 2131099649));
                    mBuilder.SetPriority(NotificationCompat.PriorityMax);
                    if (CrossCurrentActivity.Current.Activity == null)
                    {
                        // This overload adds no task flags to the activity intent before wrapping
                        // it.
                        mBuilder.SetContentIntent(PendingIntent.GetActivity(Application.Context, -8, uiIntent, PendingIntentFlags.OneShot));
                    }
                    else
                    {
                        uiIntent.SetFlags(ActivityFlags.BroughtToFront | ActivityFlags.ReorderToFront);
                        mBuilder.SetContentIntent(PendingIntent.GetService(Application.Context, -8, uiIntent, PendingIntentFlags.OneShot));
                    }

                    //envia a notificacao pro dispositivo
                    var mNotificationManager = (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);
                    // Posts with the shared id -8, replacing any appointment notification
                    // currently shown.
                    mNotificationManager.Notify(-8, mBuilder.Build());
                }
            }
            catch (Exception ex)
            {
                // The error is reported and nothing is posted.
                ErrorHelper.TratarErro(typeof(NotifyHelper), "CreateNotification", ex);
            }
        }
    }
}
