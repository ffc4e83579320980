/*
 * Searches the cities of one state as the user types and shows them in a paged list. Each text
 * change stops and restarts a 500 ms WeldeliaTimer whose callback, ElapsedTime, queries
 * ConfiguracaoMobileService.ListarCidades and rebuilds the ListView. Each request asks for one row
 * more than it shows, and a full reply adds a "more results" footer. When the last row appears
 * while that footer is present, BuscarMais appends the next chunk. Picking a city sends it through
 * MessagingCenter and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Views.Base;
using Weldelia.Models.Configuracao;
using Weldelia.Mobile.Views.ViewContent;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class BuscarCidades : ContentPage
    {
        /// <summary>
        /// Rows requested per query; at most 20 are shown. For example, 21 rows back means the last
        /// is dropped, 20 are shown and a footer is added, while 15 rows back are all shown with no
        /// footer.
        /// </summary>
        private const int TamanhoPagina = 21;

        protected WeldeliaTimer Timer { get; set; }
        public long EstadoID { get; set; }    
        protected WeldeliaHeaderLoad Load { get; set; }
        protected ListView List { get; set; }
        /// <summary>
        /// Set in the ItemAppearing handler just before BuscarMais and cleared in BuscarMais's
        /// finally, so no second fetch starts while one is pending.
        /// </summary>
        private bool buscandoMais;

        public BuscarCidades(long estadoID = 0)
        {
            InitializeComponent();

            try
            {
                EstadoID = estadoID;

                this.Timer = new WeldeliaTimer(TimeSpan.FromMilliseconds(500), ElapsedTime);
                // Cancelling the search box pops this page.
                this.TxtPesquisa.OnCancel = new Command(Cancelar);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A new header instance on each appearance no longer equals the list's header, so the
            // next keystroke rebuilds the list.
            this.Load = new WeldeliaHeaderLoad();

            this.TxtPesquisa.Focus();
        }

        private async void search_TextChange(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.Timer.Stop();

                // Rebuilds only when the list is not already showing the current loading header.
                // Consecutive keystrokes keep the same loading list, while a list showing results
                // or the empty header is replaced.
                if (this.List == null || this.List.Header == null || this.List.Header != this.Load)
                {
                    this.CriarListView();
                    this.List.Header = this.Load;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "search_TextChange", ex);
            }
            finally
            {
                // Runs in finally so the search timer restarts even if rebuilding the list throws.
                this.Timer.Start();
            }
        }

        private void SelectedItem(CidadeModel item)
        {
            try
            {
                // Rows with a negative Id are ignored: nothing is sent and the page stays open.
                if (item.Id < 0)
                    return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Receivers must subscribe to this exact key, spelling included, with a
                        // CidadeModel argument.
                        MessagingCenter.Send(this, "CidadeSelecioanda", item);

                        await this.Navigation.PopAsync(true);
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

        private void ElapsedTime()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Empty text clears the list to a blank one without calling the service.
                    if (String.IsNullOrEmpty(this.TxtPesquisa.Text))
                    {
                        this.CriarListView();

                        return;
                    }

                    using (var servico = new ConfiguracaoMobileService(App.UnitOfWork))
                    {
                        var texto = this.TxtPesquisa.Text;
                        // Offset 0: the first chunk of a new search.
                        var listaCidadesFormatada = await servico.ListarCidades(this.EstadoID, texto, 0, TamanhoPagina);

                        // A response for text that is no longer in the search box is discarded.
                        if (texto != this.TxtPesquisa.Text)
                            return;

                        if (!listaCidadesFormatada.Any())
                        {
                            this.CriarListView();

                            this.List.Header = new WeldeliaHeaderEmpty("SemResultadoPesquisa");

                            return;
                        }

                        // Replacing the list drops the loading header and any old footer before
                        // the new results are set.
                        this.CriarListView();

                        if (listaCidadesFormatada.Count == TamanhoPagina)
                        {
                            listaCidadesFormatada.Remove(listaCidadesFormatada.Last());
                            this.List.Footer = new WeldeliaFooterMaisResultados(null);
                        }

                        this.List.ItemsSource = new ObservableCollection<CidadeModel>(listaCidadesFormatada);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "ElapsedTime", ex);
                }
            });
        }

        private void BuscarMais()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Waits two seconds before querying. buscandoMais stays true meanwhile, so
                    // repeated ItemAppearing events cannot queue extra fetches.
                    await Task.Delay(2000);

                    using (var servico = new ConfiguracaoMobileService(App.UnitOfWork))
                    {
                        // A list without an ObservableCollection, such as the blank list shown for
                        // empty text, fetches nothing.
                        var adapter = this.List.ItemsSource as ObservableCollection<CidadeModel>;

                        if (adapter == null)
                            return;

                        // The offset is the number of rows already shown. For example, with 20
                        // shown it skips 20 and asks for 21 more, using whatever text is in the
                        // box now.
                        var novasCidades = await servico.ListarCidades(this.EstadoID, this.TxtPesquisa.Text, adapter.Count, TamanhoPagina);

                        if (!novasCidades.Any())
                        {
                            this.List.Footer = null;

                            return;
                        }

                        // This follows the first-page rule. A full chunk keeps the footer and
                        // drops its extra row, and a shorter chunk removes the footer, which stops
                        // further loading.
                        if (novasCidades.Count == TamanhoPagina)
                            novasCidades.Remove(novasCidades.Last());
                        else
                            this.List.Footer = null;

                        foreach (var cidade in novasCidades)
                            adapter.Add(cidade);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "ElapsedTime", ex);
                }
                finally
                {
                    this.buscandoMais = false;
                }
            });
        }

        private void Cancelar()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await this.Navigation.PopAsync(true);
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "Cancelar", ex);
                }
            });
        }

        private void CriarListView()
        {
            List = null;

            // Each call throws away the previous list with its items, header and footer, and puts
            // a fresh one alone in PnlLista.
            this.List = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                RowHeight = 43,
                SeparatorVisibility = SeparatorVisibility.None,
            };

            PnlLista.Children.Clear();
            PnlLista.Children.Add(this.List);

            this.List.RefreshCommand = new Command(Atualizar);
            this.List.ItemTemplate = new DataTemplate(typeof(CidadeCell));
            this.List.ItemSelected += (sender, args) =>
            {
                var item = args.SelectedItem as CidadeModel;

                if (item != null)
                    SelectedItem(item);

                // Clearing the selection lets a tap on the same row fire ItemSelected again.
                this.List.SelectedItem = null;
            };
            this.List.ItemAppearing += (sender, e) =>
            {
                var itens = this.List.ItemsSource as ObservableCollection<CidadeModel>;

                // Loads more only when the appearing row is the last one, a footer says more
                // exist, and no fetch is running.
                if (e.Item != null && e.Item == itens[itens.Count() - 1] && this.List.Footer != null && !this.buscandoMais)
                {
                    this.buscandoMais = true;
                    BuscarMais();
                }
            };
        }

        private void Atualizar()
        {
            // ElapsedTime only posts work to the main thread and returns, so the refresh spinner
            // is cleared before the new search finishes.
            ElapsedTime();

            if (this.List != null)
                this.List.IsRefreshing = false;
        }
    }
}
