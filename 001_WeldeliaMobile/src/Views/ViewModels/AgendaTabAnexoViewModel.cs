/*
 * Backs the attachments tab of an appointment: it loads the appointment's attachments, lets the
 * user add photos or videos from the gallery or camera, and opens, edits or removes an existing
 * one. The page calls Init with the appointment, which records whether the current user created it
 * and starts a background load into Anexos. New media is copied to permanent storage through
 * IPathService and handed to a modal EnviarAnexoViewModel page. Later changes arrive from
 * AgendaMobileService through UpdateItem and UpdateList. Header carries the loading, empty or
 * absent header state, and the binding and the observer methods share one lock on the Anexos
 * collection.
 */
using System;
using System.Threading.Tasks;
using DLToolkit.PageFactory;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using Weldelia.Models;
using Plugin.Media;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Mobile.Views.Base;
using Plugin.Media.Abstractions;
using Syncfusion.Data.Extensions;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// View model for the attachment list; as an IAgendaObserver it receives attachment and
    /// appointment changes pushed by AgendaMobileService for as long as it is registered.
    /// </summary>
    public class AgendaTabAnexoViewModel : BasePageModel, IAgendaObserver
    {
        #region Propriedades
        public string Icone
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public string Titulo
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public System.Windows.Input.ICommand AdicionarCommand
        {
            get { return GetField<System.Windows.Input.ICommand>(); }
            set { SetField(value); }
        }

        public System.Windows.Input.ICommand RemoverCommand
        {
            get { return GetField<System.Windows.Input.ICommand>(); }
            set { SetField(value); }
        }

        public System.Windows.Input.ICommand SelecionarCommand
        {
            get { return GetField<System.Windows.Input.ICommand>(); }
            set { SetField(value); }
        }
        public System.Windows.Input.ICommand EditarCommand
        {
            get { return GetField<System.Windows.Input.ICommand>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// View placed above the list: a loading header from construction until the first load, an
        /// empty-state header when there are no attachments, and null when the list has items.
        /// </summary>
        public View Header
        {
            get { return GetField<View>(); }
            set { SetField(value); }
        }

        public CompromissoMobileModel Compromisso
        {
            get { return GetField<CompromissoMobileModel>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Each new collection assigned here is registered for cross-thread binding and gets a
        /// matching Header, so a background load can replace the list wholesale.
        /// </summary>
        public ObservableCollection<CompromissoAnexoMobileModel> Anexos
        {
            get { return GetField<ObservableCollection<CompromissoAnexoMobileModel>>(); }
            set
            {
                SetField(value);

                // A null or empty collection shows the empty-state header and skips the
                // synchronization registration.
                if (Anexos == null || !Anexos.Any())
                    Header = new WeldeliaHeaderEmpty("CompromissoSemAnexos");
                else
                {
                    // The callback locks the collection object itself, the same object UpdateItem
                    // locks, so binding reads and observer edits never run on the collection at
                    // the same time.
                    BindingBase.EnableCollectionSynchronization(Anexos, null, (list, context, action, writeAccess) =>
                    {
                        lock (list)
                            action();
                    });
                    Header = null;
                }
                
            }
        }

        public long UserId
        {
            get { return GetField<long>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// True when the appointment's UsuarioId equals the session user, worked out in Init.
        /// </summary>
        public bool Criador
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }
        #endregion Propriedades

        /// <summary>
        /// Sets the tab's icon and title, wires the four commands and registers for service
        /// notifications before any data is loaded.
        /// </summary>
        public AgendaTabAnexoViewModel()
        {
            this.Icone = "menu_anexos";
            this.Titulo = FormatHelper.GetString("Anexos");


            this.AdicionarCommand = new PageFactoryCommand(AdicionarCommandCall);
            this.RemoverCommand = new PageFactoryCommand<CompromissoAnexoMobileModel>(RemoverAnexo);
            this.SelecionarCommand = new PageFactoryCommand<CompromissoAnexoMobileModel>(SelecionarAnexo);
            this.EditarCommand = new PageFactoryCommand<CompromissoAnexoMobileModel>(EditarCommandCall);

            // From here on the service can call UpdateItem and UpdateList on this instance;
            // Destroy undoes the registration.
            AgendaMobileService.RegistrarObservador(this);
            this.Header = new WeldeliaHeaderLoad();
        }
        /// <summary>
        /// Finalizer that also unregisters, in case Destroy was not called.
        /// </summary>
        ~AgendaTabAnexoViewModel()
        {
            Destroy();
        }

        #region Metodos da tela

        /// <summary>
        /// Destrói a viewmodel
        /// </summary>
        public void Destroy()
        {
            AgendaMobileService.RemoverObservador(this);
        }
        /// <summary>
        /// Must run before the commands are used, since they all rely on Compromisso. It returns as
        /// soon as the load is started and does not wait for it.
        /// </summary>
        public void Init(CompromissoMobileModel model)
        {
            try
            {
                // The service is opened only to read the session user and is disposed straight
                // away.
                using (AgendaMobileService servico = new AgendaMobileService(App.UnitOfWork))
                {
                    UserId = servico.Sessao.UserId;
                    Criador = model.UsuarioId == UserId;
                }

                this.Compromisso = model;
                // The load runs on a worker task and is not awaited; the loading header stays up
                // until CarregarDados replaces it.
                Task.Factory.StartNew(CarregarDados);
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "Init", e);
            }
        }

        /// <summary>
        /// Waits half a second, fetches the attachments of the current appointment and replaces
        /// Anexos with a new collection. Any exception goes to ErrorHelper, so a failed load leaves
        /// the previous list and header in place.
        /// </summary>
        private async void CarregarDados()
        {
            try
            {
                await Task.Delay(500);

                using (AgendaMobileService servico = new AgendaMobileService(App.UnitOfWork))
                {
                    Anexos = new ObservableCollection<CompromissoAnexoMobileModel>(await servico.ListarAnexos(this.Compromisso.Id));
                    // Repeats the header choice the Anexos setter has just made, using the new
                    // list.
                    Header = (Anexos.Any()) ? null : new WeldeliaHeaderEmpty("CompromissoSemAnexos");
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "CarregarDados", e);
            }
        }

        #endregion Metodos da tela

        #region Métodos de Comando

        /// <summary>
        /// Shows an action sheet with four choices, each bound to one of the media handlers below.
        /// Its four icons are loaded one after another before the sheet opens.
        /// </summary>
        private async void AdicionarCommandCall()
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ActionSheet(new Acr.UserDialogs.ActionSheetConfig()
                    .Add(FormatHelper.GetString("EnviarFoto"), AbrirGaleria, await Splat.BitmapLoader.Current.LoadFromResource("galery", 48, 48))
                    .Add(FormatHelper.GetString("EnviarVideo"), AbrirVideos, await Splat.BitmapLoader.Current.LoadFromResource("galery_video", 48, 48))
                    .Add(FormatHelper.GetString("UsarCamera"), AbrirCamera, await Splat.BitmapLoader.Current.LoadFromResource("camera_black", 48, 48))
                    .Add(FormatHelper.GetString("GravarVideo"), GravarVideo, await Splat.BitmapLoader.Current.LoadFromResource("camera_video", 48, 48))
                    .SetCancel(FormatHelper.GetString("Cancelar"))
                );

            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "tbi_Clicked", e);
            }
        }

        /// <summary>
        /// Edicao de anexo
        /// </summary>
        /// <param name="item"></param>
        private void EditarCommandCall(CompromissoAnexoMobileModel item)
        {
            this.PageFactory.GetPageAsNewInstance<AgendaAnexoEditViewModel>().
               SendActionToPageModel<AgendaAnexoEditViewModel>(v =>
               {
                   v.Init(item);
               })
               .PushPage(true);
        }

        /// <summary>
        /// Remove um anexo 
        /// </summary>
        /// <returns></returns>
        private async void RemoverAnexo(CompromissoAnexoMobileModel item)
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Helpers.FormatHelper.GetString("Aguarde"));

                using (AgendaMobileService servico = new AgendaMobileService(App.UnitOfWork))
                {
                    var lista = new List<CompromissoAnexoMobileModel>() { item };

                    // A false result hides the loading dialog, shows the no-connection message and
                    // leaves the appointment's count unchanged.
                    if (!await servico.RemoverAnexos(lista))
                    {
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("SemInternet"));
                        return;
                    }
                    else
                    {
                        // Only after a successful removal is the appointment's attachment total
                        // lowered by one and the appointment saved locally.
                        Compromisso.TotalAnexos--;
                        servico.SalvarCompromissoLocal(Compromisso);

                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    }

                }
            }
            catch (Exception e)
            {
                // The loading dialog is hidden here too, so a failure never leaves it on screen.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "AdicionarAnexo", e, true);
            }
        }

        /// <summary>
        /// Opens the attachment viewer for its type. A null item or a type other than the three
        /// listed does nothing.
        /// </summary>
        private async void SelecionarAnexo(CompromissoAnexoMobileModel item)
        {
            try
            {
                if (item == null)
                    return;

                switch (item.Anexo.TipoAnexo)
                {
                    case TipoAnexo.Imagem:
                        // Device.OnPlatform takes the iOS action first and the Android action
                        // second: on iOS a modal page is pushed with the attachment id, on Android
                        // the native viewer gets the file path. Other platforms run neither
                        // action.
                        Device.OnPlatform(async () => await App.Navigation.PushModalAsync(new ImageViewPage()
                        {
                            BindingContext = new PageItem()
                            {
                                Codigo = item.AnexoId
                            }
                        }), () => App.WeldeliaService.ShowImageView(item.Anexo.Path));
                        break;
                    case TipoAnexo.Video:
                        Device.OnPlatform(async () => await App.Navigation.PushModalAsync(new VideoViewPage()
                        {
                            BindingContext = new PageItem()
                            {
                                Codigo = item.AnexoId
                            }
                        }), () => App.WeldeliaService.ShowVideoPlayer(item.Anexo.Path));
                        break;
                    case TipoAnexo.Youtube:
                        Device.OnPlatform(async () => await App.Navigation.PushModalAsync(new YouTubeViewPage()
                        {
                            BindingContext = new PageItem()
                            {
                                Codigo = item.AnexoId
                            }
                        }), () => App.WeldeliaService.ShowYoutubePlayer(item.Anexo.Path));
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "SelecionarAnexo", e);
            }
        }


        /// <summary>
        /// Picks a photo from the gallery, copies it to permanent storage as an image and opens the
        /// send page for it. Cancelling the picker returns null and ends the flow quietly.
        /// </summary>
        private async void AbrirGaleria()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("PastaIndisponivel"), FormatHelper.GetString("SemAcesso"), FormatHelper.GetString("OK"));
                    return;
                }
                //Transfere o arquivo de mídia para a pasta temp
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Large,
                });

                if (file == null)
                    return;

                //Jogo o arquivo temporario para o local definitivo
                IPathService service = DependencyService.Get<IPathService>();
                // The picked file is read into bytes and written again through the platform path
                // service, and the returned file info supplies the stored path.
                var fileinfo = await service.SaveFile(service.OpenFileToBytes(file.Path), TipoArquivo.Imagem);
                var anexo = new AnexoModel()
                {
                    TipoAnexo = TipoAnexo.Imagem,
                    Path = fileinfo.Path
                };

                // The modal send page is pushed first and then receives Init with the appointment,
                // the new attachment and its file info.
                this.PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>().
                    PushModalPage(true)
                    .SendActionToPageModel<EnviarAnexoViewModel>(v =>
                    {
                        v.Init(Compromisso, anexo, fileinfo);
                    });


            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "AbrirGaleria", e);
            }

        }
        /// <summary>
        /// Picks a video from the gallery, stores it in a platform-specific way, rejects it if it
        /// is too large and otherwise opens the send page.
        /// </summary>
        private async void AbrirVideos()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("PastaIndisponivel"), FormatHelper.GetString("SemAcesso"), FormatHelper.GetString("OK"));
                    return;
                }

                //Transfere o arquivo de mídia para a pasta temp
                var file = await CrossMedia.Current.PickVideoAsync();
                if (file == null)
                    return;

                FileInfoModel fileinfo = null;

                //Jogo o arquivo temporario para o local definitivo
                IPathService srvPath = DependencyService.Get<IPathService>();
                // iOS converts the picked file to mp4; Android copies its bytes as a video. On any
                // other platform fileinfo stays null and the Size check below throws into the
                // catch handler.
                switch (Device.OS)
                {
                    case TargetPlatform.iOS:
                        //Converte o arquivo .mov para .mp4 com compressão
                        Acr.UserDialogs.UserDialogs.Instance.ShowLoading(FormatHelper.GetString("ConverteVideo"));
                        try
                        {
                            fileinfo = await srvPath.ConvertoMovToMp4(file.Path);
                        }
                        finally
                        {
                            // The finally block hides the loading dialog even when conversion
                            // throws.
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }

                        await Task.Delay(200);
                        break;
                    case TargetPlatform.Android:
                        fileinfo = await srvPath.SaveFile(srvPath.OpenFileToBytes(file.Path), TipoArquivo.Video);
                        break;
                }


                // 15728640 is 15 × 1024 × 1024; a larger file gets an alert and the send page is
                // not opened.
                if (fileinfo.Size > 15728640)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("ArquivoMuitoGrande"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("OK"));
                    return;
                }

                var anexo = new AnexoModel()
                {
                    TipoAnexo = TipoAnexo.Video,
                    Path = fileinfo.Path
                };

                
                this.PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>().
                    PushModalPage(true)
                    .SendActionToPageModel<EnviarAnexoViewModel>(v =>
                    {
                        v.Init(Compromisso, anexo, fileinfo);
                    });

            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "AbrirGaleria", e);
            }

        }

        /// <summary>
        /// Takes a photo with the camera, stores it as an image and opens the send page. It stops
        /// with an alert when there is no camera or photo capture is not supported.
        /// </summary>
        private async void AbrirCamera()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CameraIndisponivel"), FormatHelper.GetString("SemCamera"), FormatHelper.GetString("OK"));
                    return;
                }
                //Transfere o arquivo de mídia para a pasta temp
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Weldelia",
                    Name = "profile.jpg",
                });
                if (file == null)
                    return;

                //Jogo o arquivo temporario para o local definitivo
                IPathService service = DependencyService.Get<IPathService>();
                var fileinfo = await service.SaveFile(service.OpenFileToBytes(file.Path), TipoArquivo.Imagem);

                var anexo = new AnexoModel()
                {
                    TipoAnexo = TipoAnexo.Imagem,
                    Path = fileinfo.Path
                };
                
                this.PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>().
                    PushModalPage(true)
                    .SendActionToPageModel<EnviarAnexoViewModel>(v =>
                    {
                        v.Init(Compromisso, anexo, fileinfo);
                    });

            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "AbrirCamera", e);
            }

        }

        /// <summary>
        /// Records a video with the camera and follows the same storage, size limit and send-page
        /// steps as picking a video. It stores the bytes directly on every platform, with no mp4
        /// conversion.
        /// </summary>
        private async void GravarVideo()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CameraIndisponivel"), FormatHelper.GetString("SemCamera"), FormatHelper.GetString("OK"));
                    return;
                }

                //Transfere o arquivo de mídia para a pasta temp
                var file = await CrossMedia.Current.TakeVideoAsync(new Plugin.Media.Abstractions.StoreVideoOptions()
                {
                    Directory = "Weldelia",
                    Name = "profile.mp4",
                });

                if (file == null)
                    return;

                //Jogo o arquivo temporario para o local definitivo
                IPathService srvPath = DependencyService.Get<IPathService>();
                var fileinfo = await srvPath.SaveFile(srvPath.OpenFileToBytes(file.Path), TipoArquivo.Video);
                
                if (fileinfo.Size > 15728640)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(FormatHelper.GetString("ArquivoMuitoGrande"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("OK"));
                    return;
                }

                var anexo = new AnexoModel()
                {
                    TipoAnexo = TipoAnexo.Video,
                    Path = fileinfo.Path
                };
                
                this.PageFactory.GetPageAsNewInstance<EnviarAnexoViewModel>().
                    PushModalPage(true)
                    .SendActionToPageModel<EnviarAnexoViewModel>(v =>
                    {
                        v.Init(Compromisso, anexo, fileinfo);
                    });


            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "GravarVideo", e);
            }
        }

        #endregion Métodos de Comando

        #region Implementação da interface observer
        /// <summary>
        /// Applies one attachment change to the visible list while holding the collection lock.
        /// Items from other appointments are ignored. Deleted items are removed, known ids are
        /// updated in place, and unknown ids are inserted.
        /// </summary>
        public void UpdateItem(CompromissoAnexoMobileModel item)
        {
            try
            {
                if (item.CompromissoId != Compromisso.Id)
                    return;

                lock (Anexos)
                {
                    if (item.Apagado)
                    {
                        // If no item has the id, FirstOrDefault returns null and
                        // ObservableCollection.Remove(null) just returns false, so an unknown
                        // deletion changes nothing.
                        Anexos.Remove(Anexos.FirstOrDefault(p => p.Id == item.Id));
                    }
                    else
                    {
                        var itemBase = Anexos.FirstOrDefault(p => p.Id == item.Id);
                        if (itemBase != null)
                            BaseMobileService.CopiarPropriedades(item, itemBase);
                        else
                        {
                            // Finds the insertion point by sorting a copy that includes the new
                            // item. For example, with names A and C plus a new B, the sorted copy
                            // is A, B, C, so B goes in at index 1. The result keeps the list
                            // ordered by Nome only if it was already in that order.
                            var lista = Anexos.ToList();
                            lista.Add(item);
                            var index = lista.OrderBy(p => p.Nome).IndexOf(item);

                            Anexos.Insert(index, item);
                        }
                    }
                }

                // After each change the header follows the list: it is cleared once there are
                // items and set to the empty state once the list is empty, and it is assigned only
                // when it has to change.
                if (Anexos.Any())
                {
                    if (Header != null)
                        Header = null;
                }
                else
                {
                    if (Header == null)
                        Header = new WeldeliaHeaderEmpty("CompromissoSemAnexos");
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", e);
            }
        }

        /// <summary>
        /// Applies each change in order through UpdateItem, so each one takes the lock and updates
        /// the header on its own.
        /// </summary>
        public void UpdateList(IList<CompromissoAnexoMobileModel> lista)
        {
            foreach (var item in lista)
                UpdateItem(item);
        }

        /// <summary>
        /// When the changed appointment is the one shown, it replaces Compromisso and the
        /// attachment list is loaded again from the service.
        /// </summary>
        public void UpdateItem(CompromissoMobileModel item)
        {
            if (Compromisso != null && Compromisso.Id == item.Id)
            {
                Compromisso = item;
                CarregarDados();
            }
        }

        /// <summary>
        /// Uses the first appointment in the batch with the shown id and reloads the attachments,
        /// as the single-item overload does.
        /// </summary>
        public void UpdateList(IList<CompromissoMobileModel> lista)
        {
            if (Compromisso != null && lista.Any(p => p.Id == Compromisso.Id))
            {
                Compromisso = lista.FirstOrDefault(p => p.Id == Compromisso.Id);
                CarregarDados();
            }
        }

        /// <summary>
        /// Changes to appointment participants do not affect this tab; the interface requires the
        /// method, so it does nothing.
        /// </summary>
        public void UpdateItem(CompromissoUsuarioMobileModel item)
        {
        }

        public void UpdateList(IList<CompromissoUsuarioMobileModel> lista)
        {
        }
        #endregion Implementação da interface observer
    }
}
