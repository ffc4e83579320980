/*
 * Lets the user change their profile photo. The toolbar menu opens an action sheet with gallery,
 * camera and remove options. A picked or captured photo's path goes into the view model's
 * ImageTmp, and EditEnable(true) switches the image to that path and wires pinch and pan gestures
 * to the view model. Saving encodes the displayed image as a JPEG, uploads it, deletes the
 * previous remote file, saves the profile and refreshes the side menu's photo. EditEnable(false)
 * rebinds the image to ImageUrl, restores the single Menu toolbar item and resets the view model,
 * which every step reaches through GetPageModel.
 */
#region

using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Splat;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.ViewModels;

#endregion

namespace Weldelia.Mobile.Views.Pages
{
    public partial class AlterarFoto : ContentPage, IBasePage<AlterarFotoViewModel>
    {
        public AlterarFoto()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        #region Class Event Handlers

        /// <summary>
        /// Handles the Menu toolbar item. It also runs when EditEnable(false) installs that item
        /// again.
        /// </summary>
        private async void tbi_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The three icons load one after another before the sheet appears. Each option
                // runs a parameterless handler, and Cancel only closes the sheet.
                UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                    .Add(FormatHelper.GetString("Galeria"), AbrirGaleria, await BitmapLoader.Current.LoadFromResource("galery", 48, 48))
                    .Add(FormatHelper.GetString("Camera"), AbrirCamera, await BitmapLoader.Current.LoadFromResource("camera_black", 48, 48))
                    .Add(FormatHelper.GetString("RemoverFoto"), RemoverFoto, await BitmapLoader.Current.LoadFromResource("del_image", 48, 48))
                    .SetCancel(FormatHelper.GetString("Cancelar"))
                );
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "tbi_Clicked", ex);
            }
        }

        private async void AbrirGaleria()
        {
            try
            {
                // Initialize is awaited before any capability flag is read, so the flags reflect
                // the initialized plugin.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(FormatHelper.GetString("SemAcesso"), FormatHelper.GetString("PastaIndisponivel"),
                        FormatHelper.GetString("OK"));
                    return;
                }

                // A null result means the user left the picker without choosing. The page then
                // stays in whatever mode it was in.
                var mediaFile = await CrossMedia.Current.PickPhotoAsync();

                if (mediaFile == null)
                {
                    return;
                }

                var pathOld = mediaFile.Path;

                await mediaFile.GetStream().FlushAsync();

                //Setando a foto escolhida como a foto de trabalho
                this.GetPageModel().ImageTmp = pathOld;

                //Habilitando a edição da foto
                EditEnable(true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirGaleria", ex);
            }
        }

        private async void AbrirCamera()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // Both conditions must hold. A device with a camera but no capture support gets
                // the same alert as one without a camera.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert(FormatHelper.GetString("SemCamera"), FormatHelper.GetString("CameraIndisponivel"),
                        FormatHelper.GetString("OK"));
                    return;
                }

                // The shot is stored under the directory and file name given here, and its path is
                // then used exactly as a gallery pick's path is.
                var mediaFile =
                    await
                        CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            Directory = "Weldelia",
                            Name = "profile.jpg"
                        });

                if (mediaFile == null)
                {
                    return;
                }

                var pathOld = mediaFile.Path;

                await mediaFile.GetStream().FlushAsync();

                //Setando a foto tirada como a foto de trabalho
                this.GetPageModel().ImageTmp = pathOld;

                //Habilitando a edição da foto
                EditEnable(true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirCamera", ex);
            }
        }

        /// <summary>
        /// Switches the page between edit mode (true) and view mode (false), and both modes depend
        /// on this shared setup.
        /// </summary>
        private void EditEnable(bool enable)
        {
            try
            {
                //Reseta os eventos e o Menu (ToolbarItem)
                ImgPerfil.GestureRecognizers.Clear();
                // Gestures and toolbar items are cleared first so repeated calls never stack
                // handlers. Without this, calling EditEnable(true) twice would attach two pinch
                // handlers and add four toolbar items.
                ToolbarItems.Clear();

                if (enable)
                {
                    //Ativando novos eventos e menu (ToolbarItem)
                    var pinch = new PinchGestureRecognizer();
                    // Gesture events are forwarded to the view model, which owns the zoom and pan
                    // state of the working image.
                    pinch.PinchUpdated += (s, e) => this.GetPageModel().PinchImage(e);

                    var pan = new PanGestureRecognizer();
                    pan.PanUpdated += (s, e) => this.GetPageModel().PanImage(e);

                    ImgPerfil.GestureRecognizers.Add(pinch);
                    ImgPerfil.GestureRecognizers.Add(pan);

                    // Salvar starts the upload. Cancelar returns to view mode without sending
                    // anything.
                    ToolbarItems.Add(new ToolbarItem(FormatHelper.GetString("Salvar"), "accept", UploadFoto));
                    ToolbarItems.Add(new ToolbarItem(FormatHelper.GetString("Cancelar"), "cancel", () => EditEnable(false)));

                    ImgPerfil.RemoveBinding(CachedImage.SourceProperty);
                    // Source follows ImageTmp while editing, so the local file is shown instead of
                    // the saved URL.
                    ImgPerfil.SetBinding<AlterarFotoViewModel>(CachedImage.SourceProperty, p => p.ImageTmp);

                    // ReloadImage runs only after the binding has been switched to ImageTmp.
                    this.GetPageModel().ReloadImage();
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem(FormatHelper.GetString("Menu"), "ic_more_vert_white", () => tbi_Clicked(this, new EventArgs())));

                    ImgPerfil.RemoveBinding(CachedImage.SourceProperty);
                    // Source goes back to ImageUrl before Reset is called on the view model.
                    ImgPerfil.SetBinding<AlterarFotoViewModel>(CachedImage.SourceProperty, p => p.ImageUrl);

                    this.GetPageModel().Reset();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirCamera", ex);
            }
        }

        /// <summary>
        /// Connectivity is checked before the loading dialog opens, so the error toast is never
        /// covered by it.
        /// </summary>
        private async void UploadFoto()
        {
            try
            {
                if (!await App.UnitOfWork.IsOnline())
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("EnviandoFoto"));

                DependencyService.Get<IPathService>();
                IUploadService uploadService = DependencyService.Get<IUploadService>();
                
                // The image the control currently shows is encoded as a JPEG at quality 90, with
                // 512 as both the minimum and the maximum side.
                var imgBytes = await ImgPerfil.GetImageAsJpgAsync(quality: 90, minWidthOrHeight: 512, maxWidthOrHeight: 512);

                using (UsuarioMobileService servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    var me = this.GetPageModel().Usuario;

                    //Cria novo fluxo de trabalho para cadastrar a foto nova
                    string nomeFoto = await uploadService.CreateUploadTask(imgBytes, TipoRepositorio.Small, true);

                    //Deleta a foto antiga na nuvem
                    if (!string.IsNullOrEmpty(me.Foto))
                        await uploadService.RemoveArquivo(TipoRepositorio.Small, me.Foto);

                    //Atualiza usuario com a nova foto
                    me.Foto = nomeFoto;
                    // The new name is uploaded before the old file is removed. If the upload
                    // throws, the catch runs and the previous photo and profile stay unchanged.
                    me.FotoMobile = nomeFoto;
                    // When SalvarPerfil returns false, only the loading dialog closes. No message
                    // appears and the page stays in edit mode.
                    if (await servico.SalvarPerfil(me))
                    {
                        GC.Collect();

                        UserDialogs.Instance.HideLoading();
                        await Task.Delay(500);
                        UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("SuaFotoFoiAlterada"), 2000);
                        // After a successful save, the page returns to view mode, bound to
                        // ImageUrl.
                        EditEnable(false);

                        //Recarrega no menu
                        RootPage rootPage = Application.Current.MainPage as RootPage; //rootPage MasterDetailPage
                        // The menu photo is refreshed only when the main page is a RootPage whose
                        // Master is a MenuPage. Otherwise the refresh is skipped without notice.
                        if (rootPage != null)
                        {
                            MenuPage menuPage = rootPage.Master as MenuPage;
                            if (menuPage != null)
                            {
                                menuPage.CarregarFoto(false);
                            }
                        }
                    }
                    else
                    {
                        //Fecha o loading
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
            catch (Exception ex)
            {
                //Fecha o loading
                UserDialogs.Instance.HideLoading();
                // HideLoading runs whether or not the loading dialog had been opened, then the
                // generic error toast appears and the exception is passed to ErrorHelper.
                await Task.Delay(500);
                UserDialogs.Instance.ShowError(FormatHelper.GetString("ErroInesperado"), 2000);
                ErrorHelper.TratarErro(this, "UploadFoto", ex);
            }
        }

        /// <summary>
        /// Nothing changes unless the user confirms. A profile with an empty Foto also returns
        /// without deleting or saving anything.
        /// </summary>
        private async void RemoverFoto()
        {
            try
            {
                if (await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("DesejaRemoverFoto"), "", FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao")))
                {
                    using (UsuarioMobileService servico = new UsuarioMobileService(App.UnitOfWork))
                    {
                        var me = this.GetPageModel().Usuario;
                        if (string.IsNullOrEmpty(me.Foto))
                            return;
                        IUploadService uploadService = DependencyService.Get<IUploadService>();

                        //Deleta a foto na nuvem
                        await uploadService.RemoveArquivo(TipoRepositorio.Small, me.Foto);
                        // Foto and FotoMobile are each removed, then both are cleared before the
                        // profile is saved.
                        await uploadService.RemoveArquivo(TipoRepositorio.Small, me.FotoMobile);

                        //Atualiza usuario sem foto
                        me.Foto = string.Empty;
                        me.FotoMobile = string.Empty;
                        // As in UploadFoto, a false result shows nothing. The fields stay cleared
                        // in memory even though the save failed.
                        if (await servico.SalvarPerfil(me))
                        {
                            UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("FotoRemovida"), 2000);
                            EditEnable(false);

                            //Recarrega no menu
                            RootPage rootPage = Application.Current.MainPage as RootPage; //rootPage MasterDetailPage
                            if (rootPage != null)
                            {
                                MenuPage menuPage = rootPage.Master as MenuPage;
                                if (menuPage != null)
                                {
                                    menuPage.CarregarFoto(false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "RemoverFoto", ex);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one has no try/catch around IsOnline. When online, it
        /// only leaves edit mode and uploads nothing.
        /// </summary>
        private async void BtnConfirma_OnClicked(object sender, EventArgs e)
        {
            if (!await App.UnitOfWork.IsOnline())
            {
                UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                return;
            }

            EditEnable(false);
        }

        /// <summary>
        /// The loading spinner is stopped once the image control raises its finish event.
        /// </summary>
        private void ImgPerfil_OnFinish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            ProgImage.IsRunning = false;
        }

        #endregion
    }
}
