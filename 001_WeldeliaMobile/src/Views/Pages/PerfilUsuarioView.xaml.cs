/*
 * Shows one user's profile (name, location, message, online state, photo and like button) plus a
 * paged list of the users who liked them. The user id comes from the BindingContext's
 * PageItem.Codigo. On appearing, the page registers itself as an observer of UsuarioMobileService,
 * fills the labels, starts a sync and loads the first page of likes. UpdateItem and UpdateList
 * repaint the screen when a notification carries this page's id. Likes are read 21 at a time to
 * tell whether more exist, and further pages are appended when the last row scrolls into view.
 */
using System;
using System.Linq;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Xamarin.Forms;
using Weldelia.Mobile.Library;
using XLabs.Ioc;
using Acr.UserDialogs;
using XLabs.Platform.Device;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Weldelia.Models.Usuario;
using Weldelia.Models.Base;
using Weldelia.Mobile.DependencyServices;

namespace Weldelia.Mobile.Views.Pages
{
	public partial class PerfilUsuarioView : ContentPage, IUsuarioObserver
	{
		#region Delegates, Events and enums
		#endregion

		#region Global Properties
        /// <summary>
        /// Photo name last passed to the download path; CarregarFoto returns early when the same
        /// name arrives again, so repeated PopularTela calls from observer notifications don't
        /// restart the download.
        /// </summary>
        private string FotoAtual { get; set; }
        /// <summary>
        /// True while BuscarMaisGostei is fetching a page; it is only read and written inside
        /// main-thread callbacks, so ItemAppearing events raised during a fetch are dropped.
        /// </summary>
        private bool BuscandoGostei { get; set; }
		#endregion

        #region Constructors
        public PerfilUsuarioView()
        {
            InitializeComponent();
            try
            {
                var device = Resolver.Resolve<IDevice>();

                // Sizes the photo panel's height from the screen width, dividing by the device
                // display scale on Android only.
                Device.OnPlatform(
                    iOS: () => PnlImage.HeightRequest = App.ScreenWidth,
                    Android: () => PnlImage.HeightRequest = App.ScreenWidth / device.Display.Scale);

                // BtnGostei is given an image Source elsewhere in this page, so a tap recognizer
                // supplies its click.
                var gestoRecognizerGostei = new TapGestureRecognizer();
                gestoRecognizerGostei.Tapped += GosteiClicked;
                BtnGostei.GestureRecognizers.Add(gestoRecognizerGostei);
                // Paging trigger: when the row appearing is the same object as the collection's
                // last element, the next page is requested; a null or empty ItemsSource makes the
                // lookup throw, and that is logged without a message.
                List.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
                {
                    try
                    {
                        var listaExistente = List.ItemsSource as ObservableCollection<UsuarioGosteiModel>;

                        // Example: after the first load shows 20 rows, the row at index 19
                        // appearing calls BuscarMaisGostei.
                        if (e.Item != null && e.Item == listaExistente[listaExistente.Count() - 1])
                        {
                            this.BuscarMaisGostei();
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorHelper.TratarErro(this, "ItemAppearing", exception, showMessageError: false);
                    }
                };
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "Load", exception, true);
            }
        }

        #endregion

        #region Base Methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Registers before the loads below so that service notifications raised meanwhile
                // can reach UpdateItem or UpdateList; OnDisappearing removes the registration.
                UsuarioMobileService.RegistrarObservador(this);

                var item = this.BindingContext as Views.Base.PageItem;
                if (item != null)
                {
                    // A Codigo that can't be converted throws here and is logged silently, so
                    // nothing on the page is filled.
                    var id = Convert.ToInt64(item.Codigo);

                    // PopularTela is async void and CarregarGostei's Task is not awaited, so these
                    // calls run without waiting for one another, and each one handles its own
                    // errors rather than this catch.
                    this.PopularTela(id);

                    this.Sincronizar(id);

                    this.CarregarGostei(id);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", exception, showMessageError: false);
            }
        }

        protected override void OnDisappearing()
        {
            // Unregisters first, so UpdateItem or UpdateList are not called on the page after it
            // leaves the screen.
            UsuarioMobileService.RemoverObservador(this);

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        #endregion

        #region New Methods

        private void VoltarClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        /// <summary>
        /// Toggles the like for the displayed user: it checks connectivity, reads the user, calls
        /// MudarGostar with that model, then reloads the likes list from its first page.
        /// </summary>
        private async void GosteiClicked(object sender, EventArgs e)
        {
            try
            {
                if (!await App.UnitOfWork.IsOnline())
                {
                    // Offline the tap ends here with an error toast shown for 2000 ms, and no
                    // service call is made.
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                // A BindingContext that isn't a PageItem gives a null reference here, which the
                // catch below logs without a message.
                var id = Convert.ToInt64((this.BindingContext as Views.Base.PageItem).Codigo);

                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    var modelo = await servico.ObterUsuario(id);

                    await servico.MudarGostar(modelo);

                    // Not awaited; the reload replaces the list's collection and any pages
                    // appended by scrolling.
                    this.CarregarGostei(modelo.Id);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "GosteiClicked", exception, showMessageError: false);
            }
        }

        private void Sincronizar(long id)
        {
            try
            {
                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    // Only exceptions thrown while this call runs are caught here.
                    servico.SincronizarUsuario(id);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "Sincronizar", exception, showMessageError: false);
            }
        }

