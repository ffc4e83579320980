/*
 * Lets the user choose a destination for forwarding a message from a searchable, grouped list.
 * Each text change stops and restarts a two-second timer whose callback, ElapsedTime, runs
 * Pesquisar. Pesquisar rebuilds the ListView through CriarListView and fills an
 * ObservableCollection with groups for matching favourites, recent conversations and a first page
 * of users. When that page is full, a footer appears, and the appearance of the last row of the
 * last group calls BuscarMais to append the next page. Picking a row finds or creates the
 * conversation, sends the stored message, closes this modal and opens the conversation page.
 */
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Models;
using Weldelia.Models.Base;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class EncaminharViewPage : ContentPage
    {
        /// <summary>
        /// Built with a two-second interval and ElapsedTime as its callback. ElapsedTime stops it
        /// before searching, so each start leads to at most one search.
        /// </summary>
        protected WeldeliaTimer Timer { get; set; }
        public ObservableCollection<Grouping<string, UsuarioMobileModel>> Items { get; set; }
        /// <summary>
        /// Loading header. search_TextChange compares the current list's header against this
        /// instance to tell whether the list still shows the loading state.
        /// </summary>
        protected WeldeliaHeaderLoad Load { get; set; }
        /// <summary>
        /// Replaced by every CriarListView call. Handlers and the footer belong to whichever
        /// instance is current.
        /// </summary>
        protected ListView List { get; set; }
        /// <summary>
        /// Message whose text and attachment id are sent to the chosen conversation.
        /// </summary>
        private MensagemMobileModel Mensagem { get; set; }
        /// <summary>
        /// Guard set and cleared on the main thread so overlapping ItemAppearing events start only
        /// one BuscarMais load at a time.
        /// </summary>
        private bool BuscandoMais { get; set; }

        public EncaminharViewPage(MensagemMobileModel msg)
        {
            InitializeComponent();
            Mensagem = msg;

            try
            {
                Timer = new WeldeliaTimer(TimeSpan.FromSeconds(2), ElapsedTime);

                TxtPesquisa.OnCancel = new Command(() =>
                {
                    TxtPesquisa.Text = string.Empty;
                });

                // Building the list and starting the timer are queued onto the main thread because
                // they touch UI controls.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Load = new WeldeliaHeaderLoad();
                        CriarListView();
                        List.Header = Load;
                        TxtPesquisa.Text = string.Empty;
                        Timer.Start();
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "Load", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void search_TextChange(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Stopping here and restarting in finally pushes the next timer-driven search back
                // on every keystroke, so a search runs only after typing pauses.
                Timer.Stop();

                // Once Pesquisar has run, the current list has no header or a different header. A
                // fresh list with the loading header is then shown while the new search waits.
                if (List == null || List.Header == null || List.Header != Load)
                {
                    CriarListView();
                    List.Header = Load;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "search_TextChange", ex);
            }
            finally
            {
                Timer.Start();
            }
        }

        private void SelectedItem(UsuarioMobileModel item)
        {
            try
            {
                // Rows with a negative Id are not treated as destinations, so the tap is ignored.
                if (item.Id < 0)
                    return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Chooses the conversation type by comparing Localizacao with the
                        // localized type labels. Rows without a matching label, such as favourites
                        // whose Localizacao is never set, fall back to Individual.
                        var tipo = item.Localizacao == FormatHelper.GetString(TipoConversa.Individual.ToString()) ? TipoConversa.Individual : item.Localizacao == FormatHelper.GetString(TipoConversa.Grupo.ToString()) ? TipoConversa.Grupo : TipoConversa.Individual;

                        using (var servico = new MensagemMobileService(App.UnitOfWork))
                        {
                            // Obtém a conversa com base no tipo e no ID do item
                            var conversa = servico.ObterConversa(tipo, item.Id);
                            // No existing conversation means one is created first, so the later
                            // Init call receives a real conversation.
                            if (conversa == null)
                            {
                                //Cria uma nova conversa
                                conversa = await servico.CriarConversa(item);
                            }

                            //Envia a mensagem
                            await servico.EnviarMensagem(tipo, item.Id, Mensagem.Texto, Mensagem.AnexoId);

                            // Animação de fechar e abrir a página redireciona para página de conversa
                            await Navigation.PopModalAsync(true);
                            // Runs only after this modal is popped, so the conversation page
                            // replaces the forwarding page instead of stacking on top of it.
                            App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>(true)
                                .PushModalPage(true)
                                .SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa));
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "SelectedItem", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ListItemSelected", ex);
            }
        }

        private async void Pesquisar()
        {
            try
            {
                // A fresh collection on every search. Earlier groups are discarded, not merged.
                Items = new ObservableCollection<Grouping<string, UsuarioMobileModel>>();

                using (var servico = new FavoritoMobileService(App.UnitOfWork))
                {
                    var favoritos = await servico.Listar();

                    if (favoritos.Any())
                    {
                        IList<UsuarioMobileModel> favoritosAdapter = new List<UsuarioMobileModel>();
                        // Case-insensitive substring match of the favourite's name against the
                        // trimmed search text. An empty search text matches every name.
                        foreach (var item in favoritos.Where(p => p.Nome.ToLower().Contains(TxtPesquisa.Text?.ToLower().Trim())))
                        {
                            // Looks up the individual conversation with the favourite only to copy
                            // its online status and update date. Without one, an empty model
                            // supplies default values.
                            var msg = new MensagemMobileService(App.UnitOfWork).ObterConversa(TipoConversa.Individual, item.UsuarioFavoritoId) ?? new ConversaMobileModel();
                            favoritosAdapter.Add(new UsuarioMobileModel { Id = item.UsuarioFavoritoId, Nome = item.Nome, Foto = item.Foto, FotoMobile = item.Foto, OnLine = msg.OnLine, DataAtualizacao = msg.DataAtualizacao });
                        }

                        if (favoritosAdapter.Any())
                            Items.Add(new Grouping<string, UsuarioMobileModel>(FormatHelper.GetString("Favoritos"), favoritosAdapter));
                    }
                }

                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    var conversas = await servico.ListarConversas(true);
                    conversas.AddRange(await servico.ListarConversasGrupo(true));
                    if (conversas.Any())
                    {
                        // Sorts by last message date, then by update date, newest first.
                        // Conversations without a last message sort after dated ones. Only the top
                        // ten are kept before the title filter, so the search only covers those
                        // ten.
                        conversas = conversas.OrderByDescending(p => p.UltimaMensagem?.DataCriacao).ThenByDescending(p => p.DataAtualizacao).Take(10).ToList();

                        IList<UsuarioMobileModel> conversasAdapter = new List<UsuarioMobileModel>();
                        foreach (var item in conversas.Where(p => p.Titulo.ToLower().Contains(TxtPesquisa.Text?.ToLower().Trim())))
                        {
                            conversasAdapter.Add(new UsuarioMobileModel { Id = item.Id, Nome = item.Titulo, Foto = item.Foto, FotoMobile = item.Foto, Mensagem = item.UltimaMensagemTexto, Localizacao = FormatHelper.GetString(item.Tipo.ToString()), OnLine = item.OnLine, DataAtualizacao = item.DataAtualizacao });
                        }

                        if (conversasAdapter.Any())
                            Items.Add(new Grouping<string, UsuarioMobileModel>(FormatHelper.GetString("ConversasRecentes"), conversasAdapter));
                    }
                }

                // The new list is bound before the users request. The users group is added to the
                // same observable collection afterwards and still appears.
                CriarListView();
                List.ItemsSource = Items;

                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    var listConfig = new ListConfigModel<UsuarioMobileModel>();

                    if (!string.IsNullOrEmpty(TxtPesquisa.Text))
                    {
                        listConfig.Keyword = TxtPesquisa.Text.Trim();
                    }

                    listConfig.FirstRecord = 0;
                    // Asks for one record more than is shown, to detect whether another page
                    // exists. Example: 21 results means 20 are displayed plus a footer; 14 results
                    // means all 14 are shown with no footer.
                    listConfig.RecordsPerPage = 21;

                    var result = await servico.ListarUsuarios(listConfig);

                    try
                    {
                        if (result.Count == 21)
                        {
                            result.Remove(result.Last());

                            List.Footer = new WeldeliaFooterMaisResultados(null);
                        }

                        if (result.Any())
                            Items.Add(new Grouping<string, UsuarioMobileModel>(FormatHelper.GetString("UsuariosProximos"), result));

                        // No favourites, conversations or users matched. A new list with an
                        // empty-result header replaces the bound one.
                        if (!Items.Any())
                        {
                            CriarListView();
                            List.Header = new WeldeliaHeaderEmpty("SemResultadoPesquisa");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "ElapsedTime", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Pesquisar", ex);
            }
        }

        private void ElapsedTime()
        {
            Timer.Stop();

            Pesquisar();
        }

        /// <summary>
        /// Appends the next users page to the last group. It waits a second first, then asks for 21
        /// records starting at that group's current count. Example: 20 users shown gives
        /// FirstRecord 20; a reply of 7 removes the footer and appends all 7, leaving 27.
        /// </summary>
        private void BuscarMais()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (BuscandoMais)
                    return;
                BuscandoMais = true;
                try
                {
                    //Aguarda agumas milessegundos para encostar no final
                    await Task.Delay(1000);

                    using (var servico = new UsuarioMobileService(App.UnitOfWork))
                    {
                        var adapter = List.ItemsSource as ObservableCollection<Grouping<string, UsuarioMobileModel>>;
                        if (adapter == null)
                        {
                            return;
                        }

                        var listConfig = new ListConfigModel<UsuarioMobileModel>();

                        if (!string.IsNullOrEmpty(TxtPesquisa.Text))
                        {
                            listConfig.Keyword = TxtPesquisa.Text.Trim();
                        }

                        // Offset comes from the size of the last group, which holds the users when
                        // that group exists.
                        listConfig.FirstRecord = adapter.LastOrDefault()?.Count() ?? 0;
                        listConfig.RecordsPerPage = 21;

                        var result = await servico.ListarUsuarios(listConfig);

                        // An empty page means nothing more to load, so the footer is removed,
                        // which also stops further ItemAppearing triggers.
                        if (!result.Any())
                        {
                            List.Footer = null;
                            return;
                        }

                        // A full reply keeps the footer and drops the extra probe record. A
                        // shorter reply is the final page.
                        if (result.Count == 21)
                        {
                            result.Remove(result.Last());
                        }
                        else
                        {
                            List.Footer = null;
                        }
                        
                        foreach (var item in result)
                        {
                            adapter.LastOrDefault()?.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "BuscarMais", ex);
                }
                finally
                {
                    BuscandoMais = false;
                }
            });
        }

        /// <summary>
        /// Replaces the whole ListView inside PnlLista instead of reusing it. Header, footer and
        /// ItemsSource must be set again on the new instance after each call.
        /// </summary>
        private void CriarListView()
        {
            List = null;
            List = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("Key"),
                GroupHeaderTemplate = new DataTemplate(typeof(HeaderGroupCell)),
                SeparatorVisibility = SeparatorVisibility.None,
            };
            PnlLista.Children.Clear();
            PnlLista.Children.Add(List);

            List.RefreshCommand = new Command(Atualizar);
            List.ItemTemplate = new DataTemplate(typeof(UsuarioCell));
            List.ItemSelected += (sender, args) =>
            {
                if (args.SelectedItem is UsuarioMobileModel item)
                {
                    SelectedItem(item);
                }
                // Clearing the selection lets the same row be tapped again. The null selection
                // this raises fails the type check and does nothing.
                List.SelectedItem = null;
            };
            List.ItemAppearing += (sender, e) =>
            {
                // Paging only runs while a "more results" footer is present.
                if (List.Footer == null)
                    return;

                var adapter = List.ItemsSource as ObservableCollection<Grouping<string, UsuarioMobileModel>>;

                // Fires only when the row appearing is the final item of the final group, that is,
                // when the list is scrolled to the end.
                if (e.Item != null && e.Item == (adapter?[adapter.Count - 1]?.LastOrDefault()))
                {
                    BuscarMais();
                }
            };
        }

        /// <summary>
        /// Pull-to-refresh reruns the same search as the timer. Pesquisar is async void, so the
        /// spinner is cleared as soon as its first await is reached, not when results arrive.
        /// </summary>
        private void Atualizar()
        {
            ElapsedTime();

            if (List != null)
            {
                List.IsRefreshing = false;
            }
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }
    }
}
