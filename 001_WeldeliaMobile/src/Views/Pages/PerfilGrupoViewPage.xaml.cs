/*
 * Shows a group's profile page: a header filled from the group's status and its conversation
 * record, a photo fetched through a download helper, and a paged member list. When the binding
 * context becomes a PageItem, its Codigo is parsed as the group id. Sincronizar then loads the
 * status into Status and calls PopularTela, and CarregarUsuários loads the first page of members.
 * Scrolling to the last member triggers BuscarMaisUsuarios, which appends further pages using
 * Status.Id, so it relies on Sincronizar having set Status. The page registers itself as a group
 * observer so UpdateItem and UpdateList can refresh the header, and unregisters when going back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.Base;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Grupo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class PerfilGrupoViewPage : ContentPage, IGrupoObserver
    {
        /// <summary>
        /// Last known status of the displayed group. Sincronizar and the observer callbacks replace
        /// it, and it supplies the group id for paging and for filtering updates. It stays null
        /// until the first status arrives.
        /// </summary>
        private GrupoStatusModel Status { get; set; }
        /// <summary>
        /// Photo name of the last CarregarFoto request that got past the checks; used to skip a
        /// repeat request for the same photo when the header is repopulated.
        /// </summary>
        private string FotoAtual { get; set; }
        /// <summary>
        /// True while BuscarMaisUsuarios is fetching a page; later triggers return at once instead
        /// of starting an overlapping fetch.
        /// </summary>
        private bool BuscandoMais { get; set; }

        public PerfilGrupoViewPage()
        {
            InitializeComponent();

            try
            {
                // The resolved device display supplies the scale factor used on Android below.
                var display = XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>().Display;

                // Makes the image panel square, as tall as the screen is wide. On Android the
                // width is divided by the display scale, e.g. 1080 with a scale of 3 gives a
                // height of 360.
                Device.OnPlatform(iOS: () =>
                                         {
                                             PnlImage.HeightRequest = App.ScreenWidth;
                                         }, 
                                    Android: () =>
                                    {
                                        PnlImage.HeightRequest = App.ScreenWidth / display.Scale;
                                    });

                // Infinite scroll: only the appearance of the last item in the current collection
                // starts loading the next page; any other item returns early.
                List.ItemAppearing += (sender, e) =>
                {

                    var adapter = List.ItemsSource as ObservableCollection<UsuarioMobileModel>;

                    if (e.Item == null || e.Item != adapter[adapter.Count() - 1])
                        return;

                    BuscarMaisUsuarios();
                };

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, true);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                // Registration happens before the id is read, so observer callbacks can arrive
                // while the status is still loading; UpdateItem and UpdateList ignore them until
                // Status is set.
                GrupoMobileService.RegistrarObservador(this);

                var item = BindingContext as PageItem;

                if (item != null)
                {
                    // Codigo is converted to a long group id; a value that is not numeric throws
                    // and is handled by the catch below.
                    var id = Convert.ToInt64(item.Codigo);

                    // Neither call is awaited, so the status load and the first member page run
                    // concurrently.
                    Sincronizar(id);

                    CarregarUsuários(id);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, true);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Unregisters the page as observer so status changes no longer reach it after leaving.
            GrupoMobileService.RemoverObservador(this);

            return base.OnBackButtonPressed();
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            // Routes the on-screen back button through the same path as the hardware one, so
            // observer removal happens either way.
            OnBackButtonPressed();
        }

        private async void MenuClicked(object sender, EventArgs e)
        {
            try
            {
                // Builds an action sheet whose only option besides cancel is the destructive
                // leave-group entry, which calls SairDoGrupo when picked. The icon is loaded
                // asynchronously before the sheet is shown.
                var config = new ActionSheetConfig();
                config.SetTitle(FormatHelper.GetString("OpcoesDeGrupo"));
                config.SetCancel(FormatHelper.GetString("Cancelar"));
                config.Destructive = new ActionSheetOption(FormatHelper.GetString("SairDoGrupo"), () => 
                {
                    SairDoGrupo();
                }, await Splat.BitmapLoader.Current.LoadFromResource("cancel", 24, 24));

                UserDialogs.Instance.ActionSheet(config);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Menu_Clicked", ex, false);
            }
        }

        private async void Sincronizar(long id)
        {
            try
            {
                using (var servico = new GrupoMobileService(App.UnitOfWork))
                {
                    // Status is stored before PopularTela so later observer updates and paging can
                    // compare against and reuse its Id.
                    Status = await servico.ObterStatus(id);

                    PopularTela(Status);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Sincronizar", ex, true);
            }
        }

        private async void PopularTela(GrupoStatusModel status)
        {
            try
            {
                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    // Title and photo come from the locally held conversation of type Grupo with
                    // the same id, not from the status model.
                    var conversa = servico.ObterConversa(TipoConversa.Grupo, status.Id);

                    LblNome.Text = conversa.Titulo;

                    LblTipo.Text = FormatHelper.GetString("GrupoInterno");

                    // An empty or null message hides the label instead of showing an empty line.
                    if (string.IsNullOrEmpty(status.Mensagem))
                        LblTexto.IsVisible = false;
                    else
                    {
                        LblTexto.IsVisible = true;
                        LblTexto.Text = status.Mensagem;
                    }

                    // Active groups show the OnLine text with circulo_verde. Inactive ones show
                    // circulo_cinza, with the Grupo_Bloqueado text when Bloqueado is set and the
                    // Grupo_OffLine text otherwise.
                    if (status.Ativo)
                    {
                        LblData.Text = FormatHelper.GetString("OnLine");
                        ImgOnLine.Source = ImageSource.FromFile("circulo_verde");
                    }
                    else
                    {
                        ImgOnLine.Source = ImageSource.FromFile("circulo_cinza");

                        if (status.Bloqueado)
                            LblData.Text = FormatHelper.GetString("Grupo_Bloqueado");
                        else
                            LblData.Text = FormatHelper.GetString("Grupo_OffLine");

                    }

                    // The menu, and with it the leave option, is visible only when the status
                    // allows leaving.
                    BtnMenu.IsVisible = status.PermiteSair;

                    // Counts above zero fill the Membros_Total format string with the number, e.g.
                    // 12 is inserted into the format. Zero or a negative count falls back to the
                    // plain Membros text.
                    if (status.TotalDeMembros > 0)
                        LblMembros.Text = string.Format(FormatHelper.GetString("Membros_Total"), status.TotalDeMembros);
                    else
                        LblMembros.Text = FormatHelper.GetString("Membros");

                    // Without a photo name the placeholder image is shown and the spinner stopped
                    // here; otherwise CarregarFoto handles the spinner.
                    if (string.IsNullOrEmpty(conversa.Foto))
                    {
                        ImgPerfil.Source = ImageSource.FromFile("SemFoto_grupo");
                        ProgImage.IsRunning = false;
                    }
                    else
                        CarregarFoto(conversa);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }

        private async Task CarregarUsuários(long id)
        {
            try
            {
                // Offline, no request is made: the list gets the no-internet view as footer and no
                // items.
                var isOnline = await App.UnitOfWork.IsOnline();

                if (!isOnline)
                {
                    List.Footer = new WeldeliaSemInternetView();

                    return;
                }

                using (var servico = new GrupoMobileService(App.UnitOfWork))
                {
                    // Requests one record more than the 20 shown per page; getting all 21 back
                    // signals that more members exist.
                    var lista = await servico.ListarMembros(new ListConfigModel<Weldelia.Models.Grupo.GrupoStatusModel>
                                                            {
                                                                FirstRecord = 0,
                                                                RecordsPerPage = 21,
                                                                ObjectFilter = new GrupoStatusModel
                                                                               {
                                                                                   Id = id
                                                                               }
                                                            });

                    // List changes are posted to the main thread, where Xamarin.Forms expects view
                    // updates.
                    Device.BeginInvokeOnMainThread(() => 
                                                   {
                                                       try
                                                       {
                                                           // With 21 results the extra one is dropped and the
                                                           // load-more footer added, e.g. 21 returned shows 20
                                                           // with a footer, while 15 returned shows all 15
                                                           // without one.
                                                           if (lista.Count == 21)
                                                           {
                                                               lista.Remove(lista.Last());

                                                               var footer = new WeldeliaFooterMaisResultados();

                                                               footer.HeightRequest = 81;

                                                               List.Footer = footer;
                                                           }

                                                           // The template is set before ItemsSource so cells
                                                           // are created as GrupoUsuarioCell. The ItemAppearing
                                                           // handler and BuscarMaisUsuarios both cast
                                                           // ItemsSource to this ObservableCollection type.
                                                           List.ItemTemplate = new DataTemplate(typeof (GrupoUsuarioCell));
                                                           List.ItemsSource = new ObservableCollection<UsuarioMobileModel>(lista);
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                           Weldelia.Mobile.Helpers.ErrorHelper.TratarErro(this, "CarregarUsuários", ex, true);
                                                       }
                                                   });
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarUsuários", ex, false);
            }
        }

        private void BuscarMaisUsuarios()
        {
            // Runs on the main thread so the flag check and the collection changes happen there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (BuscandoMais)
                    return;
                BuscandoMais = true;
                try
                {
                    await Task.Delay(1000);

                    using (var servico = new GrupoMobileService(App.UnitOfWork))
                    {
                        var adapter = List.ItemsSource as ObservableCollection<UsuarioMobileModel>;

                        if (adapter == null)
                            return;

                        // FirstRecord is the current item count, so the dropped 21st record of the
                        // previous page comes back first. Example: with 20 shown, the request
                        // starts at 20. If 21 come back, the last is dropped and 20 are added,
                        // giving 40. If 7 come back, the footer is removed and 7 are added, giving
                        // 27.
                        var lista = await servico.ListarMembros(new ListConfigModel<GrupoStatusModel>
                                                                {
                                                                    FirstRecord = adapter.Count,
                                                                    RecordsPerPage = 21,
                                                                    ObjectFilter = new GrupoStatusModel
                                                                                   {
                                                                                       Id = Status.Id
                                                                                   }
                                                                });

                        // An empty page means the end was reached: the footer goes and nothing is
                        // added.
                        if (!lista.Any())
                        {
                            List.Footer = null;

                            return;
                        }

                        if (lista.Count == 21)
                            lista.Remove(lista.Last());
                        else
                            List.Footer = null;

                        foreach (var item in lista)
                            adapter.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "BuscarMaisUsuarios", ex, false);
                }
                finally
                {
                    // Reset in finally so an error or early return does not block later fetches.
                    BuscandoMais = false;
                }

            });
        }   

        private void CarregarFoto(ConversaMobileModel item, bool reload = false)
        {
            try
            {
                // Same placeholder handling as in PopularTela, for calls with an empty photo name.
                if (string.IsNullOrEmpty(item.Foto))
                {
                    ImgPerfil.Source = ImageSource.FromFile("SemFoto_grupo");
                    ProgImage.IsRunning = false;
                    return;
                }

                // A photo that is already the current one is not requested again. FotoAtual is set
                // before the download starts, so this also holds while that download is still
                // running.
                if (item.Foto == FotoAtual) return;

                FotoAtual = item.Foto;

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                // The helper returns a download object for the image URL built from the photo
                // name; its Status decides between showing the file at once and waiting for
                // progress.
                var download = DependencyService.Get<IDownloadHelper>().GetDownload("http://media.example/medium/" + item.Foto);

                // Already finished: the local file is shown on the main thread.
                if (download.Status == StatusDownload.Finalizado)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            var imageSource = ImageSource.FromFile(download.Uri.AbsolutePath);

                            if (imageSource != null)
                            {
                                ProgImage.IsRunning = false;
                                ImgPerfil.Source = imageSource;
                            }
                            else
                            {                                

                                // An unusable file is deleted so a later request downloads it
                                // again.
                                download.DeleteImage(download.FileName);

                                // With reload set the call stops here, so this branch starts at
                                // most one further CarregarFoto.
                                if (reload) return;

                                ProgImage.IsRunning = true;

                                CarregarFoto(item, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
                        }
                    });
                }
                else
                {
                    ProgImage.IsRunning = true;

                    // Only a Progress<DownloadBytesProgress> reporter can be subscribed to; any
                    // other reporter leaves the spinner running with no handler attached.
                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;

                    if (progress != null)
                        progress.ProgressChanged += (sender, args) =>
                        {
                            try
                            {
                                // Only the finishing report is acted on; intermediate progress is
                                // ignored.
                                if (args.IsFinished)
                                {
                                    var imageSource = ImageSource.FromFile(download.Uri.AbsolutePath);

                                    if (imageSource != null)
                                    {
                                        ProgImage.IsRunning = false;
                                        ImgPerfil.Source = imageSource;
                                    }
                                    else
                                        download.DeleteImage(download.FileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
                            }
                        };

                    // Starts the download unless it is already running, so a download started
                    // earlier is not restarted.
                    if (download.Status != StatusDownload.EmAndamento)
                        download.IniciarDownload();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
            }
        }

        private async void SairDoGrupo()
        {
            try
            {
                // Leaving needs a connection: offline, an error toast is shown for 2000 ms and
                // nothing else happens.
                var isOnline = await App.UnitOfWork.IsOnline();

                if (!isOnline)
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;    
                }

                // Online, a service is created and an alert with the localized Sair and
                // EsteRecursoAindaNaoEstaDisponivel texts is shown; the service is disposed after
                // the alert closes.
                using (var servico = new GrupoMobileService(App.UnitOfWork))
                    await DisplayAlert(FormatHelper.GetString("Sair"), FormatHelper.GetString("EsteRecursoAindaNaoEstaDisponivel"), FormatHelper.GetString("OK"));


            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "SairDoGrupo", ex, false);
            }
        }

        #region Members
        /// <summary>
        /// Observer callback for one group. It is ignored while Status is not loaded and for other
        /// groups; otherwise the new status replaces Status and the header is redrawn.
        /// </summary>
        public void UpdateItem(GrupoStatusModel item)
        {
            if (Status == null || item.Id != Status.Id)
                return;

            Status = item;

            PopularTela(Status);
        }

        public void UpdateList(IList<GrupoStatusModel> lista)
        {
            // Picks the first entry with the current group's id, so later duplicates are ignored;
            // a null Status or no match leaves the page unchanged.
            var grupo = lista.FirstOrDefault(p => Status != null && p.Id == Status.Id);

            if (grupo == null)
                return;

            Status = grupo;

            PopularTela(Status);
        }
        #endregion
    }
}