        /// <summary>
        /// Fills the header from the service's user model. Being async void, its callers can't
        /// await it, and its failures are only logged.
        /// </summary>
        private async void PopularTela(long id)
        {
            try
            {
                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    var item = await servico.ObterUsuario(id, false);

                    LblNome.Text = item.Nome;
                    LblLocalizacao.Text = FormatHelper.TraduzirMensagem(item.Localizacao);
                    LblTexto.Text = item.Mensagem;
                    BtnGostei.Source = item.Gostei ? "like_sel" : "like";
                    if (item.OnLine)
                    {
                        LblData.Text = FormatHelper.GetString("OnLine");
                        ImgOnLine.Source = ImageSource.FromFile("circulo_verde");
                    }
                    else
                    {
                        // An offline user shows the formatted last-seen date, or an empty label
                        // when DataAtualizacao has no value.
                        LblData.Text = !item.DataAtualizacao.HasValue ? string.Empty : FormatHelper.FormatarDataVisto(item.DataAtualizacao.Value);
                        ImgOnLine.Source = ImageSource.FromFile("circulo_cinza");
                    }

                    // No photo name means the placeholder image and a stopped spinner;
                    // CarregarFoto repeats the same check for its other callers.
                    if (string.IsNullOrEmpty(item.Foto))
                    {
                        ImgPerfil.Source = "SemFoto_original";
                        ProgImage.IsRunning = false;
                    }
                    else
                    {
                        this.CarregarFoto(item);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "PopularTela", exception, showMessageError: false);
            }
        }

        /// <summary>
        /// Loads the first page of likes. Offline, only the footer is swapped for the no-internet
        /// view and the rows stay as they were. Online, it asks for 21 records from offset 0 and
        /// applies the result on the main thread.
        /// </summary>
        private async Task CarregarGostei(long id)
        {
            try
            {
                if (!await App.UnitOfWork.IsOnline())
                {
                    List.Footer = new Base.WeldeliaSemInternetView(null);
                }
                else
                {

                    using (var servico = new UsuarioMobileService(App.UnitOfWork))
                    {
                        var lista = await servico.ListarGostei(new ListConfigModel<UsuarioMobileModel> { FirstRecord = 0, RecordsPerPage = 21, ObjectFilter = new UsuarioMobileModel { Id = id } });

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // A full 21 means at least one more exists: the 21st is dropped
                                // and the more-results footer (height 81) is shown, so 20 rows are
                                // displayed. With, say, 15 results all 15 are shown and the footer
                                // is left as it was.
                                if (lista.Count == 21)
                                {
                                    lista.Remove(lista.Last());

                                    var experimento = new Base.WeldeliaFooterMaisResultados(null);
                                    experimento.HeightRequest = 81;

                                    this.List.Footer = experimento;
                                }

                                this.List.ItemTemplate = new DataTemplate(typeof(ViewContent.UsuarioGosteiCell));
                                // A new collection replaces any earlier pages; BuscarMaisGostei
                                // appends into this same collection, and ItemAppearing compares
                                // against its last element.
                                this.List.ItemsSource = new ObservableCollection<UsuarioGosteiModel>(lista);
                            }
                            catch (Exception exception)
                            {
                                ErrorHelper.TratarErro(this, "CarregarGostei", exception, showMessageError: false);
                            }
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "CarregarGostei", exception, showMessageError: false);
            }
        }

