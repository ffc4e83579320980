/*
 * Shows one publication in detail: its attached image or video thumbnail, its text, its like and
 * dislike state, and its latest comments, with an entry to post new ones. Setting the binding
 * context to a PageItem starts PopularTela, which reads the publication by its Codigo through
 * PublicacaoMobileService and fills each panel. Comments load only when the publication allows
 * them and the connection status reports both internet and server. The like, dislike, send and
 * full-screen handlers each read the publication again by the same Codigo, act through the service
 * and redraw with ConfiguraOpniao or CarregarComentarios. Comment deletions arrive from comment
 * cells through MessagingCenter under "Apagar", handled by a delegate built in the constructor and
 * subscribed only while the page is showing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Ioc;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Models;
using Acr.UserDialogs;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class PublicacaoViewPage : KeyboardResizingAwareContentPage
    {
        /// <summary>
        /// Wires the tap handlers and builds the deletion delegate but does not subscribe it;
        /// OnAppearing does that, so the delegate must exist before the page first appears.
        /// </summary>
        public PublicacaoViewPage()
        {
            InitializeComponent();
            try
            {
                //Botão comentar
                var tapGE = new TapGestureRecognizer();
                tapGE.Tapped += EnviarClicked;
                // The send control receives taps through this gesture rather than a click event,
                // so the recognizer is the only path to EnviarClicked.
                BtnComentar.GestureRecognizers.Add(tapGE);

                //Tela cheia
                var tapGS = new TapGestureRecognizer();
                tapGS.Tapped += TelaCheiaClicked;
                // One recognizer instance is shared by the image panel and the play icon, so
                // tapping either one opens the attachment full screen.
                PnlImage.GestureRecognizers.Add(tapGS);
                ImgPlay.GestureRecognizers.Add(tapGS);

                //Apagar comentário
                apagarComentario = async send =>
                {
                    try
                    {
                        // The cell's binding context is the comment it shows; if it is anything
                        // else, nothing is removed and no deletion is sent.
                        var comentario = send.BindingContext as PublicacaoComentarioModel;
                        if (comentario != null)
                        {
                            // Only an ObservableCollection, as CarregarComentarios sets it, is
                            // edited here, so the row leaves the list at once; with any other
                            // source the list is left as is, but the server deletion below still
                            // runs.
                            var publiComentario = ListComentario.ItemsSource as ObservableCollection<PublicacaoComentarioModel>;
                            if (publiComentario != null)
                            {
                                publiComentario.Remove(comentario);
                                // When the last comment is gone, the placeholder is rebuilt,
                                // choosing the no-internet or no-comments message from the current
                                // online state.
                                if (!publiComentario.Any())
                                {
                                    PnlLoadComentarios.IsVisible = true;
                                    PnlLoadComentarios.Children.Clear();
                                    bool online = await App.UnitOfWork.IsOnline();
                                    if (!online)
                                    {
                                        PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemInternet"));
                                    }
                                    else
                                    {
                                        PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemComentarios"));
                                    }
                                }
                            }
                            // The deletion is sent after the local list has changed, so the row is
                            // already gone even if this call then fails and is reported through
                            // TratarErro.
                            using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                            {
                                await servico.RemoverComentario(comentario);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ErrorHelper.TratarErro(this, "Apagar", exc, false);
                    }
                };
            }
            catch (Exception ex)
            {
                // Errors in wiring the page pass true as the last argument, while every per-action
                // handler below passes false.
                ErrorHelper.TratarErro(this, "Load", ex, true);
            }
        }

        /// <summary>
        /// Each new PageItem context reloads the whole page from its Codigo, converted to a long
        /// id; a Codigo that cannot convert throws and is reported below. A null or non-PageItem
        /// context leaves the page unchanged.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                var item = BindingContext as PageItem;
                if (item != null)
                {
                    // PopularTela is async void, so this call returns before loading finishes, and
                    // its own errors are handled inside it.
                    PopularTela(Convert.ToInt64(item.Codigo));
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, false);
            }
        }

        /// <summary>
        /// Handler for "Apagar" messages sent by PublicacaoComentarioCell instances; it stays null
        /// only if the constructor failed before assigning it, in which case OnAppearing skips
        /// subscribing.
        /// </summary>
        private Action<PublicacaoComentarioCell> apagarComentario;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed once while the page shows and removed in OnDisappearing, so a page left
            // behind no longer handles deletions from other pages' cells.
            MessagingCenter.Unsubscribe<PublicacaoComentarioCell>(this, "Apagar");
            if (apagarComentario != null)
                MessagingCenter.Subscribe<PublicacaoComentarioCell>(this, "Apagar", apagarComentario);
        }

        protected override void OnDisappearing()
        {
            // After this the page ignores "Apagar" messages until OnAppearing subscribes again.
            MessagingCenter.Unsubscribe<PublicacaoComentarioCell>(this, "Apagar");
        }

        /// <summary>
        /// Passes straight to the base back handling; VoltarClicked goes through this same method.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        #region Eventos

        /// <summary>
        /// Back control handler; it calls OnBackButtonPressed directly and discards the returned
        /// flag.
        /// </summary>
        private void VoltarClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        /// <summary>
        /// Opens the list of people who liked the publication as a modal, handing it this page's
        /// own PageItem so it reads the same publication. The push is not awaited, so only errors
        /// thrown before it returns reach the catch.
        /// </summary>
        private void TotalGosteiClicked(object sender, EventArgs e)
        {
            try
            {
                var titlew = new PublicacaoGosteiViewPage();
                titlew.BindingContext = BindingContext;
                Navigation.PushModalAsync(titlew);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TotalGosteiClicked", ex, false);
            }
        }

        /// <summary>
        /// Same pattern as TotalGosteiClicked, opening the full comment list page with the same
        /// PageItem.
        /// </summary>
        private void TotalComentarioClicked(object sender, EventArgs e)
        {
            try
            {
                var titlew = new PublicacaoComentarioViewPage();
                titlew.BindingContext = BindingContext;
                Navigation.PushModalAsync(titlew);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TotalGosteiClicked", ex, false);
            }
        }

        /// <summary>
        /// Toggles the user's like. A set Gostei date clears both marks and lowers TotalGostei;
        /// otherwise any dislike is removed first, and a like is stamped with the current UTC time.
        /// For example, 3 likes and 2 dislikes with the user's dislike set become 4 and 1. The
        /// publication is read again on each tap, so the counts start from the stored values.
        /// </summary>
        private async void GosteiClicked(object sender, EventArgs e)
        {
            try
            {
                Int64 pubId = Convert.ToInt64((BindingContext as PageItem).Codigo);
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var item = await servico.Obter(pubId);
                    if (item.MeuStatus.Gostei.HasValue)
                    {
                        item.TotalGostei--;
                        item.MeuStatus.NaoGostei = null;
                        item.MeuStatus.Gostei = null;
                    }
                    else
                    {
                        if (item.MeuStatus.NaoGostei.HasValue)
                        {
                            item.MeuStatus.NaoGostei = (DateTime?)null;
                            item.TotalNaoGostei--;
                        }
                        item.MeuStatus.Gostei = DateTime.UtcNow;
                        item.TotalGostei++;
                    }
                    // The redraw uses the changed item itself, so the header and icon update
                    // without reading the publication again.
                    servico.AtualizarStatus(item);
                    ConfiguraOpniao(item);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "GosteiClicked", ex, false);
            }
        }

        /// <summary>
        /// Mirror of GosteiClicked with the roles swapped: a set NaoGostei clears both marks,
        /// otherwise a like is dropped and a dislike stamped. For example, 1 like and 0 dislikes
        /// with the user's like set become 0 and 1.
        /// </summary>
        private async void NaoGosteiClicked(object sender, EventArgs e)
        {
            try
            {
                Int64 pubId = Convert.ToInt64((BindingContext as PageItem).Codigo);
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var item = await servico.Obter(pubId);
                    if (item.MeuStatus.NaoGostei.HasValue)
                    {
                        item.TotalNaoGostei--;
                        item.MeuStatus.NaoGostei = null;
                        item.MeuStatus.Gostei = null;
                    }
                    else
                    {
                        if (item.MeuStatus.Gostei.HasValue)
                        {
                            item.MeuStatus.Gostei = (DateTime?)null;
                            item.TotalGostei--;
                        }
                        item.MeuStatus.NaoGostei = DateTime.UtcNow;
                        item.TotalNaoGostei++;
                    }
                    servico.AtualizarStatus(item);
                    ConfiguraOpniao(item);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NaoGosteiClicked", ex, false);
            }
        }

        /// <summary>
        /// Opens the attachment full screen. The attachment is fetched by id when the publication
        /// arrives without it, and attachment types other than image, video and YouTube open
        /// nothing.
        /// </summary>
        protected async void TelaCheiaClicked(object sender, EventArgs e)
        {
            try
            {
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var pub = await servico.Obter(Convert.ToInt64((BindingContext as PageItem).Codigo));
                    if (pub.Anexo == null && pub.AnexoId.HasValue)
                        pub.Anexo = new AnexoMobileService(App.UnitOfWork).ObterAnexo(pub.AnexoId.Value);
                    switch (pub.Anexo.TipoAnexo)
                    {
                        case TipoAnexo.Image:
                            // Device.OnPlatform takes the iOS action first and the Android action
                            // second: iOS pushes a modal page given the attachment id, Android
                            // hands the attachment Path to the platform service. The null slots
                            // give other platforms no action.
                            Device.OnPlatform(
                                async () => await Navigation.PushModalAsync(new ImageViewPage()
                                {
                                    BindingContext = new PageItem() { Codigo = pub.AnexoId }
                                }),
                                () => App.WeldeliaService.ShowImageView(pub.Anexo.Path),
                                null,
                                null
                            );
                            break;
                        case TipoAnexo.Video:
                            Device.OnPlatform(
                                async () => await Navigation.PushModalAsync(new VideoViewPage()
                                {
                                    BindingContext = new PageItem() { Codigo = pub.AnexoId }
                                }),
                                () => App.WeldeliaService.ShowVideoPlayer(pub.Anexo.Path),
                                null,
                                null
                            );
                            break;
                        case TipoAnexo.YouTube:
                            Device.OnPlatform(
                                async () => await Navigation.PushModalAsync(new YouTubeViewPage()
                                {
                                    BindingContext = new PageItem() { Codigo = pub.AnexoId }
                                }),
                                () => App.WeldeliaService.ShowYoutubePlayer(pub.Anexo.Path),
                                null,
                                null
                            );
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TelaCheiaClicked", ex, false);
            }
        }

        /// <summary>
        /// Sends the typed text as a comment, then reloads the first page of comments and scrolls
        /// to the last one so the new comment is in view. Because the entry is cleared before
        /// sending, the text is not put back when the send throws or returns false.
        /// </summary>
        async void EnviarClicked(object sender, EventArgs e)
        {
            try
            {
                var item = BindingContext as PageItem;
                long publicacaoId = Convert.ToInt64(item.Codigo);
                string comentario = TxtComentario.Text;
                TxtComentario.Text = String.Empty;
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Enviando"));
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    bool envio = await servico.EnviarComentario(publicacaoId, comentario);
                    if (envio)
                    {
                        await CarregarComentarios(publicacaoId);
                        // The list holds the collection CarregarComentarios just built, so its
                        // last item is the end of the list; LastOrDefault gives null when the list
                        // is empty.
                        var topComentario = ListComentario.ItemsSource.Cast<PublicacaoComentarioModel>().LastOrDefault();
                        ListComentario.ScrollTo(topComentario, ScrollToPosition.End, true);
                    }
                }
                // Runs only when nothing throws before it; an exception jumps to the catch, which
                // hides the loading dialog there.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "EnviarClicked", ex, false);
            }
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Fills the page for one publication id in order: opinion header and menu items,
        /// attachment panel sized from stored dimensions, text panel, then the comments area. When
        /// comments are disallowed, or when there is no internet or no server, a placeholder names
        /// that condition and the comment panel is hidden instead of loading.
        /// </summary>
        private async void PopularTela(Int64 id)
        {
            try
            {
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var item = await servico.Obter(id);
                    ConfiguraOpniao(item);
                    if (!item.AnexoId.HasValue)
                        PnlImage.IsVisible = false;
                    else
                    {
                        if (item.Anexo == null)
                            item.Anexo = new AnexoMobileService(App.UnitOfWork).ObterAnexo(item.AnexoId.Value);
                        // Both dimensions must be positive; with a missing or zero dimension the
                        // panels keep their default heights and no photo is loaded below.
                        if (item.Anexo != null && (item.Anexo.AlturaAnexo > 0 && item.Anexo.LarguraAnexo > 0))
                        {
                            // The height is derived from the stored height and width by
                            // BitmapHelpers. On iOS it is used as is, while on Android it is
                            // divided by the display scale; for example, 600 with scale 2 gives
                            // 300.
                            var alt = BitmapHelpers.CalcularNovaAltura(item.Anexo.AlturaAnexo.Value, item.Anexo.LarguraAnexo.Value);
                            var display = Resolver.Resolve<XLabs.Platform.Device.IDevice>().Display;
                            Device.OnPlatform(() =>
                            {
                                PnlImage.HeightRequest = alt; ImgPublicacao.HeightRequest = alt;
                            },
                            () =>
                            {
                                PnlImage.HeightRequest = alt / display.Scale; ImgPublicacao.HeightRequest = alt / display.Scale;
                            },
                            null,
                            null
                            );
                        }
                        string imgFundoAux = String.Empty;
                        // imgFundoAux is never changed, so this only compares Foto with an empty
                        // string; CarregarFoto itself returns early on a null or empty Foto.
                        if (item.Anexo != null && imgFundoAux != item.Anexo.Foto)
                        {
                            ImgPublicacao.IsVisible = true;
                            if (item.Anexo.AlturaAnexo > 0 && item.Anexo.LarguraAnexo > 0)
                            {
                                CarregarFoto(item);
                            }
                        }
                    }
                    if (String.IsNullOrEmpty(item.Texto))
                    {
                        PnlTexto.IsVisible = false;
                    }
                    else
                    {
                        PnlTexto.IsVisible = true;
                        LblTexto.Text = item.Texto;
                    }
                    //Comentarios
                    BtnTodosComentarios.IsVisible = false;
                    // BtnTodosComentarios was hidden just above, so only CarregarComentarios can
                    // show it again, when more than a page of comments exists.
                    if (!item.PermiteComentario)
                    {
                        PnlLoadComentarios.IsVisible = true;
                        PnlLoadComentarios.Children.Clear();
                        PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("ComentarioPublicacaoDesativado"));
                        PnlComentarios.IsVisible = false;
                    }
                    else
                    {
                        // GetConexaoStatus separates a missing network from an unreachable server,
                        // so each gets its own placeholder; the deletion handler checks only
                        // IsOnline.
                        ConexaoStatus status = await App.UnitOfWork.GetConexaoStatus();
                        if (!status.Internet)
                        {
                            PnlLoadComentarios.IsVisible = true;
                            PnlLoadComentarios.Children.Clear();
                            PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemInternet"));
                            PnlComentarios.IsVisible = false;
                        }
                        else if (!status.Servidor)
                        {
                            PnlLoadComentarios.IsVisible = true;
                            PnlLoadComentarios.Children.Clear();
                            PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemServidor"));
                            PnlComentarios.IsVisible = false;
                        }
                        else
                            await CarregarComentarios(item.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }

        /// <summary>
        /// Redraws the opinion state from one item: the header text, which like and dislike menu
        /// items are present, and the status icon. The header shows the like count whenever at
        /// least one like exists, and the dislike count only when there are no likes. For example,
        /// 0 likes and 1 dislike use N_PessoaNaoGostou with 1, while 1 like and 5 dislikes use
        /// N_PessoaGostou with 1.
        /// </summary>
        private void ConfiguraOpniao(PublicacaoMobileModel item)
        {
            try
            {
                //Visibilidade de status
                if (item.TotalGostei > 0 || item.TotalNaoGostei > 0)
                {
                    PnlCabecalho.IsVisible = true;
                    if (item.TotalGostei > 1)
                        BtnTotalGostei.Text = String.Format(FormatHelper.GetString("N_PessoasGostaram"), item.TotalGostei);
                    else if (item.TotalGostei == 1)
                        BtnTotalGostei.Text = String.Format(FormatHelper.GetString("N_PessoaGostou"), item.TotalGostei);
                    else if (item.TotalNaoGostei > 1)
                        BtnTotalGostei.Text = String.Format(FormatHelper.GetString("N_PessoasNaoGostaram"), item.TotalNaoGostei);
                    else
                        BtnTotalGostei.Text = String.Format(FormatHelper.GetString("N_PessoaNaoGostou"), item.TotalNaoGostei);
                }
                else
                    PnlCabecalho.IsVisible = false;
                //Gostei / Não Gostei
                if (item.PermiteGostar)
                {
                    // The Contains checks let this run on every tap without adding an item twice
                    // or removing one that is absent.
                    if (!ToolbarItems.Contains(MenuGostar))
                        ToolbarItems.Add(MenuGostar);
                }
                else
                {
                    if (ToolbarItems.Contains(MenuGostar))
                        ToolbarItems.Remove(MenuGostar);
                }
                if (item.PermiteNaoGostar)
                {
                    if (!ToolbarItems.Contains(MenuNaoGostar))
                        ToolbarItems.Add(MenuNaoGostar);
                }
                else
                {
                    if (ToolbarItems.Contains(MenuNaoGostar))
                        ToolbarItems.Remove(MenuNaoGostar);
                }
                // Reset first so that a cleared opinion shows no icon; if both dates were set, the
                // dislike icon wins because it is assigned last.
                imgStatusGostei.Source = String.Empty;
                if (item.MeuStatus.Gostei != null)
                {
                    imgStatusGostei.Source = "like32";
                }
                if (item.MeuStatus.NaoGostei != null)
                {
                    imgStatusGostei.Source = "nolike32";
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfiguraOpniao", ex, false);
            }
        }

        /// <summary>
        /// Loads the first page of comments, asking for 11 from offset 0 so that an eleventh row
        /// shows more exist. Each call replaces the list source with a new ObservableCollection,
        /// which the deletion handler then edits in place.
        /// </summary>
        private async Task CarregarComentarios(Int64 publicacaoId)
        {
            try
            {
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var comentarios = await servico.ListarComentarios(publicacaoId, 0, 11);
                    //Verdadeiro le 1 registro a mais que o pagesize para saber se tem mais comentarios para carregar
                    if (comentarios.Count == 11)
                    {
                        // With 11 rows, the one at index 0 is dropped, ten are shown and the
                        // full-list button appears. It is not hidden here when fewer rows come
                        // back; PopularTela hides it beforehand.
                        comentarios.RemoveAt(0);
                        BtnTodosComentarios.IsVisible = true;
                    }
                    // Each row is a PublicacaoComentarioCell, the sender type whose "Apagar"
                    // messages this page handles.
                    this.ListComentario.ItemTemplate = new DataTemplate(typeof(PublicacaoComentarioCell));
                    this.ListComentario.ItemsSource = new ObservableCollection<PublicacaoComentarioModel>(comentarios);
                    if (comentarios.Count == 0)
                    {
                        PnlLoadComentarios.IsVisible = true;
                        PnlLoadComentarios.Children.Clear();
                        PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemComentarios"));
                    }
                    else
                        PnlLoadComentarios.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarComentarios", ex, false);
            }
        }

        /// <summary>
        /// Shows the attachment photo through the download helper: an http Foto is fetched by its
        /// URL, any other value by name from the Medium repository. A finished download is set on
        /// the image at once on the main thread. Otherwise the spinner runs and a ProgressChanged
        /// handler sets the image when the download reports it has finished. The reload flag limits
        /// the retry after an unreadable file to one.
        /// </summary>
        private void CarregarFoto(PublicacaoMobileModel item, bool reload = false)
        {
            try
            {
                if (item.Anexo == null || String.IsNullOrEmpty(item.Anexo.Foto))
                    return;
                // A full collection in optimized mode is requested before each load, the retry
                // included; optimized mode lets the runtime skip it when it judges it not
                // worthwhile.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
                IDownloadHelper download = DependencyService.Get<IDownloadHelper>();
                if (item.Anexo.Foto.StartsWith("http"))
                    download = download.GetDownload(item.Anexo.Foto);
                else
                    download = download.GetDownload(item.Anexo.Foto, TipoRepositorio.Medium);
                if (download.Status == StatusDownload.Finalizado)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The image is read from the local path of the download's Uri.
                            var fonte = ImageSource.FromFile(download.Uri.AbsolutePath);
                            if (fonte != null)
                            {
                                ProgImage.IsRunning = false;
                                // Video, YouTube and Url attachments get the play icon over the
                                // thumbnail; every other type hides it.
                                ImgPublicacao.Aspect = Aspect.AspectFill;
                                ImgPublicacao.Source = fonte;
                                switch (item.Anexo.TipoAnexo)
                                {
                                    case TipoAnexo.Video:
                                    case TipoAnexo.YouTube:
                                    case TipoAnexo.Url:
                                        ImgPlay.IsVisible = true;
                                        break;
                                    default:
                                        ImgPlay.IsVisible = false;
                                        break;
                                }
                            }
                            else
                            {
                                //Erro de Load de imagem
                                download.DeleteImage(download.FileName);
                                //Se ocorre um segundo, desiste
                                if (reload)
                                    return;
                                // After the bad file is deleted, one more attempt runs with reload
                                // set. If the file fails again, it is deleted and the attempt
                                // stops; if it is no longer finished, it is downloaded again.
                                ProgImage.IsRunning = true;
                                CarregarFoto(item, reload: true);
                            }
                        }
                        catch (Exception eiv)
                        {
                            ErrorHelper.TratarErro(this, "CarregarFoto", eiv, false);
                        }
                    });
                }
                else
                {
                    ProgImage.IsRunning = true;
                    // Only a Progress<DownloadBytesProgress> reporter gets the handler; with any
                    // other reporter the download still starts, but the image is not set when it
                    // ends.
                    var prog = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (prog != null)
                    {
                        // A new handler is attached on each call that finds the download
                        // unfinished. Unlike the finished path, there is no retry: a null source
                        // here only deletes the file.
                        prog.ProgressChanged += (sender, args) =>
                        {
                            try
                            {
                                if (args.IsFinished)
                                {
                                    //update progress UI
                                    var fonte = ImageSource.FromFile(download.Uri.AbsolutePath);
                                    ImgPublicacao.Aspect = Aspect.AspectFill;
                                    if (fonte != null)
                                    {
                                        ProgImage.IsRunning = false;
                                        ImgPublicacao.Aspect = Aspect.AspectFill;
                                        ImgPublicacao.Source = fonte;
                                        switch (item.Anexo.TipoAnexo)
                                        {
                                            case TipoAnexo.Video:
                                            case TipoAnexo.YouTube:
                                            case TipoAnexo.Url:
                                                ImgPlay.IsVisible = true;
                                                break;
                                            default:
                                                ImgPlay.IsVisible = false;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        //Erro de Load de imagem
                                        download.DeleteImage(download.FileName);
                                    }
                                }
                            }
                            catch (Exception eiv)
                            {
                                ErrorHelper.TratarErro(this, "ProgressChanged", eiv, false);
                            }
                        };
                    }
                    //Inicia o Download
                    if (download.Status != StatusDownload.EmAndamento)
                        download.IniciarDownload();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
            }
        }



        #endregion

        /// <summary>
        /// Shows the send control only while the entry holds text, so an empty comment cannot be
        /// tapped to send; the IsVisible check avoids setting it again on each keystroke.
        /// </summary>
        private void TxtComentario_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(TxtComentario.Text))
                BtnComentar.IsVisible = false;
            else
            {
                if (!BtnComentar.IsVisible)
                    BtnComentar.IsVisible = true;
            }
        }
    }
}
