/*
 * Shows one event's details page and keeps it in step with the event service. Once the binding
 * context is set, the page reads the event whose id is in PageItem.Codigo and fills the labels. It
 * then sets up the confirmation header and toolbar and loads at most ten comments. The user can
 * toggle attendance, with an optional guest count, and post comments. Comment cells ask for
 * deletion through MessagingCenter, and pushed comment lists arrive through the IEventoObserver
 * UpdateList overload, which merges them into the ObservableCollection on the main thread. Each
 * operation opens and disposes its own EventoMobileService over App.UnitOfWork, and errors go to
 * ErrorHelper.TratarErro.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Evento;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class EventoViewPage : KeyboardResizingAwareContentPage, IEventoObserver
    {
        public EventoViewPage()
        {
            InitializeComponent();

            try
            {
                // Registers this page with EventoMobileService as an IEventoObserver, so the
                // UpdateList overloads below can be called with pushed data.
                EventoMobileService.RegistrarObservador(this);

                // Posting a comment starts from a tap on BtnComentar, which this recognizer routes
                // to EnviarClicked.
                var tap = new TapGestureRecognizer();
                tap.Tapped += EnviarClicked;
                BtnComentar.GestureRecognizers.Add(tap);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, true);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // This subscription is paired with the Unsubscribe in OnDisappearing, so delete
                // requests from EventoComentarioCell are handled only while the page is showing.
                MessagingCenter.Subscribe<EventoComentarioCell>(this, "Apagar", async (send) =>
                {
                    try
                    {
                        var comentario = send.BindingContext as EventoComentarioModel;
                        if (comentario != null)
                        {
                            var collection = ListComentario.ItemsSource as ObservableCollection<EventoComentarioModel>;
                            if (collection != null)
                            {
                                // The comment leaves the list before RemoverComentario runs, so
                                // the screen changes even if the service call then fails; that
                                // failure only reaches the catch below.
                                collection.Remove(comentario);
                                // If the last comment was removed, the "SemComentarios"
                                // placeholder takes the list's place, matching what
                                // CarregarComentarios shows for an empty event.
                                if (!collection.Any())
                                {
                                    PnlLoadComentarios.IsVisible = true;
                                    PnlLoadComentarios.Children.Clear();
                                    PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemComentarios"));
                                }

                                UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("ComentarioRemovido"), 1000);
                            }

                            // This runs whenever the cell carried a comment, even when ItemsSource
                            // was not an ObservableCollection and nothing was removed on screen.
                            using (var servico = new EventoMobileService(App.UnitOfWork))
                            {
                                await servico.RemoverComentario(comentario);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "Apagar", ex, false);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", ex, false);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                MessagingCenter.Unsubscribe<EventoComentarioCell>(this, "Apagar");

                // Asks for a collection of every generation; in Optimized mode the runtime may
                // decide not to collect at all.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnDisappearing", ex, false);
            }
            finally
            {
                base.OnDisappearing();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var pageItem = base.BindingContext as PageItem;
            if (pageItem != null)
            {
                // Loading starts here rather than in the constructor because the event id only
                // exists once a PageItem is bound. ConfirmarClicked and EnviarClicked read the
                // same Codigo again later.
                PopularTela(Convert.ToInt64(pageItem.Codigo));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        private void TotalClicked(object sender, EventArgs e)
        {
            try
            {
                var page = new EventoConfirmadosViewPage();
                page.BindingContext = base.BindingContext;
                // The pushed page gets the same PageItem as its binding context, so it works on
                // the same event id. The push is not awaited, so a failure inside the returned
                // task does not reach this catch.
                Navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TotalClicked", ex, false);
            }
        }

        private void TotalComentarioClicked(object sender, EventArgs e)
        {
            try
            {
                var page = new EventoComentarioViewPage();
                page.BindingContext = base.BindingContext;
                Navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TotalComentarioClicked", ex, false);
            }
        }

        private async void ConfirmarClicked(object sender, EventArgs e)
        {
            try
            {
                var pageItem = base.BindingContext as PageItem;
                var codigo = Convert.ToInt64(pageItem.Codigo);
                using (var servico = new EventoMobileService(App.UnitOfWork))
                {
                    // The event is read again from the service on each tap, so the toggle starts
                    // from the stored state and not from what the labels show.
                    var evento = servico.ObterEvento(codigo);
                    // Every toggle marks the user's status as not synchronised before
                    // AtualizarStatus stores it.
                    evento.MeuStatus.Sincronizado = false;

                    // Undoing a confirmation lowers the count by one, for example from 3 to 2. It
                    // also resets the guest count to 0 and marks the status as Apagado.
                    if (evento.Confirmado)
                    {
                        evento.TotalConfirmados -= 1;
                        evento.Confirmado = false;
                        evento.MeuStatus.Convidados = 0;
                        evento.MeuStatus.Apagado = true;
                    }
                    else
                    {
                        if (evento.PermiteConvidados)
                        {
                            var config = new PromptConfig
                            {
                                Placeholder = FormatHelper.GetString("DigiteQuantidadeOuDeixeEmBranco"),
                                InputType = InputType.Number,
                                IsCancellable = false,
                                Title = FormatHelper.GetString("QuantosConvidados")
                            };

                            // The prompt cannot be cancelled. An empty answer stores null guests.
                            // Text that Convert.ToInt32 rejects, such as "abc", is ignored by the
                            // empty catch and leaves Convidados as it was.
                            var result = await UserDialogs.Instance.PromptAsync(config);
                            if (result.Ok)
                            {
                                if (string.IsNullOrEmpty(result.Text))
                                {
                                    evento.MeuStatus.Convidados = null;
                                }
                                else
                                {
                                    try
                                    {
                                        evento.MeuStatus.Convidados = Convert.ToInt32(result.Text);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }

                        // Confirming raises TotalConfirmados by one whether or not guests were
                        // entered. The event's TotalConvidados is not changed here.
                        evento.TotalConfirmados += 1;
                        evento.Confirmado = true;
                        evento.MeuStatus.Apagado = false;
                    }

                    servico.AtualizarStatus(evento);
                    // Redraws the header and the confirm icon from the changed event, without
                    // reloading it.
                    ConfiguraOpniao(evento);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfirmarClicked", ex, false);
            }
        }

        private async void PopularTela(long id)
        {
            try
            {
                using (var servico = new EventoMobileService(App.UnitOfWork))
                {
                    var evento = servico.ObterEvento(id);
                    // The stored date is converted to local time before it is split. Day 5 becomes
                    // "05", and the month becomes its abbreviation in upper case under the current
                    // culture.
                    var data = FormatHelper.GetLocalDate(evento.Data);

                    LblDia.Text = data.Day.ToString("00");
                    LblMes.Text = data.ToString("MMM").ToUpper();
                    LblTitulo.Text = evento.Nome;
                    LblHora.Text = data.ToString("HH:mm");
                    LblLocal.Text = evento.Local;
                    LblCidade.Text = evento.Cidade;
                    LblDescricao.Text = evento.Descricao;

                    ConfiguraOpniao(evento);
                    // CarregarComentarios opens its own service instance while this one is still
                    // inside its using block.
                    await CarregarComentarios(evento.Id);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }

        private void ConfiguraOpniao(EventoMobileModel item)
        {
            try
            {
                // Plural text is used when more than one person confirmed, or when exactly one did
                // and brought guests; the number shown then includes the guests. For example, 1
                // confirmed with 2 guests gives 3, and 4 confirmed with null guests gives 4. A
                // single confirmation with no guests uses the singular text with 1.
                if (item.TotalConfirmados > 0)
                {
                    PnlCabecalho.IsVisible = true;

                    if ((item.TotalConfirmados > 1) || ((item.TotalConfirmados == 1) && ((item.TotalConvidados ?? 0) > 0)))
                    {
                        BtnTotal.Text = string.Format(FormatHelper.GetString("N_PessoasConfirmaram"), item.TotalConfirmados + (item.TotalConvidados ?? 0));
                    }
                    else if (item.TotalConfirmados == 1)
                    {
                        BtnTotal.Text = string.Format(FormatHelper.GetString("N_PessoaConfirmou"), item.TotalConfirmados);
                    }
                }
                else
                {
                    PnlCabecalho.IsVisible = false;
                    BtnTotal.Text = string.Empty;
                }

                // The Contains check stops MenuConfirmar from being added twice when this runs
                // again after each toggle.
                if (item.PermiteConfirmacao)
                {
                    if (!ToolbarItems.Contains(MenuConfirmar))
                    {
                        ToolbarItems.Add(MenuConfirmar);
                    }

                    MenuConfirmar.Icon = "confirmed";
                    BtnConfirmar.Source = item.Confirmado ? "confirmed32" : "notconfirmed32";
                }
                else
                {
                    // When confirmation is not allowed, the header is hidden even if there are
                    // confirmations. This overrides the visibility set above.
                    PnlCabecalho.IsVisible = false;
                    ToolbarItems.Remove(MenuConfirmar);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfiguraOpniao", ex, false);
            }
        }

        private async Task CarregarComentarios(long eventoId)
        {
            try
            {
                BtnTodosComentarios.IsVisible = false;

                using (var servico = new EventoMobileService(App.UnitOfWork))
                {
                    // Asks for 11 comments from offset 0. Getting exactly 11 back means there are
                    // more than ten, so the first one is dropped to show ten and the button that
                    // opens the full list is shown.
                    var dadosTela = await servico.ListarComentarios(eventoId, 0, 11);
                    if (dadosTela.Any())
                    {
                        if (dadosTela.Count == 11)
                        {
                            dadosTela.RemoveAt(0);
                            BtnTodosComentarios.IsVisible = true;
                        }

                        // A new ObservableCollection replaces ItemsSource, so the "Apagar" handler
                        // and UpdateList can edit the list in place.
                        ListComentario.ItemTemplate = new DataTemplate(typeof(EventoComentarioCell));
                        ListComentario.ItemsSource = new ObservableCollection<EventoComentarioModel>(dadosTela);

                        PnlLoadComentarios.IsVisible = false;
                        PnlLoadComentarios.Children.Clear();
                    }
                    else
                    {
                        // With no comments, the connection status picks the placeholder. Without
                        // internet or without a server, PnlComentarios is hidden. Otherwise
                        // "SemComentarios" is shown and PnlComentarios stays visible.
                        var status = await App.UnitOfWork.GetConexaoStatus();

                        PnlLoadComentarios.IsVisible = true;
                        PnlLoadComentarios.Children.Clear();

                        if (!status.Internet)
                        {
                            PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemInternet"));
                            PnlComentarios.IsVisible = false;
                        }
                        else if (!status.Servidor)
                        {
                            PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemServidor"));
                            PnlComentarios.IsVisible = false;
                        }
                        else
                        {
                            PnlLoadComentarios.Children.Add(new WeldeliaHeaderEmpty("SemComentarios"));
                            PnlComentarios.IsVisible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarComentarios", ex, false);
            }
        }

        private void TxtComentario_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The send button shows only while the box holds text. The else-if sets IsVisible
                // only when it is actually changing.
                if (string.IsNullOrEmpty(TxtComentario.Text))
                {
                    BtnComentar.IsVisible = false;
                }
                else if (!BtnComentar.IsVisible)
                {
                    BtnComentar.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TxtComentario_OnTextChanged", ex, false);
            }
        }

        private async void EnviarClicked(object sender, EventArgs e)
        {
            try
            {
                var pageItem = base.BindingContext as PageItem;
                var codigo = Convert.ToInt64(pageItem.Codigo);

                // The text is saved before the box is cleared, because clearing it also hides
                // BtnComentar through TxtComentario_OnTextChanged.
                var compartilharComentario = TxtComentario.Text;
                TxtComentario.Text = string.Empty;

                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Enviando"));
                using (var servico = new EventoMobileService(App.UnitOfWork))
                {
                    var result = await servico.EnviarComentario(codigo, compartilharComentario);
                    if (result)
                    {
                        // After a successful send the comment list is loaded again from the
                        // service, not added to locally. The view then scrolls to the last item in
                        // that list.
                        await CarregarComentarios(codigo);

                        var lastItem = ListComentario.ItemsSource.Cast<EventoComentarioModel>().LastOrDefault();
                        ListComentario.ScrollTo(lastItem, ScrollToPosition.End, true);
                    }
                }
                // Reached only on the normal path; if an exception is thrown, the catch hides the
                // loading dialog.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "EnviarClicked", ex, false);
            }
        }

        /// <summary>
        /// These overloads are required by IEventoObserver. On this page only the comment-list
        /// overload changes the screen; pushed events and participant lists are ignored.
        /// </summary>
        public void UpdateItem(EventoMobileModel item)
        {
        }

        public void UpdateList(IList<EventoMobileModel> lista)
        {
        }

        public void UpdateList(IList<EventoComentarioModel> lista)
        {
            try
            {
                // An empty push returns at once, so nothing is posted to the main thread.
                if (!lista.Any())
                {
                    return;
                }

                // The collection is bound to ListComentario, so it is only changed inside this
                // main-thread callback.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var collection = ListComentario.ItemsSource as ObservableCollection<EventoComentarioModel>;
                        // A null or empty source is swapped for a fresh collection before the
                        // merge.
                        if ((collection == null) || (collection.Count == 0))
                        {
                            ListComentario.ItemsSource = new ObservableCollection<EventoComentarioModel>();
                            collection = ListComentario.ItemsSource as ObservableCollection<EventoComentarioModel>;
                        }

                        // iOS list animation is switched off through App.WeldeliaService before
                        // this batch of inserts and removals.
                        App.WeldeliaService.EnabledAnimationIOS(false);
                        foreach (var item in lista)
                        {
                            // Comments are matched by Id. A known comment is replaced at the same
                            // index, or removed if Apagado; a new one is appended unless Apagado.
                            // For example, ids [7, 9] with a push of [9 Apagado, 12] give [7, 12].
                            var itemOld = collection.FirstOrDefault(n => n.Id == item.Id);
                            if (itemOld != null)
                            {
                                var indice = collection.IndexOf(itemOld);

                                collection.RemoveAt(indice);
                                if (!item.Apagado)
                                {
                                    collection.Insert(indice, item);
                                }
                            }
                            else
                            {
                                if (!item.Apagado)
                                {
                                    collection.Add(item);
                                }
                            }
                        }
                        // The merged items are passed to Sort ordered by DataAtualizacao, oldest
                        // first, so that appended comments take their place by update time.
                        if (collection.Count > 0)
                        {
                            collection.Sort(collection.OrderBy(p => p.DataAtualizacao).ToList());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "UpdateList", ex, false);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateList", ex, false);
            }
        }

        public void UpdateList(IList<EventoUsuarioModel> lista)
        {
        }
    }
}