        /// <summary>
        /// Appends the next page of likes. The offset is the count of rows already shown, so the
        /// record dropped as the 21st of the previous page comes back first. Example: 20 rows
        /// shown, so it requests 21 records starting at offset 20.
        /// </summary>
        private void BuscarMaisGostei()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (BuscandoGostei)
                {
                    return;
                }
                BuscandoGostei = true;
                try
                {
                    // The one-second wait happens with the flag already set, so further
                    // ItemAppearing events during it are ignored.
                    await Task.Delay(1000);

                    using (var servico = new UsuarioMobileService(App.UnitOfWork))
                    {
                        var listaExistente = List.ItemsSource as ObservableCollection<UsuarioGosteiModel>;

                        if (listaExistente != null)
                        {
                            var item = this.BindingContext as Views.Base.PageItem;
                            if (item != null)
                            {
                                var id = Convert.ToInt64(item.Codigo);

                                var lista = await servico.ListarGostei(new ListConfigModel<UsuarioMobileModel>
                                {
                                    FirstRecord = listaExistente.Count,
                                    RecordsPerPage = 21,
                                    ObjectFilter = new UsuarioMobileModel { Id = id }
                                });

                                // An empty page means the end was reached, so the footer is
                                // removed.
                                if (!lista.Any())
                                {
                                    List.Footer = null;
                                }
                                else
                                {
                                    // 21 results: the extra one is dropped, 20 are appended and
                                    // the footer stays. Fewer results: all are appended and the
                                    // footer is removed because nothing more remains.
                                    if (lista.Count == 21)
                                    {
                                        lista.Remove(lista.Last());
                                    }
                                    else
                                    {
                                        List.Footer = null;
                                    }

                                    foreach (var obj in lista)
                                    {
                                        listaExistente.Add(obj);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    ErrorHelper.TratarErro(this, "BuscarMaisGostei", exception, showMessageError: false);
                }
                finally
                {
                    // Reset even after an error, so later scrolling can try again.
                    BuscandoGostei = false;
                }
            });
        }

        /// <summary>
        /// Shows the profile photo from a downloaded file. A photo that is already downloaded is
        /// loaded at once on the main thread. Otherwise the spinner starts, a progress handler
        /// loads the file when the download finishes, and the download is started unless it is
        /// already running.
        /// </summary>
        private void CarregarFoto(UsuarioMobileModel item, bool reload = false)
        {
            try
            {
                if (string.IsNullOrEmpty(item.Foto))
                {
                    ImgPerfil.Source = "SemFoto_original";
                    ProgImage.IsRunning = false;
                    return;
                }

                if (item.Foto == FotoAtual)
                {
                    return;
                }
                FotoAtual = item.Foto;

                // Forces a collection of all generations in Optimized mode, which lets the runtime
                // decide whether collecting now is worthwhile.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

                var download = DependencyService.Get<IDownloadHelper>();
                // The helper returned by GetDownload replaces the resolved one; its Status, Uri,
                // FileName and ProgressReporter are the ones used below.
                download = download.GetDownload("http://images.example/small/" + item.Foto);
                if (download.Status == StatusDownload.Finalizado)
                {
                    Device.BeginInvokeOnMainThread(() =>
                     {
                         try
                         {
                             // A null source means the file couldn't be turned into an image: the
                             // file is deleted and the spinner is restarted.
                             var source = ImageSource.FromFile(download.Uri.AbsolutePath);
                             if (source != null)
                             {
                                 ProgImage.IsRunning = false;
                                 ImgPerfil.Source = source;
                             }
                             else
                             {
                                 download.DeleteImage(download.FileName);
                                 // The reload flag limits this branch to one nested call.
                                 if (!reload)
                                 {
                                     ProgImage.IsRunning = true;
                                     this.CarregarFoto(item, reload: true);
                                 }
                             }
                         }
                         catch (Exception exception)
                         {
                             ErrorHelper.TratarErro(this, "CarregarFoto", exception, showMessageError: false);
                         }
                     });
                }
                else
                {
                    ProgImage.IsRunning = true;

                    // Progress handling only happens when the reporter is a
                    // Progress<DownloadBytesProgress>; any other reporter type gets no handler
                    // attached, so nothing here updates the image when it finishes.
                    var reporter = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (reporter != null)
                    {
                        reporter.ProgressChanged += (object sender, DownloadBytesProgress args) =>
                        {
                            try
                            {
                                // Only the finished report is acted on. Unlike the branch for an
                                // already-finished file, a null source here deletes the file with
                                // no second attempt.
                                if (args.IsFinished)
                                {
                                    var source = ImageSource.FromFile(download.Uri.AbsolutePath);
                                    if (source != null)
                                    {
                                        ProgImage.IsRunning = false;
                                        ImgPerfil.Source = source;
                                    }
                                    else
                                    {
                                        download.DeleteImage(download.FileName);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                ErrorHelper.TratarErro(this, "CarregarFoto", exception, showMessageError: false);
                            }
                        };
                    }

                    // A call that finds this download already running only attaches its handler
                    // instead of starting another.
                    if (download.Status != StatusDownload.EmAndamento)
                    {
                        download.IniciarDownload();
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", exception, showMessageError: false);
            }
        }

        #endregion

        #region Interface's methods
        /// <summary>
        /// Observer callback: the screen is repainted only when the notified user's id matches this
        /// page's id, and it is re-read through PopularTela rather than taken from the passed
        /// model.
        /// </summary>
        public void UpdateItem(UsuarioMobileModel item)
        {
            try
            {
                var page = this.BindingContext as Views.Base.PageItem;
                if (page != null && item.Id == Convert.ToInt64(page.Codigo))
                {
                    this.PopularTela(item.Id);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", exception, showMessageError: false);
            }
        }

        /// <summary>
        /// Observer callback for a batch: the first entry whose id matches this page triggers a
        /// repaint, and the other entries are ignored.
        /// </summary>
        public void UpdateList(System.Collections.Generic.IList<UsuarioMobileModel> lista)
        {
            try
            {
                var page = this.BindingContext as Views.Base.PageItem;
                if (page != null)
                {
                    var id = Convert.ToInt64(page.Codigo);

                    var item = lista.FirstOrDefault(p => p.Id == id);
                    if (item != null)
                    {
                        this.PopularTela(item.Id);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "UpdateList", exception, showMessageError: false);
            }
        }

        #endregion
    }
}
