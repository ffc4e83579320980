/*
 * Shows the event list and keeps it in step with event data by acting as an IEventoObserver. The
 * constructor starts a sync in the background. OnAppearing subscribes the page and fills the list,
 * and OnDisappearing unsubscribes it. PopulaTela builds the list on the first pass and on later
 * passes merges only new or changed events. UpdateItem and UpdateList apply pushed changes on the
 * UI thread and keep the rows ordered by Data. All of these share the List property, which
 * CriarListView replaces together with the page Content.
 */
using System;
using System.Linq;
using Weldelia.Mobile.Helpers;
using Xamarin.Forms;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models.Evento;
using Weldelia.Mobile.Views.Base;
using System.Threading.Tasks;
using Weldelia.Mobile.Library;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class Eventos : ContentPage, IEventoObserver
    {
        /// <summary>
        /// Null until the first PopulaTela pass. Each CriarListView call swaps in a new instance
        /// instead of reusing the old one, so an older reference points at a list that is no longer
        /// shown.
        /// </summary>
        protected ListView List { get; set; }

        public Eventos()
        {
            InitializeComponent();

            try
            {
                Icon = "menu_eventos";
                Title = FormatHelper.GetString("Eventos");

                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetBackButtonTitle(this, string.Empty);

                // Atualizar is not awaited, so the constructor returns without waiting for the
                // sync to finish.
                Task.Factory.StartNew(() =>
                   {
                       Atualizar();
                   });
            }
            catch (Exception ex)
            {
                this.TratarErro("Load", ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Registering before PopulaTela means the page is subscribed while the listing
                // loads. RemoverObservador in OnDisappearing undoes this, pairing each appearance
                // with one removal.
                EventoMobileService.RegistrarObservador(this);
                PopulaTela();
            }
            catch (Exception ex)
            {
                this.TratarErro("OnAppearing", ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                EventoMobileService.RemoverObservador(this);
                // Forces a blocking collection of every generation each time the page leaves the
                // screen.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (Exception ex)
            {
                this.TratarErro("OnDisappearing", ex);
            }
            finally
            {
                base.OnDisappearing();
            }
        }

        /// <summary>
        /// Reloads the event by Id instead of using the tapped row, and opens the detail page only
        /// when the service returns it. The detail page receives only the Id, through a PageItem
        /// binding context. Exceptions are caught here because an async void method has no caller
        /// to receive them.
        /// </summary>
        private async void SelectedItem(EventoMobileModel item)
        {
            try
            {
                using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                {
                    EventoMobileModel result = servico.ObterEvento(item.Id);
                    if (result != null)
                    {
                        EventoViewPage viewPage = new EventoViewPage();
                        viewPage.BindingContext = new PageItem() { Codigo = result.Id };

                        await Navigation.PushAsync(viewPage);
                    }
                }
            }
            catch (Exception ex)
            {
                this.TratarErro("SelectedItem", ex);
            }
        }

        private void PopulaTela()
        {
            // Everything is posted to the UI thread because it replaces List and Content.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // First pass: show a loading header, then fill from the service.
                    if (List == null)
                    {
                        CriarListView();
                        List.Header = new WeldeliaHeaderLoad();

                        // É necessario, segura import a exibiçao da tela de loading na listview
                        await Task.Delay(100);

                        using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                        {
                            List<EventoMobileModel> lista = await servico.Listar(false);

                            // A non-empty result drops the loading header. An empty result shows a
                            // fresh list with the empty-state header and leaves ItemsSource unset.
                            if (lista.Any())
                                List.Header = null;
                            else
                            {
                                CriarListView();
                                List.Header = new WeldeliaHeaderEmpty("SemEventos");
                                return;
                            }

                            List.ItemsSource = new ObservableCollection<EventoMobileModel>(lista);
                        }
                    }
                    else
                    {
                        // Later passes: dados is null when ItemsSource is not an
                        // ObservableCollection, for example after the empty-state path above.
                        ObservableCollection<EventoMobileModel> dados = List.ItemsSource as ObservableCollection<EventoMobileModel>;

                        List<EventoMobileModel> lstUpdate = new List<EventoMobileModel>();
                        using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                        {
                            List<EventoMobileModel> lstAux = await servico.Listar(false);

                            // An empty result leaves the current rows as they are.
                            if (lstAux.Count == 0)
                                return;

                            if (dados == null)
                                lstUpdate = lstAux;
                            else
                            {
                                // Example: rows 1 and 2 are shown, and the service returns 1 with
                                // the same DataAtualizacao, 2 with a new one, and 3. lstUpdate
                                // then holds 2 and 3. Rows missing from the service result are not
                                // removed here.
                                foreach (var item in lstAux)
                                {
                                    var itemAux = dados.FirstOrDefault(x => x.Id == item.Id);
                                    if (itemAux == null || itemAux.DataAtualizacao != item.DataAtualizacao)
                                        lstUpdate.Add(item);
                                }
                            }

                            if (lstUpdate.Count > 0)
                                UpdateList(lstUpdate);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.TratarErro("PopulaTela", ex);
                }
            });
        }

        /// <summary>
        /// Used by the constructor and by pull-to-refresh. The finally block stops the refresh
        /// spinner even when Sincronizar throws.
        /// </summary>
        protected async void Atualizar()
        {
            try
            {
                using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                {
                    await servico.Sincronizar(true);
                }
            }
            catch (Exception ex)
            {
                this.TratarErro("Atualizar", ex);
            }
            finally
            {
                if (List != null)
                    List.IsRefreshing = false;
            }
        }

        #region Implementação da interface

        /// <summary>
        /// Replaces the page Content with a new list, discarding the old rows and header.
        /// Pull-to-refresh runs Atualizar, and each row uses EventoCell.
        /// </summary>
        private void CriarListView()
        {
            List = null;
            List = new ListView
            {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            List.VerticalOptions = LayoutOptions.Fill;
            Content = List;

            List.RefreshCommand = new Command(Atualizar);
            List.ItemTemplate = new DataTemplate(typeof(ViewContent.EventoCell));

            List.ItemSelected += (sender, args) =>
            {
                EventoMobileModel item = args.SelectedItem as EventoMobileModel;
                if (item != null)
                    SelectedItem(item);

                // Clearing the selection lets the same row be tapped again. This raises
                // ItemSelected once more with null, which the null check skips.
                List.SelectedItem = null;
            };
        }

        #region Validacao Interface

        /// <summary>
        /// Observer callback for a single event. The work is posted to the UI thread so the
        /// collection is only changed there.
        /// </summary>
        public void UpdateItem(EventoMobileModel item)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ObservableCollection<EventoMobileModel> dados = List.ItemsSource as ObservableCollection<EventoMobileModel>;

                        // A missing or empty collection is replaced by a fresh list with an empty
                        // ObservableCollection, which also clears any empty-state header.
                        if (dados == null || dados.Count == 0)
                        {
                            CriarListView();

                            List.ItemsSource = new ObservableCollection<EventoMobileModel>();
                            dados = List.ItemsSource as ObservableCollection<EventoMobileModel>;
                        }

                        var dadoItem = dados.FirstOrDefault(n => n.Id == item.Id);
                        if (dadoItem != null)
                        {
                            // A known Id is replaced at the same index. When Apagado is set, it is
                            // only removed. For example, an item at index 2 with Apagado true
                            // leaves the list one shorter.
                            int index = dados.IndexOf(dadoItem);

                            dados.RemoveAt(index);

                            if (!item.Apagado)
                                dados.Insert(index, item);
                        }
                        else if (!item.Apagado)
                        {
                            dados.Add(item);
                        }

                        if (dados.Count > 0)
                        {
                            // Re-orders by Data after every change, passing Sort an ordered copy
                            // of the rows.
                            dados.Sort(dados.OrderBy(p => p.Data).ToList());
                        }
                        else
                        {
                            // If the change removed the last row, the page switches to the
                            // empty-state list.
                            CriarListView();
                            List.Header = new WeldeliaHeaderEmpty("SemEventos");
                        }
                    }
                    catch (Exception ex)
                    {
                        this.TratarErro("UpdateItem", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                this.TratarErro("UpdateItem", ex);
            }
        }

        /// <summary>
        /// Batch form of UpdateItem with the same per-item rules. An empty input returns before
        /// anything is posted to the UI thread.
        /// </summary>
        public void UpdateList(IList<EventoMobileModel> lista)
        {
            try
            {
                if (!lista.Any())
                    return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ObservableCollection<EventoMobileModel> dados = List.ItemsSource as ObservableCollection<EventoMobileModel>;

                        if (dados == null || dados.Count == 0)
                        {
                            CriarListView();

                            List.ItemsSource = new ObservableCollection<EventoMobileModel>();
                            dados = List.ItemsSource as ObservableCollection<EventoMobileModel>;
                        }

                        // Switches the iOS animation flag off through WeldeliaService before the
                        // batch of edits.
                        App.WeldeliaService.EnabledAnimationIOS(false);

                        foreach (var item in lista)
                        {
                            var dadoItem = dados.FirstOrDefault(n => n.Id == item.Id);
                            if (dadoItem != null)
                            {
                                int index = dados.IndexOf(dadoItem);

                                dados.RemoveAt(index);

                                if (!item.Apagado)
                                    dados.Insert(index, item);
                            }
                            else if (!item.Apagado)
                            {
                                dados.Add(item);
                            }
                        }

                        if (dados.Count > 0)
                        {
                            // Sorting once after the loop, rather than per item, orders the whole
                            // batch by Data.
                            dados.Sort(dados.OrderBy(p => p.Data).ToList());
                        }
                        else
                        {
                            CriarListView();
                            List.Header = new WeldeliaHeaderEmpty("SemEventos");
                        }
                    }
                    catch (Exception ex)
                    {
                        this.TratarErro("UpdateList", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                this.TratarErro("UpdateList", ex);
            }
        }

        #endregion

        #region Não está Implementado

        /// <summary>
        /// The page shows only events, so these IEventoObserver overloads for comments and users
        /// ignore their input.
        /// </summary>
        public void UpdateList(IList<EventoComentarioModel> lista)
        {
        }

        public void UpdateList(IList<EventoUsuarioModel> lista)
        {
        }

        #endregion

        #endregion
    }
}
