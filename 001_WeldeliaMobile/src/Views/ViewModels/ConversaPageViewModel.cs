/*
 * Drives one chat screen: it loads a conversation's message history into day-keyed groups, merges
 * message, group-status and Atendimento changes pushed through the observer callbacks, and sends
 * text or media. After construction, Init (or its overload that first loads an Atendimento)
 * publishes the conversation as MensagemMobileService.ConversaAtiva, configures title, status and
 * input through ConfigurarConversa, binds the first history page and then registers for message
 * updates. Incoming messages go through AtualizarItem, which adds, updates or removes entries in
 * Items and raises ScrollDown. BuscarHistorico prepends older pages and raises ScrollUp.
 * VoltarCommandCall unregisters all three observers when the user leaves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using Weldelia.Models;
using Weldelia.Models.Empresa;
using Weldelia.Models.Grupo;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.LocalNotifications;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Splat;
using Weldelia.Mobile.DependencyServices;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// Implements the three observer interfaces so the mobile services can push message,
    /// group-status and Atendimento changes through the UpdateItem and UpdateList overloads; every
    /// property keeps its value through the base class's GetField/SetField pair.
    /// </summary>
    public class ConversaPageViewModel : BasePageModel, IMensagemObserver, IGrupoObserver, IAtendimentoObserver
    {
        public string Background
        {
            get { return this.GetField<string>(); }
            set { this.SetField(value); }
        }
        public string ImageTmp
        {
            get { return this.GetField<string>(); }
            set { this.SetField(value); }
        }
        public string Titulo
        {
            get { return this.GetField<string>(); }
            set { this.SetField(value); }
        }
        public string Status
        {
            get { return this.GetField<string>(); }
            set { this.SetField(value); }
        }
        public bool IsBusy
        {
            get { return this.GetField<bool>(); }
            set { this.SetField(value); }
        }
        /// <summary>
        /// Setting the text also recomputes SendEnable, so the send button follows the box: any
        /// non-empty text enables it, and clearing it to empty, as after a send, disables it.
        /// </summary>
        public string Mensagem
        {
            get { return this.GetField<string>(); }
            set
            {
                this.SetField(value);
                SendEnable = !string.IsNullOrEmpty(Mensagem);
            }
        }
        public string PlaceHolder
        {
            get { return this.GetField<string>(); }
            set { this.SetField(value); }
        }
        public string ImageUrl
        {
            get { return this.GetField<string>(); }
            set { this.SetField(value); }
        }
        /// <summary>
        /// Placeholder image name chosen from the conversation type: individual conversations get
        /// the original placeholder, every other type gets the group placeholder, and no
        /// conversation yields an empty string. It has no backing field, so the Conversa setter
        /// raises its change notification.
        /// </summary>
        public string ImageLoading
        {
            get
            {
                return Conversa != null ? (Conversa.Tipo != TipoConversa.Individual) ? "SemFoto_grupo" : "SemFoto_original" : string.Empty;
            }
        }
        /// <summary>
        /// Attachment button availability: Init sets it from the company setting for individual
        /// chats, and ConfiguraStatusGrupo sets it from the group status's PermiteMidia for groups.
        /// </summary>
        public bool AnexoEnable
        {
            get { return this.GetField<bool>(); }
            set { this.SetField(value); }
        }
        /// <summary>
        /// Whether the chat input is usable; ConfigurarConversa turns it off for a finished or
        /// cancelled Atendimento, and ConfiguraStatusGrupo turns it off for an inactive group.
        /// </summary>
        public bool ChatEnable
        {
            get { return this.GetField<bool>(); }
            set { this.SetField(value); }
        }
        public bool SendEnable
        {
            get { return this.GetField<bool>(); }
            set { this.SetField(value); }
        }
        public ConversaMobileModel Conversa
        {
            get { return this.GetField<ConversaMobileModel>(); }
            set
            {
                this.SetField(value);

                // ImageLoading is derived from Conversa, so its notification is raised here;
                // assigning null raises none.
                if (value != null)
                    OnPropertyChanged("ImageLoading");
            }
        }
        /// <summary>
        /// Non-null only after the Init overload with a positive Atendimento id. When it is set,
        /// the history queries, the send fallback, message filtering and the status line all go
        /// through it.
        /// </summary>
        public AtendimentoMobileModel Atendimento
        {
            get { return this.GetField<AtendimentoMobileModel>(); }
            set { this.SetField(value); }
        }
        /// <summary>
        /// List header view: a loading view after construction, a spinner when a history page comes
        /// back full, the empty-state view when there are no messages, or null.
        /// </summary>
        public View Header
        {
            get { return this.GetField<View>(); }
            set { this.SetField(value); }
        }
        public bool IsGroup
        {
            get { return this.GetField<bool>(); }
            set
            {
                // SetField is called only on an actual change, so the repeated IsGroup = true
                // assignments in AtualizarItem reach it just once.
                if (IsGroup != value)
                {
                    this.SetField(value);
                }
            }
        }
        public ObservableCollection<Grouping<string, MensagemMobileModel>> Items
        {
            get { return this.GetField<ObservableCollection<Grouping<string, MensagemMobileModel>>>(); }
            set
            {
                this.SetField(value);
                // Each new collection is registered with the Xamarin.Forms binding engine for
                // cross-thread access. The engine routes its accesses through this callback, which
                // runs them while holding a lock on the collection itself. Every replacement of
                // Items, in Init and BuscarHistorico, registers the new instance again.
                BindingBase.EnableCollectionSynchronization(value, null, (list, context, action, writeAccess) =>
                {
                    lock (list)
                    {
                        action();
                    }
                });
            }
        }
        /// <summary>
        /// Newest message known to the page: Init sets it to the newest loaded item, and
        /// AtualizarItem sets it to each message it appends; both use it as the scroll target.
        /// </summary>
        public MensagemMobileModel UltimaMensagem
        {
            get { return this.GetField<MensagemMobileModel>(); }
            set { this.SetField(value); }
        }
        public ICommand EnviarCommand
        {
            get { return this.GetField<ICommand>(); }
            set { this.SetField(value); }
        }
        public ICommand AnexoCommand
        {
            get { return this.GetField<ICommand>(); }
            set { this.SetField(value); }
        }
        public ICommand MenuCommand
        {
            get { return this.GetField<ICommand>(); }
            set { this.SetField(value); }
        }

        public ICommand PerfilCommand
        {
            get { return this.GetField<ICommand>(); }
            set { this.SetField(value); }
        }

        public ICommand VoltarCommand
        {
            get { return this.GetField<ICommand>(); }
            set { this.SetField(value); }
        }

        /// <summary>
        /// Raised with the group and the item to bring into view at the bottom, after the initial
        /// load and whenever AtualizarItem appends a message.
        /// </summary>
        public delegate void OnScrollEventHandler(MensagemScrollEventArgs e);
        public event OnScrollEventHandler ScrollDown;
        protected virtual void OnScrollDown(MensagemScrollEventArgs e)
        {
            ScrollDown?.Invoke(e);
        }
        /// <summary>
        /// Raised by BuscarHistorico with the message that was first before older history was
        /// prepended, so the view can keep that message in place.
        /// </summary>
        public delegate void OnScrollUpEventHandler(MensagemScrollEventArgs e);
        public event OnScrollUpEventHandler ScrollUp;
        protected virtual void OnScrollUp(MensagemScrollEventArgs e)
        {
            ScrollUp?.Invoke(e);
        }

        /// <summary>
        /// Puts the page into its pre-Init state: no conversation, an empty send box with sending
        /// disabled, chat input enabled, attachments off and a loading header. Only the group
        /// observer is registered here. The message observer is registered at the end of Init, and
        /// the Atendimento observer only by the Init overload with a positive id.
        /// </summary>
        public ConversaPageViewModel() : base()
        {
            try
            {
                this.Conversa = null;
                this.Atendimento = null;
                this.UltimaMensagem = null;
                this.ImageUrl = string.Empty;
                this.Status = string.Empty;
                this.ImageTmp = string.Empty;
                this.IsGroup = false;
                this.Mensagem = string.Empty;
                this.PlaceHolder = string.Empty;
                this.ChatEnable = true;
                this.SendEnable = false;
                this.Header = new Base.WeldeliaHeaderLoad();

                MobileServices.GrupoMobileService.RegistrarObservador(this);

                this.AnexoEnable = false;

                VoltarCommand = new PageFactoryCommand(VoltarCommandCall);
                EnviarCommand = new PageFactoryCommand(EnviarMensagem);
                AnexoCommand = new PageFactoryCommand(EnviarMensagemAnexo);
                MenuCommand = new PageFactoryCommand(MenuCommandCall);
                PerfilCommand = new PageFactoryCommand<ConversaMobileModel>(PerfilCommandCall);

                this.Background = FormatHelper.GetImageName("background2internas");
            }
            catch (Exception ex)
            {
                // Any failure during setup goes to ErrorHelper under the label "Load" and does not
                // escape the constructor.
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        /// <summary>
        /// Sends the current Mensagem text. A recognised YouTube URL is first turned into an
        /// uploaded YouTube attachment, and the text is replaced by the video title. The send
        /// itself is then started on a separate task that is not awaited, so IsBusy covers the
        /// attachment upload and the start of the task, not delivery.
        /// </summary>
        private async void EnviarMensagem()
        {
            try
            {
                IsBusy = true;
                // Sending is disabled before any work starts, and only a later change of Mensagem
                // to non-empty text enables it again.
                SendEnable = false;

                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    AnexoModel anexo = null;

                    //Verificar se a mensagem é um link do youtube;
                    var youtubeSrv = DependencyService.Get<IYouTubeService>();
                    // The text is replaced only when the service both recognises the URL and
                    // returns a non-empty title. Otherwise the text is sent as typed, with no
                    // attachment.
                    if (youtubeSrv.CheckUrl(Mensagem))
                    {
                        var title = youtubeSrv.GetTitle(Mensagem);
                        if (!string.IsNullOrEmpty(title))
                        {
                            // The attachment holds the watch URL rebuilt from the extracted video
                            // id, a 480x360 size and the thumbnail URL. EnviarAnexo's result
                            // replaces anexo, and that result's Id is sent with the message.
                            anexo = new AnexoModel
                            {
                                TipoAnexo = TipoAnexo.YouTube,
                                Path = $"{"https://www.youtube.com/watch?v="}{youtubeSrv.GetIdVideo(Mensagem)}",
                                AlturaAnexo = 360,
                                LarguraAnexo = 480,
                                Foto = youtubeSrv.GetThumbnailUrl(Mensagem)
                            };
                            anexo = await servico.EnviarAnexo(anexo);
                            // Assigning the title goes through the Mensagem setter, so the title,
                            // not the URL, is the text that gets sent.
                            Mensagem = title;
                        }
                    }

                    // The text is copied into a local before Mensagem is cleared below, so the
                    // background send uses this value and not the emptied property. A conversation
                    // Id above zero sends to the conversation; zero or below routes the send
                    // through the Atendimento's Id instead.
                    var texto = Mensagem;

                    //Realiza o envio da mensagem em uma task separada
                    if (Conversa.Id > 0)
                        Task.Factory.StartNew(() => servico.EnviarMensagem(Conversa.Tipo, Conversa.Id, texto, anexo?.Id));
                    else
                        Task.Factory.StartNew(() => servico.EnviarMensagem(Atendimento.Id, texto, anexo?.Id));

                    this.Mensagem = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "EnviarMensagem", ex);
            }
            finally
            {
                // The busy state is reset in finally, so it is cleared even when the YouTube
                // lookup or the upload fails.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Shows an action sheet with four media sources: gallery photo, gallery video, camera
        /// photo and camera video. Each comes with a 48x48 icon from the app resources, and the
        /// icons are awaited one after another before the sheet appears. Each choice calls the
        /// matching capture method, which ends by opening the attachment page.
        /// </summary>
        private async void EnviarMensagemAnexo()
        {
            try
            {
                var config = new ActionSheetConfig();
                config.Add(FormatHelper.GetString("EnviarFoto"), new Action(() => AbrirGaleria()), (await BitmapLoader.Current.LoadFromResource("galery", 48, 48)))
                             .Add(FormatHelper.GetString("EnviarVideo"), new Action(() => AbrirVideos()), (await BitmapLoader.Current.LoadFromResource("galery_video", 48, 48)))
                             .Add(FormatHelper.GetString("UsarCamera"), new Action(() => AbrirCamera()), (await BitmapLoader.Current.LoadFromResource("camera_black", 48, 48)))
                             .Add(FormatHelper.GetString("GravarVideo"), new Action(() => GravarVideo()), (await BitmapLoader.Current.LoadFromResource("camera_video", 48, 48)))
                             .SetCancel(FormatHelper.GetString("Cancelar"));

                UserDialogs.Instance.ActionSheet(config);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "tbi_Clicked", ex);
            }
        }

        /// <summary>
        /// Lets the user pick a photo, copies it through IPathService into app storage as an image,
        /// and opens the EnviarAnexoViewModel page modally with that copy. Sending happens on that
        /// page; this method only prepares the attachment and chooses its target.
        /// </summary>
        private async void AbrirGaleria()
        {
            try
            {
                // CrossMedia must be initialised before its capability flags and pick methods are
                // used. When picking is unsupported, an alert is shown and nothing else happens.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("PastaIndisponivel"), FormatHelper.GetString("SemAcesso"), FormatHelper.GetString("OK"));
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync();
                // A null result means the picker returned no file, for example after the user
                // cancels, and the method ends silently.
                if (file == null)
                    return;

                AnexoModel anexo = null;
                FileInfoModel fileinfo = null;

                var srvPath = DependencyService.Get<IPathService>();

                // The picked file is read into memory and saved again, so the attachment points at
                // the saved copy's path, not the picker's original path.
                byte[] fileArray = srvPath.OpenFileToBytes(file.Path);

                fileinfo = await srvPath.SaveFile(fileArray, TipoArquivo.Imagem);

                anexo = new AnexoModel
                {
                    TipoAnexo = TipoAnexo.Imagem,
                    Path = fileinfo.Path
                };

                // The modal page is initialised with the Atendimento whenever one is loaded,
                // otherwise with the conversation. The closure passes along the anexo and fileinfo
                // built above.
                PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>(false)
                            .PushModalPage(true)
                            .SendActionToPageModel((v) =>
                            {
                                if (Atendimento != null)
                                    v.Init(Atendimento, anexo, fileinfo);
                                else
                                    v.Init(Conversa, anexo, fileinfo);
                            });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirGaleria", ex);
            }
        }

        /// <summary>
        /// Follows the same flow as AbrirGaleria for a picked video, with a platform-specific copy
        /// step and a size limit checked on the stored result.
        /// </summary>
        private async void AbrirVideos()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("PastaIndisponivel"), FormatHelper.GetString("SemAcesso"), FormatHelper.GetString("OK"));
                    return;
                }

                var file = await CrossMedia.Current.PickVideoAsync();
                if (file == null)
                    return;

                AnexoModel anexo = null;
                FileInfoModel fileinfo = null;

                var srvPath = DependencyService.Get<IPathService>();

                // Android copies the file's bytes unchanged. iOS converts the picked MOV to MP4
                // behind a loading dialog, hides the dialog and then waits 200 ms before
                // continuing.
                switch (Device.OS)
                {
                    case TargetPlatform.Android:
                        byte[] fileArray = srvPath.OpenFileToBytes(file.Path);
                        fileinfo = await srvPath.SaveFile(fileArray, TipoArquivo.Video);
                        break;


                    case TargetPlatform.iOS:
                        UserDialogs.Instance.ShowLoading(FormatHelper.GetString("ConverteVideo"));
                        fileinfo = await srvPath.ConvertoMovToMp4(file.Path);
                        UserDialogs.Instance.HideLoading();
                        await Task.Delay(200);
                        break;
                }

                // 15728640 is 15 × 1024 × 1024 bytes. On iOS the check applies to the converted
                // MP4, so the converted size decides. A 16,000,000-byte result is over the limit
                // and gets an alert instead of the attachment page.
                if (fileinfo.Size > 15728640)
                {
                    //Arquivo maior que 15MB.
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("ArquivoMuitoGrande"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("OK"));
                    return;
                }

                anexo = new AnexoModel
                {
                    TipoAnexo = TipoAnexo.Video,
                    Path = fileinfo.Path
                };

                PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>(false)
                            .PushModalPage(true)
                            .SendActionToPageModel((v) =>
                            {
                                if (Atendimento != null)
                                    v.Init(Atendimento, anexo, fileinfo);
                                else
                                    v.Init(Conversa, anexo, fileinfo);
                            });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirGaleria", ex);
            }
        }

        /// <summary>
        /// Takes a photo when a camera is available and photo capture is supported. It then
        /// prepares the photo exactly as AbrirGaleria does: copy it into app storage as an image
        /// and open the attachment page.
        /// </summary>
        private async void AbrirCamera()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable ||
                 !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CameraIndisponivel"), FormatHelper.GetString("SemCamera"), FormatHelper.GetString("OK"));
                    return;
                }

                // Each capture reuses the same file name in the Weldelia folder.
                var file = await CrossMedia.Current.TakePhotoAsync(
                    new StoreCameraMediaOptions
                    {
                        Directory = "Weldelia",
                        Name = "profile.jpg"
                    }
                );
                if (file == null)
                    return;

                AnexoModel anexo = null;
                FileInfoModel fileinfo = null;

                var srvPath = DependencyService.Get<IPathService>();

                // Unlike the two video paths, the photo paths apply no size limit to the saved
                // file.
                byte[] fileArray = srvPath.OpenFileToBytes(file.Path);
                fileinfo = await srvPath.SaveFile(fileArray, TipoArquivo.Imagem);

                anexo = new AnexoModel
                {
                    TipoAnexo = TipoAnexo.Imagem,
                    Path = fileinfo.Path
                };

                PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>(false)
                            .PushModalPage(true)
                            .SendActionToPageModel((v) =>
                            {
                                if (Atendimento != null)
                                    v.Init(Atendimento, anexo, fileinfo);
                                else
                                    v.Init(Conversa, anexo, fileinfo);
                            });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirCamera", ex);
            }
        }

        /// <summary>
        /// Records a video with the camera and copies its bytes into app storage on every platform,
        /// with no MOV-to-MP4 conversion, then applies the same 15 MiB limit as AbrirVideos before
        /// opening the attachment page.
        /// </summary>
        private async void GravarVideo()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable ||
                 !CrossMedia.Current.IsTakeVideoSupported)
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CameraIndisponivel"), FormatHelper.GetString("SemCamera"), FormatHelper.GetString("OK"));
                    return;
                }

                var file = await CrossMedia.Current.TakeVideoAsync(
                    new StoreVideoOptions
                    {
                        Directory = "Weldelia",
                        Name = "profile.mp4"
                    }
                );
                if (file == null)
                    return;

                AnexoModel anexo = null;
                FileInfoModel fileinfo = null;

                var srvPath = DependencyService.Get<IPathService>();

                byte[] fileArray = srvPath.OpenFileToBytes(file.Path);
                fileinfo = await srvPath.SaveFile(fileArray, TipoArquivo.Video);

                if (fileinfo.Size > 15728640)
                {
                    //Arquivo maior que 15MB.
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("ArquivoMuitoGrande"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("OK"));
                    return;
                }

                anexo = new AnexoModel
                {
                    TipoAnexo = TipoAnexo.Video,
                    Path = fileinfo.Path
                };

                PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>(false)
                            .PushModalPage(true)
                            .SendActionToPageModel((v) =>
                            {
                                if (Atendimento != null)
                                    v.Init(Atendimento, anexo, fileinfo);
                                else
                                    v.Init(Conversa, anexo, fileinfo);
                            });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "GravarVideo", ex);
            }
        }

        //Atualiza o item de tela com o registro atualizado
        private void AtualizarItem(MensagemMobileModel item)
        {
            //Verificar se a mensagem é da conversa atual.
            if (Items == null || Conversa == null || Conversa.Tipo != item.TipoConversa || Conversa.Id != item.ConversaId)
                return;
            // When an Atendimento is loaded, messages that belong to another Atendimento of the
            // same conversation are ignored as well.
            if (Atendimento != null && item.AtendimentoId != Atendimento.Id)
                return;

            // Merges one incoming message into the day groups. It finds the group keyed by the
            // message's formatted day, then adds, updates or removes the matching entry, marks
            // received messages of the open conversation as read, and scrolls down only when the
            // message was appended. A cancelled message is removed if it is shown and is otherwise
            // never added.
            try
            {
                var insert = false;

                // DataCriacao.Value is read directly. A message without a creation date throws,
                // and the catch below reports it.
                item.DataFormatada = FormatHelper.FormatarDataLongaSemHora(item.DataCriacao.Value);

                // LastOrDefault takes the latest group with that day key if the key appears in
                // more than one group.
                var grupo = Items.LastOrDefault(p => p.Key == item.DataFormatada);

                if (grupo != null)
                {
                    // Entries are matched by IdInterno when the message's IdInterno is positive,
                    // and by Id otherwise. When nothing matches, the code treats the resulting
                    // negative index as not found.
                    var itemidx = grupo.IndexOf((item.IdInterno > 0) ? grupo.FirstOrDefault(n => n.IdInterno == item.IdInterno) : grupo.FirstOrDefault(n => n.Id == item.Id));

                    // Fallback match: a sent entry whose recipient status is at most Enviado and
                    // whose text is identical. This lets an update carrying new ids find an
                    // earlier pending entry with the same text.
                    if (itemidx < 0)
                        itemidx = grupo.IndexOf(grupo.FirstOrDefault(p => p.Tipo == TipoMensagem.Enviado && p.UsuarioStatus <= TipoMensagemStatus.Enviado && p.Texto == item.Texto));

                    // A sent message still in the Enviando state is a new outgoing entry. It is
                    // appended once and ignored if already present, so a repeated notification
                    // does not duplicate it.
                    if (item.Tipo == TipoMensagem.Enviado && item.MeuStatus == TipoMensagemStatus.Enviando)
                    {
                        if (itemidx >= 0)
                            return;

                        grupo.Add(item);
                        insert = true;
                    }
                    else
                    {
                        if (itemidx >= 0)
                        {
                            var itemtmp = grupo[itemidx];

                            // A cancelled message that is on screen is removed, and nothing else
                            // follows: no read marking and no scroll.
                            if (item.MeuStatus == TipoMensagemStatus.Cancelado)
                            {
                                grupo.Remove(itemtmp);
                                return;
                            }

                            // The existing entry is changed only when something it shows differs:
                            // a different creation date, a different own status for a received
                            // message, or a different recipient status for a sent one. The object
                            // is modified in place, so it keeps its position in the group.
                            if ((itemtmp.DataCriacao != item.DataCriacao) ||
                                (itemtmp.Tipo == TipoMensagem.Recebido && (itemtmp.MeuStatus != item.MeuStatus)) ||
                                (itemtmp.Tipo == TipoMensagem.Enviado && (itemtmp.UsuarioStatus != item.UsuarioStatus)))
                            {
                                // A negative Id on the existing entry takes the update's positive
                                // Id. An entry with Id -3 updated with Id 812 becomes 812; a
                                // positive Id is never overwritten.
                                if (itemtmp.Id < 0 && item.Id > 0)
                                    grupo[itemidx].Id = item.Id;

                                grupo[itemidx].DataCriacao = item.DataCriacao;
                                grupo[itemidx].UsuarioStatus = item.UsuarioStatus;
                                grupo[itemidx].MeuStatus = item.MeuStatus;
                            }
                        }
                        else
                        {
                            if (item.MeuStatus == TipoMensagemStatus.Cancelado)
                                return;

                            // A message not yet shown is placed by date: before the earliest entry
                            // created after it, or at the end. With entries at 10:00, 10:05 and
                            // 10:10, a message at 10:07 goes in front of 10:10 without scrolling.
                            // A message at 10:15 is appended and sets insert, which triggers the
                            // scroll.
                            var itemOrderby = grupo.OrderBy(p => p.DataCriacao).FirstOrDefault(p => p.DataCriacao > item.DataCriacao);

                            if (itemOrderby == null)
                            {
                                insert = true;
                                grupo.Add(item);
                            }
                            else
                            {
                                // The index comes from the group's current order, so the result is
                                // chronological only while the group is kept sorted.
                                var idx = grupo.IndexOf(itemOrderby);
                                grupo.Insert(idx, item);
                            }
                        }
                    }

                }
                else
                {
                    // A cancelled message never creates a group. Any other message for a new day
                    // starts a group appended after all existing groups, and the loading or
                    // empty-state header is cleared because the list now has content.
                    if (item.MeuStatus == TipoMensagemStatus.Cancelado)
                        return;

                    Header = null;
                    IsGroup = true;

                    grupo = new Grouping<string, MensagemMobileModel>(item.DataFormatada, new List<MensagemMobileModel> { item });
                    Items.Add(grupo);
                    insert = true;
                }

                //Valida se o item atual é o da tela, se for marca a mensagem como lida.
                if ((MensagemMobileService.ConversaAtiva?.Id ?? 0) == item.ConversaId && item.Tipo == TipoMensagem.Recebido && item.MeuStatus < TipoMensagemStatus.Lida)
                {
                    // This branch runs for added and updated entries alike, so a received message
                    // already on screen is marked read when an update arrives while this
                    // conversation is active. The check compares only the conversation Id.
                    using (var servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        //Altera o status da mensagem e atualiza no banco e no server.
                        item.MeuStatus = TipoMensagemStatus.Lida;
                        // The item is flagged as not synchronised before AtualizarStatus stores
                        // the new Lida status.
                        item.Sincronizado = false;
                        servico.AtualizarStatus(item);
                    }
                }


                // With content present the grouped list is shown. An empty Items switches to the
                // empty-state header and skips scrolling.
                if (Items.Any())
                    IsGroup = true;
                else
                {
                    IsGroup = false;
                    Header = new WeldeliaHeaderEmpty("SemMensagens");
                    return;
                }

                // Only appends, whether at the end of a group or as a new group, update
                // UltimaMensagem and raise ScrollDown. In-place updates and mid-group inserts keep
                // the current scroll position.
                if (insert)
                {
                    UltimaMensagem = item;
                    OnScrollDown(new MensagemScrollEventArgs
                    {
                        Grupo = grupo,
                        Item = item
                    });
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AtualizarItem", ex);
            }
        }

        /// <summary>
        /// Refreshes the title, image, status line and input availability from Conversa and
        /// Atendimento. It is async void and no caller awaits it. For groups the status arrives
        /// later from GrupoMobileService, while the caller has already moved on.
        /// </summary>
        private async void ConfigurarConversa()
        {
            try
            {
                Titulo = Conversa.Titulo;
                // Without a photo the image is a placeholder resource chosen by type; otherwise
                // the photo name is appended to a fixed base URL.
                ImageUrl = string.IsNullOrEmpty(Conversa.Foto) ? Conversa.Tipo == TipoConversa.Individual ? "SemFoto_original" : "SemFoto_grupo" : "http://media.example/small/" + Conversa.Foto;

                if (Conversa.Tipo == TipoConversa.Individual)
                {
                    // Status priority: the Atendimento's own status text first, then the online
                    // label, then a last-seen text formatted from DataAtualizacao, and otherwise
                    // empty.
                    if (Atendimento != null)
                        Status = Atendimento.AtendimentoStatus;
                    else if (Conversa.OnLine)
                        Status = FormatHelper.GetString("OnLine");
                    else if (Conversa.DataAtualizacao != null)
                        Status = FormatHelper.FormatarDataVisto(Conversa.DataAtualizacao.Value);
                    else
                        Status = string.Empty;

                    if (Atendimento != null) //Verifica se é um atendimento.
                    {
                        // A finished or cancelled Atendimento locks the input: the draft is
                        // cleared, sending and the chat box are disabled, and the placeholder
                        // shows why. Any other state enables the chat again, so an Atendimento
                        // update that reopens it restores the input.
                        if (Atendimento.Status == StatusAtendimento.Finalizado || Atendimento.Status == StatusAtendimento.Cancelado)
                        {
                            //Atendimento não esta em andamento, ocultar chat e bloquear mensagens.
                            this.SendEnable = false;
                            this.Mensagem = string.Empty;
                            this.ChatEnable = false;
                            PlaceHolder = FormatHelper.GetString("AtendimentoFinalizadoCancelado");
                            return;
                        }

                        this.ChatEnable = true;
                        PlaceHolder = FormatHelper.GetString("DigiteUmaMensagem");
                    }
                    else
                    {
                        this.ChatEnable = true;
                        PlaceHolder = FormatHelper.GetString("DigiteUmaMensagem");
                    }
                }
                else
                {
                    // A null status from ObterStatus is ignored by ConfiguraStatusGrupo, so the
                    // previous group state stays on screen.
                    GrupoStatusModel result = await new GrupoMobileService(App.UnitOfWork).ObterStatus(Conversa.Id);

                    ConfiguraStatusGrupo(result);
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfigurarConversa", ex);
            }
        }

        /// <summary>
        /// Maps a group status onto the status line and input. An active group shows the online
        /// label, enables chat and allows attachments only when PermiteMidia is set. An inactive
        /// group shows blocked or offline, and disables chat and attachments. The group-status
        /// observer callbacks also call this directly.
        /// </summary>
        private void ConfiguraStatusGrupo(GrupoStatusModel status)
        {
            try
            {
                if (status == null)
                    return;

                if (status.Ativo)
                {
                    Status = FormatHelper.GetString("OnLine");

                    this.ChatEnable = true;
                    this.PlaceHolder = FormatHelper.GetString("DigiteUmaMensagem");
                    this.AnexoEnable = status.PermiteMidia;
                }
                else
                {
                    Status = status.Bloqueado ? FormatHelper.GetString("Grupo_Bloqueado") : FormatHelper.GetString("Grupo_OffLine");

                    this.ChatEnable = false;
                    this.PlaceHolder = FormatHelper.GetString("Mensagem_Bloqueado");
                    this.AnexoEnable = false;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfiguraStatusGrupo", ex);
            }
        }

        /// <summary>
        /// Clean-up when the user leaves the page: it unregisters from all three services so no
        /// further updates reach this instance. It then deletes an individual conversation whose
        /// history finished loading with no messages. While Items is still null, the conversation
        /// is kept.
        /// </summary>
        private async void VoltarCommandCall()
        {
            try
            {
                MobileServices.MensagemMobileService.RemoverObservador(this);
                MobileServices.GrupoMobileService.RemoverObservador(this);
                MobileServices.AtendimentoMobileService.RemoverObservador(this);

                if (Conversa != null && Conversa.Tipo == TipoConversa.Individual && Items != null && !Items.Any())
                {
                    await new MensagemMobileService(App.UnitOfWork).RemoverConversa(Conversa);
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "VoltarCommandCall", ex);
            }
        }

        /// <summary>
        /// Builds the overflow menu from the current Conversa. Profile or group info and clear
        /// conversation are always offered; add favourite and block user appear only for individual
        /// conversations with a non-zero Id. Each icon is awaited before the sheet is shown.
        /// </summary>
        private async void MenuCommandCall()
        {
            try
            {
                var config = new ActionSheetConfig();
                config.SetCancel(FormatHelper.GetString("Cancelar"));
                config.Add((Conversa.Tipo == TipoConversa.Individual) ? FormatHelper.GetString("ExibirPerfil") : FormatHelper.GetString("InformacoeDeGrupo"), () => PerfilCommandCall(Conversa), (await BitmapLoader.Current.LoadFromResource("user_perfil_black", 48, 48)));

                if (Conversa.Id != 0 && Conversa.Tipo == TipoConversa.Individual)
                    config.Add(FormatHelper.GetString("AdicionarFavorito"), () => AdicionarFavoritoCommandCall(Conversa), (await BitmapLoader.Current.LoadFromResource("favorito_add_black", 48, 48)));

                config.Add(FormatHelper.GetString("LimparConversa"), () => LimparConversaCommandCall(Conversa), (await BitmapLoader.Current.LoadFromResource("del_msg_black", 48, 48)));

                if (Conversa.Id != 0 && Conversa.Tipo == TipoConversa.Individual)
                    config.Add(FormatHelper.GetString("BloquearUsuario"), () => BloquearCommandCall(Conversa), (await BitmapLoader.Current.LoadFromResource("block_user_black", 48, 48)));

                UserDialogs.Instance.ActionSheet(config);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "MenuCommandCall", ex);
            }
        }

        /// <summary>
        /// Opens the user profile for an individual conversation and the group profile otherwise.
        /// The conversation Id is passed as PageItem.Codigo in the new page's binding context, and
        /// the page is pushed modally.
        /// </summary>
        private async void PerfilCommandCall(ConversaMobileModel item)
        {
            try
            {
                if (item.Tipo == TipoConversa.Individual)
                {
                    var view = new PerfilUsuarioView
                    {
                        BindingContext = new PageItem { Codigo = item.Id }
                    };
                    await App.Navigation.PushModalAsync(view);
                }
                else
                {
                    var view = new PerfilGrupoViewPage
                    {
                        BindingContext = new PageItem { Codigo = item.Id }
                    };
                    await App.Navigation.PushModalAsync(view);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PerfilCommandCall", ex);
            }
        }

        /// <summary>
        /// Evento para adicionar o selecionado como favorito.
        /// </summary>
        /// <param name="item">Item para ser selecionado.</param>
        public async void AdicionarFavoritoCommandCall(ConversaMobileModel item)
        {
            try
            {
                // Adding needs connectivity. When offline, the user sees a two-second error toast
                // (2 * 1000 ms) and no service is called.
                if (!await App.UnitOfWork.IsOnline())
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2 * 1000);
                    return;
                }
                using (var servico = new FavoritoMobileService(App.UnitOfWork))
                {
                    // A local favourite record that exists and is not marked Apagado counts as
                    // already added; a record marked Apagado does not stop the favourite from
                    // being added again.
                    var usuarioFavorito = servico.Obter(item.Id);
                    if (usuarioFavorito != null && !usuarioFavorito.Apagado)
                    {
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("UsuarioJaFavorito"), FormatHelper.GetString("AdicionarFavorito"), FormatHelper.GetString("Ok"));
                        return;
                    }

                    // A false result from Adicionar is reported with an alert instead of the
                    // success toast.
                    var resultado = await servico.Adicionar(item.Id);
                    if (!resultado)
                    {
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_AdicionarFavorito"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                        return;
                    }

                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_AdicionarFavorito"), 2 * 1000);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AdicionarFavoritoCommandCall", ex);
            }
        }

        /// <summary>
        /// Asks for confirmation and then, for individual conversations only, removes the
        /// conversation through MensagemMobileService. For any other type, a confirmed request
        /// changes nothing. Success and failure are each reported to the user.
        /// </summary>
        private async void LimparConversaCommandCall(ConversaMobileModel item)
        {
            try
            {
                var resultadoConfirm = await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("Confirmar_LimparConversa"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao"));
                if (resultadoConfirm && item.Tipo == TipoConversa.Individual)
                {
                    using (var servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        var resultado = await servico.RemoverConversa(item);

                        if (!resultado)
                        {
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_LimparConversa"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                            return;
                        }

                        UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_LimparConversa"), 2 * 1000);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "LimparConversaCommandCall", ex);
            }
        }

        /// <summary>
        /// Blocking needs connectivity and confirmation. The user is blocked first and the
        /// conversation is removed afterwards, so a failed block leaves the conversation in place.
        /// Only when both steps succeed is the modal page popped and the success toast shown.
        /// </summary>
        private async void BloquearCommandCall(ConversaMobileModel item)
        {
            try
            {
                if (!await App.UnitOfWork.IsOnline())
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2 * 1000);
                    return;
                }

                var resultadoConfirm = await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("Confirmar_BloquearUsuario"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao"));
                if (resultadoConfirm)
                {
                    using (var servico = new BloqueioMobileService(App.UnitOfWork))
                    {
                        var resultado = await servico.Bloquear(item.Id);
                        if (!resultado)
                        {
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_BloquearUsuario"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                            return;
                        }
                    }

                    using (var servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        var resultado = await servico.RemoverConversa(item);
                        if (!resultado)
                        {
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_BloquearUsuario"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                            return;
                        }
                    }
                    await PageFactory.PopModalPageAsync(true, true);
                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_BloquearUsuario"), 2 * 1000);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "BloquearCommandCall", ex);
            }
        }

        /// <summary>
        /// Loads the chat for one conversation, and the order of steps matters. ConversaAtiva is
        /// published first so that read marking treats this chat as open; attachment permission and
        /// configuration follow. After a one-second delay the newest history page (offset 0) is
        /// loaded, grouped and bound. The message observer is registered last, so live updates
        /// start only once Items is bound.
        /// </summary>
        public async void Init(ConversaMobileModel conversa)
        {
            try
            {
                MensagemMobileService.ConversaAtiva = conversa;

                // Any pending local notification with Conversa.IdInterno as its id is cancelled on
                // the main thread. Failures there are swallowed so they cannot stop the loading.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        CrossLocalNotifications.Current.Cancel(Conversa.IdInterno);
                    }
                    catch { }
                });

                if (conversa.Tipo == TipoConversa.Individual)
                {
                    EmpresaMobileModel empresa = await new EmpresaMobileService(App.UnitOfWork).Obter(false);
                    // A missing company record or setting means no attachments in individual
                    // chats. Group chats get their attachment permission from the group status
                    // instead.
                    this.AnexoEnable = empresa?.PermitirAnexoChat ?? false;
                }


                Conversa = conversa;
                ConfigurarConversa();

                await Task.Delay(1000);

                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    List<MensagemMobileModel> lista;
                    if (Atendimento != null)
                        lista = await servico.ListarMensagensAtendimentoHistorico(Atendimento.Id, 0);
                    else
                        lista = await servico.ListarMensagensHistorico(conversa.Tipo, conversa.Id, 0);

                    // Every item gets its day label before grouping, because the grouping here and
                    // AtualizarItem's group lookup both use DataFormatada as the key.
                    foreach (var item in lista)
                    {
                        item.DataFormatada = FormatHelper.FormatarDataLongaSemHora(item.DataCriacao.Value);
                    }

                    // Sorting ascending first puts groups, and the messages inside each, in
                    // oldest-to-newest order. The query is lazy: it runs only when Items is built
                    // below, after the possible removal of an element, so a removed element never
                    // appears in the list.
                    var grupos = lista.OrderBy(item => item.DataCriacao)
                                      .GroupBy(item => item.DataFormatada)
                                      .Select(itemGrupo => new Grouping<string, MensagemMobileModel>(itemGrupo.Key, itemGrupo));

                    // UltimaMensagem is computed before that removal, from the full page.
                    UltimaMensagem = lista.OrderByDescending(p => p.DataCriacao).FirstOrDefault();

                    // Only the single newest unread received message is set to Lida and passed to
                    // AtualizarStatus here.
                    var ultimaMensagemNaoLida = lista.OrderByDescending(p => p.DataCriacao).FirstOrDefault(p => p.Tipo == TipoMensagem.Recebido && p.MeuStatus < TipoMensagemStatus.Lida);
                    if (ultimaMensagemNaoLida != null)
                    {
                        ultimaMensagemNaoLida.MeuStatus = TipoMensagemStatus.Lida;
                        servico.AtualizarStatus(ultimaMensagemNaoLida);
                    }

                    // When 21 or more messages come back, the list's first element is dropped and
                    // a spinner header is shown; with fewer, the header is cleared. For example,
                    // 21 returned messages leave 20 in the bound groups.
                    if (lista.Count >= 21)
                    {
                        lista.Remove(lista.First());
                        Header = null;
                        Header = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Padding = new Thickness(10, 10, 10, 10),
                            Children =
                              {
                                new ActivityIndicator
                                {
                                    IsRunning = true,
                                    Color = FormatHelper.Style.Colors.LoadPersonalizado,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    HeightRequest = 35,
                                    WidthRequest = 35
                                }
                              }
                        };
                    }
                    else
                    {
                        Header = null;
                    }

                    // An empty history shows the empty-state header. AtualizarItem clears the
                    // header again when it creates a group for the first message.
                    if (lista.Any())
                        IsGroup = true;
                    else
                    {
                        IsGroup = false;
                        Header = new WeldeliaHeaderEmpty("SemMensagens");
                    }

                    // Assigning Items runs the lazy grouping, and the setter registers the new
                    // collection for synchronised access.
                    Items = new ObservableCollection<Grouping<string, MensagemMobileModel>>(grupos);

                    // The first scroll targets the group that contains UltimaMensagem. With no
                    // messages, both Grupo and Item are null.
                    OnScrollDown(new MensagemScrollEventArgs
                    {
                        Grupo = Items.FirstOrDefault(p => p.Contains(UltimaMensagem)),
                        Item = UltimaMensagem
                    });

                    MensagemMobileService.RegistrarObservador(this);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex);
            }
        }

        /// <summary>
        /// With a positive atendimentoId, the Atendimento is loaded and its observer registered
        /// before Init, so ConfigurarConversa and the history query both take the Atendimento path.
        /// Otherwise Atendimento keeps its current value, which is null after construction.
        /// </summary>
        public void Init(ConversaMobileModel conversa, long atendimentoId)
        {
            if (atendimentoId > 0)
            {
                Atendimento = new AtendimentoMobileService(App.UnitOfWork).Obter(atendimentoId);

                AtendimentoMobileService.RegistrarObservador(this);
            }

            Init(conversa);

        }

        /// <summary>
        /// Loads the next older page and puts it in front of the loaded groups. The offset is the
        /// number of messages already loaded: with groups of 12 and 8 messages, the service is
        /// asked for messages from offset 20. The busy indicator is driven only on Android.
        /// </summary>
        public async void BuscarHistorico()
        {
            try
            {
                var adapter = Items;
                if (adapter != null)
                {
                    if (Device.OS == TargetPlatform.Android)
                    {
                        IsBusy = true;
                    }

                    // The current first group and message are captured before Items is replaced
                    // and later passed to ScrollUp as the anchor. This requires Items to hold at
                    // least one group with one message; otherwise the indexers throw and the catch
                    // reports it.
                    var primeiroGrupo = adapter[0];
                    var primeiraMsg = adapter[0][0];
                    var lista = new List<MensagemMobileModel>();

                    using (var servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        int count = adapter.Sum(p => p.Count);

                        if (Atendimento != null)
                            lista = await servico.ListarMensagensAtendimentoHistorico(Atendimento.Id, count);
                        else
                            lista = await servico.ListarMensagensHistorico(Conversa.Tipo, Conversa.Id, count);

                        // As in Init, 21 or more results drop the list's first element and keep
                        // the spinner header. Fewer results clear the header, and an empty result
                        // ends the method after resetting the Android busy flag.
                        if (lista.Count >= 21)
                        {
                            lista.Remove(lista.First());
                        }
                        else
                        {
                            Header = null;
                            if (!lista.Any())
                            {
                                if (Device.OS == TargetPlatform.Android)
                                {
                                    IsBusy = false;
                                }
                                return;
                            }
                        }

                        foreach (var item in lista)
                        {
                            item.DataFormatada = FormatHelper.FormatarDataLongaSemHora(item.DataCriacao.Value);
                        }

                        var grupos = lista.OrderBy(item => item.DataCriacao)
                                          .GroupBy(item => item.DataFormatada)
                                          .Select(itemGrupo => new Grouping<string, MensagemMobileModel>(itemGrupo.Key, itemGrupo));

                        // The new groups come first in the union and the existing ones follow. The
                        // result is a new collection, which the Items setter registers again for
                        // synchronised access.
                        Items = new ObservableCollection<Grouping<string, MensagemMobileModel>>(grupos.Union(adapter));

                        if (Device.OS == TargetPlatform.Android)
                        {
                            IsBusy = false;
                        }

                        var args = new MensagemScrollEventArgs
                        {
                            Item = primeiraMsg,
                            Grupo = primeiroGrupo
                        };

                        OnScrollUp(args);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "BuscarHistorico", ex);
            }
        }

        /// <summary>
        /// Only an update for this same type and Id replaces Conversa and reconfigures the status;
        /// one that clears the conversation also empties the list.
        /// </summary>
        public void UpdateItem(ConversaMobileModel item)
        {
            try
            {
                if (Conversa == null || item.Tipo != Conversa.Tipo || item.Id != Conversa.Id)
                    return;

                Conversa = item;
                if (item.LimparConversa)
                    Items.Clear();
                // Rerunning ConfigurarConversa refreshes the title, photo and status from the new
                // object and, for groups, fetches the group status again.
                ConfigurarConversa();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateItem(Conversa)", ex);
            }
        }

        /// <summary>
        /// Entry point from the message observer for a single message; all filtering and merging
        /// happens in AtualizarItem, which also handles its own errors.
        /// </summary>
        public void UpdateItem(MensagemMobileModel item)
        {
            try
            {
                AtualizarItem(item);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateItem(Mensagem)", ex);
            }
        }

        /// <summary>
        /// Takes the first conversation in the batch with the same type and Id as the open one and
        /// applies it as Conversa, then reconfigures. LimparConversa is not checked on this path.
        /// </summary>
        public void UpdateList(IList<ConversaMobileModel> lista)
        {
            var tmp = lista.FirstOrDefault(p => p.Tipo == Conversa.Tipo && p.Id == Conversa.Id);

            if (tmp == null)
                return;

            try
            {
                Conversa = tmp;
                ConfigurarConversa();

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateList(Conversa)", ex);
            }
        }

        /// <summary>
        /// Filters the batch down to this conversation and, when an Atendimento is loaded, to that
        /// Atendimento. The matching messages are then merged one by one, in batch order, through
        /// AtualizarItem, which repeats the same checks for each item.
        /// </summary>
        public void UpdateList(IList<MensagemMobileModel> lista)
        {
            var itens =
                 (Atendimento != null)
                  ? lista.Where(p => p.TipoConversa == Conversa.Tipo && p.ConversaId == Conversa.Id && p.AtendimentoId == Atendimento.Id).ToList()
                  : lista.Where(p => p.TipoConversa == Conversa.Tipo && p.ConversaId == Conversa.Id).ToList();

            if (!itens.Any())
                return;

            try
            {
                foreach (var itemTmp in itens)
                {
                    Task.Delay(200);
                    AtualizarItem(itemTmp);
                }


            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateList(Mensagem)", ex);
            }
        }

        /// <summary>
        /// Applies a pushed group status only when the open conversation is a group with the same
        /// Id.
        /// </summary>
        public void UpdateItem(GrupoStatusModel item)
        {
            if (Conversa == null || Conversa.Tipo != TipoConversa.Grupo || Conversa.Id != item.Id)
                return;

            try
            {
                ConfiguraStatusGrupo(item);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateItem(GrupoStatus)", ex);
            }
        }

        /// <summary>
        /// Applies the first status in the batch whose Id matches the open group. For a
        /// conversation that is not a group, the batch is ignored.
        /// </summary>
        public void UpdateList(IList<GrupoStatusModel> lista)
        {
            if (Conversa.Tipo != TipoConversa.Grupo)
                return;

            try
            {
                var tmp = lista.FirstOrDefault(p => p.Id == Conversa.Id);

                if (tmp == null)
                    return;

                ConfiguraStatusGrupo(tmp);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateList(GrupoStatus)", ex);
            }
        }

        /// <summary>
        /// Replaces the loaded Atendimento with a pushed version that has the same Id, then
        /// reconfigures. This is how a finished or cancelled Atendimento locks the input while the
        /// page is open. The update is ignored when no Atendimento is loaded.
        /// </summary>
        public void UpdateItem(AtendimentoMobileModel item)
        {
            if (Atendimento == null || Atendimento.Id != item.Id)
                return;

            Atendimento = item;

            ConfigurarConversa();
        }

        /// <summary>
        /// Batch form: the first entry with the loaded Atendimento's Id is applied the same way.
        /// Nothing happens when no Atendimento is loaded or no entry matches.
        /// </summary>
        public void UpdateList(IList<AtendimentoMobileModel> lista)
        {
            if (Atendimento == null)
                return;

            var tmp = lista.FirstOrDefault(p => p.Id == Atendimento.Id);

            if (tmp == null)
                return;

            Atendimento = tmp;

            ConfigurarConversa();
        }
    }
}
