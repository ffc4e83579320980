/*
 * Android side of the app's notification service: it schedules local notifications as wake-up
 * alarms, builds and posts notifications from incoming notification models, cancels them, and
 * moves the Xamarin.Forms UI when one is opened. Schedule and Cancel both use CreateIntent and
 * GetAlarmManager, so an alarm is identified by its module-and-id action string, and Cancel
 * matches an alarm only when given the module and id that Schedule used. Show first stores chat,
 * group, publication and agenda payloads locally, sometimes stopping without posting, then picks
 * icon, sound, text and tap target. OpenNotication runs on the main thread, clears the modal stack
 * and pushes the page for the module, firing background syncs along the way.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using DLToolkit.PageFactory;
using Newtonsoft.Json;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Net;
using Weldelia.Models.Agenda;
using Weldelia.Mobile.Droid.DroidService;
using Weldelia.Mobile.Droid.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Models;
using Weldelia.Models.Mensagem;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Show, Cancel and OpenNotication catch exceptions and log them through ErrorHelper.TratarErro
    /// with showMessageError false, so failures inside their try blocks do not reach the caller;
    /// Schedule has no such handling.
    /// </summary>
    public class NotificationService : Weldelia.Mobile.DependencyServices.INoticationService
    {
        /// <summary>
        /// Arms a one-shot alarm that broadcasts to ScheduledAlarmHandler at the given time,
        /// carrying the whole notification model as JSON in the "LocalNotification" extra.
        /// </summary>
        public void Schedule(WeldeliaNotificacaoModel notificacao, DateTime data)
        {
            var intent = CreateIntent(notificacao.Modulo, notificacao.Id);
            string json = JsonConvert.SerializeObject(notificacao);

            intent.PutExtra("LocalNotification", json);

            // The request code is always 0, so alarms differ only by the action set in
            // CreateIntent; CancelCurrent drops any earlier pending intent with the same action,
            // so scheduling the same module and id twice keeps only the latest payload and time.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 0, intent, PendingIntentFlags.CancelCurrent);

            // AlarmManager.Set with RtcWakeup takes wall-clock milliseconds since the Unix epoch
            // in UTC and wakes the device if it is asleep.
            var triggerTime = NotifyTimeInMilliseconds(data);
            var alarmManager = GetAlarmManager();
            alarmManager.Set(AlarmType.RtcWakeup, triggerTime, pendingIntent);
        }

        /// <summary>
        /// Posts a notification only when a user session exists; with no session nothing is posted.
        /// It is async void, so callers cannot await it, and its awaits are the 200 ms polls while
        /// an image downloads. For internal notifications it first stores the payload locally and
        /// may return early without posting, as traced in each case.
        /// </summary>
        public async void Show(WeldeliaNotificacaoModel notificacao)
        {
            NotificationCompat.Builder builder;

            try
            {
                // Auto-cancel removes the notification once tapped, and the priority is set to the
                // highest value.
                builder = new NotificationCompat.Builder(Android.App.Application.Context);
                builder.SetContentTitle(notificacao.Titulo);
                builder.SetAutoCancel(true);
                builder.SetPriority((int) NotificationCompat.PriorityMax);

                // Default request code for the tap PendingIntent is the numeric module value.
                // Chat, group and agenda replace it, because internal tap intents all target
                // MainActivity with no action, so two notifications sharing a request code would
                // share one PendingIntent and UpdateCurrent would overwrite the earlier "objeto"
                // extra.
                var id = Convert.ToInt32(notificacao.Modulo);

                // The session gates all posting below and supplies UserId for skipping the user's
                // own messages.
                var sessao = new UsuarioMobileService(UnitOfWork.Current).Sessao;

                if (sessao != null)
                {
                    // Only internal notifications go through this payload switch; external and
                    // other types skip it, so no small icon, local save or image download happens
                    // for them.
                    if (notificacao.Tipo == TipoNotificacao.Interna)
                    {
                        // msg lives outside the cases because the Chat case reads msg.ConversaId
                        // after its try/catch; if deserialization threw, msg is still this empty
                        // model.
                        MensagemMobileModel msg = new MensagemMobileModel();
                        MensagemMobileModel mensagemLocal = new MensagemMobileModel();

                        switch (notificacao.Modulo)
                        {
                            // Private chat: a null payload or a ConversaId equal to the session
                            // UserId returns without posting.
                            case ModuloSistema.Chat:
                            {
                                builder.SetSmallIcon(Resource.Drawable.user);
                                
                                try
                                {
                                    msg = JsonConvert.DeserializeObject<MensagemMobileModel>(notificacao.Objeto, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });

                                    if (msg != null && msg.ConversaId != sessao.UserId)
                                    {
                                        // A message already stored locally means this push only
                                        // updates its status; a new one is stored as unsynced,
                                        // unread and push-delivered.
                                        mensagemLocal = new MensagemMobileService(UnitOfWork.Current).ObterMensagem(msg.Id);

                                        if (mensagemLocal == null)
                                        {
                                            msg.Sincronizado = false;
                                            msg.MeuStatus = TipoMensagemStatus.NaoLida;
                                            msg.EnviadoPorPush = true;

                                            if (msg.Tipo == TipoMensagem.Usuario)
                                            {
                                                // Recent user messages have their creation time
                                                // replaced by the device's current UTC time; for
                                                // example one stamped 30 seconds ago becomes now,
                                                // while one stamped two minutes ago keeps its
                                                // received time.
                                                if (msg.DataCriacao >= DateTime.UtcNow.AddMinutes(-1))
                                                {
                                                    msg.DataCriacao = DateTime.UtcNow;
                                                }
                                            }

                                            // The save happens before the active-conversation
                                            // check, so the message is stored even when posting is
                                            // suppressed because that conversation is the one
                                            // currently open.
                                            new MensagemMobileService(UnitOfWork.Current).SalvarLocal(msg);
                                            if (MensagemMobileService.ConversaAtiva != null && MensagemMobileService.ConversaAtiva.Id == msg.ConversaId)
                                            {
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // Existing message: mark it synced, raise
                                            // UsuarioStatus only when the pushed value is higher
                                            // so the status never moves back, copy the update
                                            // time, save and return without posting.
                                            mensagemLocal.Sincronizado = true;
                                            mensagemLocal.EnviadoPorPush = true;

                                            if (msg.UsuarioStatus > mensagemLocal.UsuarioStatus)
                                            {
                                                mensagemLocal.UsuarioStatus = msg.UsuarioStatus;
                                            }

                                            mensagemLocal.DataAtualizacao = msg.DataAtualizacao;
                                            new MensagemMobileService(UnitOfWork.Current).SalvarLocal(mensagemLocal);
                                            return;
                                        }

                                        var conversa = new MensagemMobileService(UnitOfWork.Current).ObterConversa(msg.TipoConversa, msg.ConversaId);
                                        
                                        // A conversation photo, when present, is fetched at small
                                        // size to serve as the large icon.
                                        if (!String.IsNullOrEmpty(conversa?.Foto))
                                        {
                                            // A finished download is reused; otherwise the
                                            // download is started only if still waiting, then
                                            // polled every 200 ms until it reaches Concluido or
                                            // Erro. The loop has no time limit, so Show stays
                                            // suspended while the status stays in any other state.
                                            var download = new DownloadHelper().GetDownload($"http://s3.amazonaws.com/yatapp/small/{conversa.Foto}");

                                            if (download.Status == DependencyServices.StatusDownload.Concluido)
                                            {
                                                // Imagem holds the local file path that is decoded
                                                // into the large icon further down.
                                                notificacao.Imagem = download.Uri.AbsolutePath;
                                            }
                                            else
                                            {
                                                if (download.Status == DependencyServices.StatusDownload.Aguardando)
                                                {
                                                    download.IniciarDownload();
                                                }

                                                while (download.Status != DependencyServices.StatusDownload.Erro && download.Status != DependencyServices.StatusDownload.Concluido)
                                                {
                                                    await Task.Delay(200);
                                                }

                                                if (download.Status == DependencyServices.StatusDownload.Concluido)
                                                {
                                                    notificacao.Imagem = download.Uri.AbsolutePath;
                                                }

                                                download = null;
                                            }
                                        }

                                        if (conversa != null)
                                        {
                                            // With more than one unread message the localized
                                            // count text is used, e.g. 3 unread fills the string
                                            // with 3; with 0 or 1 the message text is shown, or an
                                            // attachment label when AnexoId is set.
                                            if (conversa.TotalMensagensNaoLidas > 1)
                                            {
                                                notificacao.Mensagem = FormatHelper.GetString("VocePossuiNMensagensNaoLidasDestaPessoa", new Localize().GetCurrentCultureInfo(), conversa.TotalMensagensNaoLidas);
                                            }
                                            else
                                            {
                                                notificacao.Mensagem = msg.AnexoId == null ? msg.Texto : FormatHelper.GetAnexoString(msg.Anexo.TipoAnexo);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Errors in the chat block are logged and processing
                                    // continues, so a notification is still posted with the title
                                    // and whatever text was set before the failure.
                                    ErrorHelper.TratarErro(this, "Show - ModuloSistema.Chat", e, showMessageError: false);
                                }

                                // Request code is the negated conversation id, e.g. ConversaId 42
                                // gives -42, so each private conversation gets its own
                                // PendingIntent.
                                id = Convert.ToInt32(msg.ConversaId * -1);

                                break;
                            }
                            // Group chat follows the Chat save-or-update flow, but skips messages
                            // whose sender is the session user, has no local try so failures reach
                            // the outer catch and nothing is posted, and prefixes single-message
                            // text with the sender.
                            case ModuloSistema.ChatGrupo:
                            {
                                builder.SetSmallIcon(Resource.Drawable.group);

                                msg = JsonConvert.DeserializeObject<MensagemMobileModel>(notificacao.Objeto, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });

                                if (msg == null || msg.RemetenteId == sessao.UserId)
                                {
                                    return;
                                }

                                mensagemLocal = new MensagemMobileService(UnitOfWork.Current).ObterMensagem(msg.Id);

                                if (mensagemLocal == null)
                                {
                                    msg.Sincronizado = false;
                                    msg.MeuStatus = TipoMensagemStatus.NaoLida;
                                    msg.EnviadoPorPush = true;

                                    if (msg.Tipo == TipoMensagem.Usuario)
                                    {
                                        if (msg.DataCriacao >= DateTime.UtcNow.AddMinutes(-1))
                                        {
                                            msg.DataCriacao = DateTime.UtcNow;
                                        }
                                    }

                                    new MensagemMobileService(UnitOfWork.Current).SalvarLocal(msg);
                                    if (MensagemMobileService.ConversaAtiva != null && MensagemMobileService.ConversaAtiva.Id == msg.ConversaId)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    mensagemLocal.Sincronizado = true;
                                    mensagemLocal.EnviadoPorPush = true;

                                    if (msg.UsuarioStatus > mensagemLocal.UsuarioStatus)
                                    {
                                        mensagemLocal.UsuarioStatus = msg.UsuarioStatus;
                                    }

                                    mensagemLocal.DataAtualizacao = msg.DataAtualizacao;
                                    new MensagemMobileService(UnitOfWork.Current).SalvarLocal(mensagemLocal);
                                    return;
                                }

                                var conversaGrupo = new MensagemMobileService(UnitOfWork.Current).ObterConversa(msg.TipoConversa, msg.ConversaId);

                                if (!String.IsNullOrEmpty(conversaGrupo?.Foto))
                                {
                                    var download = new DownloadHelper().GetDownload($"http://s3.amazonaws.com/yatapp/small/{conversaGrupo.Foto}");

                                    if (download.Status == DependencyServices.StatusDownload.Concluido)
                                    {
                                        notificacao.Imagem = download.Uri.AbsolutePath;
                                    }
                                    else
                                    {
                                        if (download.Status == DependencyServices.StatusDownload.Aguardando)
                                        {
                                            download.IniciarDownload();
                                        }

                                        while (download.Status != DependencyServices.StatusDownload.Erro && download.Status != DependencyServices.StatusDownload.Concluido)
                                        {
                                            await Task.Delay(200);
                                        }

                                        if (download.Status == DependencyServices.StatusDownload.Concluido)
                                        {
                                            notificacao.Imagem = download.Uri.AbsolutePath;
                                        }

                                        download = null;
                                    }
                                }

                                if (conversaGrupo != null)
                                {
                                    if (conversaGrupo.TotalMensagensNaoLidas > 1)
                                    {
                                        notificacao.Mensagem = FormatHelper.GetString("VocePossuiNMensagensNaoLidasNesseGrupo", new Localize().GetCurrentCultureInfo(), conversaGrupo.TotalMensagensNaoLidas);
                                    }
                                    else
                                    {
                                        notificacao.Mensagem = $"{msg.Remetente}: {(msg.AnexoId == null ? msg.Texto : FormatHelper.GetAnexoString(msg.Anexo.TipoAnexo))}";
                                    }
                                }

                                // Same negated-id request code as Chat, e.g. ConversaId 9 gives
                                // -9.
                                id = Convert.ToInt32(msg.ConversaId * -1);

                                break;
                            }
                            // The publication is saved as new; its attachment photo, if any, is
                            // downloaded at medium size, or from the stored value when it already
                            // starts with http, and used as both big picture and large icon. The
                            // service is disposed in finally; exceptions then reach the outer
                            // catch and nothing is posted.
                            case ModuloSistema.Publicacao:
                            {
                                builder.SetSmallIcon(Resource.Drawable.globe);

                                MobileServices.PublicacaoMobileService publicacaoMobileService = new PublicacaoMobileService(UnitOfWork.Current);

                                try
                                {
                                    var publicacao = JsonConvert.DeserializeObject<PublicacaoMobileModel>(notificacao.Objeto, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });

                                    if (publicacao != null)
                                    {
                                        publicacao.Novo = true;
                                        publicacaoMobileService.Salvar(publicacao);

                                        if (publicacao.AnexoId != null && !String.IsNullOrEmpty(publicacao.Anexo.Foto))
                                        {
                                            DependencyServices.IDownloadHelper download;
                                            if (publicacao.Anexo.Foto.StartsWith("http"))
                                            {
                                                download = new DownloadHelper().GetDownload(publicacao.Anexo.Foto);
                                            }
                                            else
                                            {
                                                download = new DownloadHelper().GetDownload($"http://s3.amazonaws.com/yatapp/medium/{publicacao.Anexo.Foto}");
                                            }

                                            if (download.Status == DependencyServices.StatusDownload.Concluido)
                                            {
                                                notificacao.Imagem = download.Uri.AbsolutePath;
                                            }
                                            else
                                            {
                                                if (download.Status == DependencyServices.StatusDownload.Aguardando)
                                                {
                                                    download.IniciarDownload();
                                                }

                                                while (download.Status != DependencyServices.StatusDownload.Erro && download.Status != DependencyServices.StatusDownload.Concluido)
                                                {
                                                    await Task.Delay(200);
                                                }

                                                if (download.Status == DependencyServices.StatusDownload.Concluido)
                                                {
                                                    notificacao.Imagem = download.Uri.AbsolutePath;
                                                }
                                            }

                                            // Imagem is set only when the download completed, so
                                            // the big picture style is skipped after a failed
                                            // download.
                                            if (notificacao.Imagem != null)
                                            {
                                                builder.SetStyle(new NotificationCompat.BigPictureStyle().BigPicture(BitmapFactory.DecodeFile(notificacao.Imagem)));
                                            }

                                            download = null;
                                        }
                                    }
                                }
                                finally
                                {
                                    publicacaoMobileService?.Dispose();
                                }
                                break;
                            }
                            // This module only picks an icon; text and image come from the model
                            // as received.
                            case ModuloSistema.Atendimento:
                            {
                                builder.SetSmallIcon(Resource.Drawable.bell);
                                break;
                            }
                            case ModuloSistema.Keepo:
                            {
                                builder.SetSmallIcon(Resource.Drawable.keepo_notific);
                                break;
                            }
                            case ModuloSistema.Cartao:
                            {
                                builder.SetSmallIcon(Resource.Drawable.cartao_notific);
                                break;
                            }
                            case ModuloSistema.Boleto:
                            {
                                builder.SetSmallIcon(Resource.Drawable.boleto_notific);
                                break;
                            }
                            // The appointment is saved on a background task whose errors are
                            // logged separately, so posting does not wait for the save. A null or
                            // malformed payload throws at deserialization or at compromisso.Id,
                            // which logs and returns without posting.
                            case ModuloSistema.Agenda:
                            {
                                builder.SetSmallIcon(Resource.Drawable.agenda_b);

                                try
                                {
                                    var compromisso = JsonConvert.DeserializeObject<CompromissoMobileModel>(notificacao.Objeto, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });
                                    
                                    Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            compromisso.Sincronizado = true;
                                            new AgendaMobileService(UnitOfWork.Current).SalvarCompromissoLocal(compromisso);
                                        }
                                        catch (Exception e)
                                        {
                                            ErrorHelper.TratarErro(this, "Show - ModuloSistema.Agenda", e, showMessageError: false);
                                        }
                                    });

                                    // Request code is the appointment id plus the constant, e.g.
                                    // id 5 gives 1717986917.
                                    id = Convert.ToInt32(1717986912 + Convert.ToInt32(compromisso.Id));
                                }
                                catch (Exception e)
                                {
                                    ErrorHelper.TratarErro(this, "Show - ModuloSistema.Agenda", e, showMessageError: false);
                                    return;
                                }

                                break;
                            }
                        }
                    }

                    // Only the Chat and Atendimento sound types set a sound, from raw resources
                    // addressed through the package name; any other value sets no sound on the
                    // builder.
                    switch (notificacao.TipoSom)
                    {
                        case TipoSom.Chat:
                        
                            builder.SetSound(
                                    Android.Net.Uri.Parse(
                                        "android.resource://" + Android.App.Application.Context.PackageName + "/" + Resource.Raw.chat));
                        break;
                        case TipoSom.Atendimento:
                            builder.SetSound(
                                Android.Net.Uri.Parse(
                                    "android.resource://" + Android.App.Application.Context.PackageName + "/" +
                                    Resource.Raw.atendimento));
                            break;
                    }

                    // Mensagem may have been replaced above by the unread-count or sender-prefixed
                    // text.
                    builder.SetContentText(notificacao.Mensagem);

                    // A decode that throws falls back to the app logo, as does having no image
                    // path.
                    if (!String.IsNullOrEmpty(notificacao.Imagem))
                    {
                        try
                        {
                            builder.SetLargeIcon(BitmapFactory.DecodeFile(notificacao.Imagem));
                        }
                        catch
                        {
                            builder.SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.logo));
                        }
                    }
                    else
                    {
                        builder.SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.logo));
                    }

                    Intent resultIntent = null;

                    // All three branches post with the module name as tag and the model's Id, the
                    // pair that Cancel removes; the local id only separates PendingIntents.
                    NotificationManager notificationManager = (NotificationManager) Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

                    // External: tapping opens Objeto, parsed as a URI, with ACTION_VIEW in
                    // whatever app handles it.
                    if (notificacao.Tipo == TipoNotificacao.Externa)
                    {
                        Android.Net.Uri uri = Android.Net.Uri.Parse(notificacao.Objeto);
                        resultIntent = new Intent(Intent.ActionView, uri);
                        builder.SetContentIntent(PendingIntent.GetActivity(Android.App.Application.Context, id, resultIntent, PendingIntentFlags.UpdateCurrent));
                        notificationManager.Notify(notificacao.Modulo.ToString(), notificacao.Id, builder.Build());
                    }
                    else if (notificacao.Tipo == TipoNotificacao.Interna)
                    {
                        // Internal: tapping opens MainActivity with the whole model as JSON in the
                        // "objeto" extra, including the downloaded Imagem path and any rewritten
                        // Mensagem.
                        resultIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                        resultIntent.PutExtra("objeto", JsonConvert.SerializeObject(notificacao));
                        builder.SetContentIntent(PendingIntent.GetActivity(Android.App.Application.Context, id, resultIntent, PendingIntentFlags.UpdateCurrent));
                        notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);
                        notificationManager.Notify(notificacao.Modulo.ToString(), notificacao.Id, builder.Build());
                    }
                    else
                    {
                        // Any other type opens MainActivity with no extras.
                        resultIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                        builder.SetContentIntent(PendingIntent.GetActivity(Android.App.Application.Context, id, resultIntent, PendingIntentFlags.UpdateCurrent));
                        notificationManager.Notify(notificacao.Modulo.ToString(), notificacao.Id, builder.Build());
                    }

                    builder = null;
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "Show", e, showMessageError: false);
            }
        }

		/// <summary>
		/// Work is queued on the UI thread and the method returns before it runs. With agendado
		/// true it rebuilds the broadcast intent just as Schedule does, same action and request
		/// code 0, so AlarmManager matches and cancels the pending alarm; extras play no part in
		/// that match. It then removes a posted notification tagged with the module name and id,
		/// which matches Show only when id equals the model's Id.
		/// </summary>
		public void Cancel(ModuloSistema modulo, int id, bool agendado = false)
		{
			Device.BeginInvokeOnMainThread(() =>
			 {
				 try
				 {
					 if (agendado)
					 {
						 var intent = CreateIntent(modulo, id);

						 PendingIntent pendingIntent = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 0,
							 intent, PendingIntentFlags.CancelCurrent);

						 var alarmManager = GetAlarmManager();

						 alarmManager.Cancel(pendingIntent);
					 }

					 NotificationManagerCompat.From(global::Android.App.Application.Context).Cancel(modulo.ToString(), id);
				 }
				 catch (Exception e)
				 {
					 ErrorHelper.TratarErro(this, "Cancel", e, showMessageError: false);
				 }
			 });
		}
        /// <summary>
        /// Handles a tapped notification on the UI thread: ignores Nenhum and Externa types, pops
        /// every modal page, then navigates by module. Several branches start syncs with
        /// Task.Factory.StartNew and open pages without waiting for them.
        /// </summary>
        public void OpenNotication(WeldeliaNotificacaoModel notificacao)
        {
            Device.BeginInvokeOnMainThread(async () =>
				{
					try
					{
						if (notificacao.Tipo == TipoNotificacao.Nenhum)
						{
							return;
						}

						if (notificacao.Tipo == TipoNotificacao.Externa)
						{
							return;
						}

						// Modals are popped one at a time until the stack is empty, so the target
						// page is not opened under an existing modal.
						while (App.Navigation.ModalStack.Any())
						{
							await App.Navigation.PopModalAsync();
						}

						switch (notificacao.Modulo)
						{
							case ModuloSistema.Publicacao:
								{
									if (App.Navigation.NavigationStack.Any())
									{
										await App.Navigation.PopToRootAsync();
									}

									// An empty payload just opens the publication list.
									if (String.IsNullOrEmpty(notificacao.Objeto))
									{
										App.PageFactory.GetPageAsNewInstance<PublicacaoViewModel>().PushPage();
										return;
									}

									var publicacao = JsonConvert.DeserializeObject<PublicacaoMobileModel>(notificacao.Objeto, new JsonSerializerSettings
									{
										DateTimeZoneHandling = DateTimeZoneHandling.Utc
									});

									// Saved as new and push-delivered before navigating; a deleted
									// publication starts a background sync and opens the list
									// instead of the detail page.
									publicacao.Novo = true;
									publicacao.EnviadoPorPush = true;

									new PublicacaoMobileService(UnitOfWork.Current).Salvar(publicacao);
									if (publicacao.Apagado)
									{
										Task.Factory.StartNew(() =>
										{
											return
												new PublicacaoMobileService(UnitOfWork.Current)
													.Sincronizar();
										});

										App.PageFactory.GetPageAsNewInstance<PublicacaoViewModel>().PushPage();
									}
									else
									{
										// The detail page receives only the publication id, as
										// text in PageItem.Codigo.
										var view = new PublicacaoViewPage()
										{
											BindingContext = new Weldelia.Mobile.Views.Base.PageItem()
											{
												Codigo = publicacao.Id.ToString()
											}
										};

										await App.Navigation.PushAsync(view, false);
									}

									break;
								}
							case ModuloSistema.Atendimento:
								{
									// Message sync with argument 0 is started without being
									// awaited; the page opens regardless of its result.
									Task.Factory.StartNew(() =>
									{
										return new MensagemMobileService(UnitOfWork.Current).SincronizarMensagems(0);
									});

									if (String.IsNullOrEmpty(notificacao.Objeto))
									{
										App.PageFactory.GetPageAsNewInstance<AtendimentoViewModel>().SendActionToPageModel<AtendimentoViewModel>(v => v.Init()).PushPage();
										return;
									}

									// The service conversation is loaded, and the payload's
									// atendimento Id, converted to long, is passed with it to the
									// conversation page.
									ConversaMobileModel conversa = await new MensagemMobileService(UnitOfWork.Current).ObterAtendimento();
									
									var atendimento = JsonConvert.DeserializeObject<AtendimentoMobileModel>(notificacao.Objeto,
                                        new JsonSerializerSettings
                                        {
                                            DateTimeZoneHandling = DateTimeZoneHandling.Utc
                                        });

                                    App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>().SendActionToPageModel<ConversaPageViewModel>(v => 
										v.Init(conversa, Convert.ToInt64(atendimento.Id))).PushModalPage();
									break;
								}
							case ModuloSistema.ChatGrupo:
								{
									// The service is disposed at the end of the using block; the
									// pushed page is initialised with the conversation captured
									// here.
									using (MensagemMobileService servico = new MensagemMobileService(UnitOfWork.Current))
									{
										var mensagem = JsonConvert.DeserializeObject<MensagemMobileModel>(notificacao.Objeto,
											new JsonSerializerSettings
											{
												DateTimeZoneHandling = DateTimeZoneHandling.Utc
											});

										ConversaMobileModel conversa = servico.ObterConversa(TipoConversa.Grupo, Convert.ToInt64(mensagem.ConversaId));

										// Unknown group conversation: sync the group list, pop to
										// root and open the group list; known one: sync group
										// messages and open it modally.
										if (conversa == null)
										{
											servico.SincronizarConversasGrupo(false);
											if (App.Navigation.NavigationStack.Any())
											{
												await App.Navigation.PopToRootAsync();
											}

											App.PageFactory.GetPageAsNewInstance<ConversaGrupoViewModel>().PushPage();
										}
										else
										{
											servico.SincronizarMensagemsGrupo();
											App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>().PushModalPage().SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa));
										}
									}

									break;
								}
							case ModuloSistema.Chat:
								{
									using (MensagemMobileService servico = new MensagemMobileService(UnitOfWork.Current))
									{
										var mensagem = JsonConvert.DeserializeObject<MensagemMobileModel>(notificacao.Objeto,
											new JsonSerializerSettings
											{
												DateTimeZoneHandling = DateTimeZoneHandling.Utc
											});

										ConversaMobileModel conversa = servico.ObterConversa(TipoConversa.Privado, Convert.ToInt64(mensagem.ConversaId));

										// Unknown private conversation: sync conversations, pop to
										// root and open the user conversation list.
										if (conversa == null)
										{
											servico.SincronizarConversas(false);
											if (App.Navigation.NavigationStack.Any())
											{
												await App.Navigation.PopToRootAsync();
											}

											App.PageFactory.GetPageAsNewInstance<ConversaUsuarioViewModel>().PushPage();
										}
										else
										{
											servico.SincronizarMensagems(conversa.Id);

											// A conversation id above zero opens directly; zero or
											// below opens with the message's AtendimentoId, and if
											// that has no value .Value throws and the outer catch
											// logs it.
											if (conversa.Id > 0)
											{
												App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>().PushModalPage().SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa));
											}
											else
											{
												App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>().SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa, Convert.ToInt64(mensagem.AtendimentoId.Value))).PushModalPage();
											}
										}
									}

									break;
								}
							// These modules navigate nowhere beyond the modal popping above.
							case ModuloSistema.Keepo:
							case ModuloSistema.Cartao:
							case ModuloSistema.Boleto:
								{
									break;
								}
							case ModuloSistema.Agenda:
								{
									// Pops to root first; an empty payload starts a background
									// appointment sync and opens the list.
									using (AgendaMobileService service = new AgendaMobileService(UnitOfWork.Current))
									{										
										if (App.Navigation.NavigationStack.Any())
										{
											await App.Navigation.PopToRootAsync();
										}

										if (String.IsNullOrEmpty(notificacao.Objeto))
										{
											Task.Factory.StartNew(() =>
											{
												return new AgendaMobileService(UnitOfWork.Current).SincronizarCompromissos();
											});

											App.PageFactory.GetPageAsNewInstance<AgendaListViewModel>().PushPage();
											return;
										}

										var compromisso = JsonConvert.DeserializeObject<CompromissoMobileModel>(notificacao.Objeto, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });
										// Marked synced and saved on a background task; a deleted
										// appointment opens the list, any other opens the tabbed
										// view initialised with it.
										compromisso.Sincronizado = true;
										
										Task.Factory.StartNew(() =>
										{
											new AgendaMobileService(UnitOfWork.Current).SalvarCompromissoLocal(
												compromisso);
										});
										

										if (compromisso.Apagado)
										{
											App.PageFactory.GetPageAsNewInstance<AgendaListViewModel>().PushPage();
											return;
										}
										App.PageFactory.GetPageAsNewInstance<AgendaTabbedViewModel>().SendActionToPageModel<AgendaTabbedViewModel>(v => v.Init(compromisso)).PushPage();
									}
									break;
								}
						}
					}
					catch (Exception e)
					{
						ErrorHelper.TratarErro(this, "OpenNotication", e, showMessageError: false);
					}
				});
        }

        /// <summary>
        /// Explicit intent to ScheduledAlarmHandler whose action joins module and id with an
        /// underscore, e.g. Chat and 7 give "Chat_7"; this action is what keeps each scheduled
        /// alarm's PendingIntent distinct.
        /// </summary>
        private Intent CreateIntent(ModuloSistema modulo, int id)
		{
            return new Intent(global::Android.App.Application.Context, typeof(ScheduledAlarmHandler))
		        .SetAction(String.Format("{0}_{1}", modulo, id));
		}

		private AlarmManager GetAlarmManager()
		{
			// The as cast yields null if the system service is not an AlarmManager.
			return global::Android.App.Application.Context.GetSystemService (global::Android.App.Application.AlarmService) as AlarmManager;
		}

        /// <summary>
        /// Converts to UTC, treating Local and Unspecified times as local and keeping Utc ones,
        /// then subtracts the span from DateTime.MinValue to the Unix epoch, leaving milliseconds
        /// since the epoch; e.g. ten seconds past the epoch gives 10000. A time before the epoch
        /// pushes AddSeconds below MinValue, which throws ArgumentOutOfRangeException.
        /// </summary>
        private long NotifyTimeInMilliseconds(DateTime notifyTime)
        {
            DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            double epochDiff = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
            long utcAlarmTimeInMillis = utcTime.AddSeconds(-epochDiff).Ticks / TimeSpan.TicksPerMillisecond;

            return utcAlarmTimeInMillis;
        }
    }
}
