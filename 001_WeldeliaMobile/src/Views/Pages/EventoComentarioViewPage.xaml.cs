/*
 * Shows the comments of one event. When the BindingContext becomes a PageItem, PopularTela loads
 * the event for that code, requests its comments, replaces the loading header with the list and
 * scrolls to the last entry. The page registers with EventoMobileService as an observer in its
 * constructor. Of the observer callbacks, only the comment-list overload does any work: on the
 * main thread it merges incoming comments by Id, drops those marked Apagado and re-sorts by
 * DataAtualizacao.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models.Evento;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class EventoComentarioViewPage : ContentPage, IEventoObserver
    {
        public EventoComentarioViewPage()
        {
            InitializeComponent();
            try
            {
                // The loading header stays visible until PopularTela sets the list and clears it.
                List.Header = new WeldeliaHeaderLoad();
                // Registration happens before any data is loaded, so UpdateList may run while
                // ItemsSource is still unset; UpdateList covers that case by creating its own
                // collection.
                EventoMobileService.RegistrarObservador(this);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, true);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            PageItem item = this.BindingContext as PageItem;

            if (item != null)
            {
                // Codigo goes through Convert.ToInt64 and is used as the event id; every change of
                // BindingContext to a PageItem reloads the page.
                PopularTela(Convert.ToInt64(item.Codigo));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            // Calls the base back handling directly, so the Voltar button behaves the same as the
            // hardware back button.
            base.OnBackButtonPressed();
        }

        /// <summary>
        /// This is async void, so callers cannot await it; any failure, including in ObterEvento or
        /// the await, is caught below. The service is disposed only after the await has completed.
        /// </summary>
        private async void PopularTela(long id)
        {
            try
            {
                using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                {
                    EventoMobileModel evento = servico.ObterEvento(id);

                    // Requests a single batch starting at offset 0 with size 100; this page has no
                    // follow-up paging.
                    List<EventoComentarioModel> comentarios = await servico.ListarComentarios(evento.Id, 0, 100);

                    List.ItemTemplate = new DataTemplate(typeof(EventoComentarioCell));
                    List.ItemsSource = new ObservableCollection<EventoComentarioModel>(comentarios);

                    // The header is cleared even when no comments came back, so unlike UpdateList
                    // this path sets no empty-state header.
                    List.Header = null;

                    var item = List.ItemsSource.Cast<EventoComentarioModel>().LastOrDefault();

                    List.ScrollTo(item, ScrollToPosition.End, true);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }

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
                // An empty batch returns before any main-thread work, leaving the list and header
                // untouched.
                if (!lista.Any())
                {
                    return;
                }

                // The merge changes the ObservableCollection bound to the ListView, so it runs on
                // the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var itens = List.ItemsSource as ObservableCollection<EventoComentarioModel>;

                        if (itens == null || itens.Count == 0)
                        {
                            List.ItemsSource = new ObservableCollection<EventoComentarioModel>();
                            itens = List.ItemsSource as ObservableCollection<EventoComentarioModel>;
                        }

                        // Desabilita animação no iOS para "adicionar comentários" na lista
                        App.WeldeliaService.EnabledAnimationIOS(false);

                        // Merge example with [A,B,C]: an updated B is removed at index 1 and
                        // reinserted there; a B marked Apagado is only removed; a new D is
                        // appended; a new item already marked Apagado is ignored.
                        foreach (var item in lista)
                        {
                            var itemExiste = itens.FirstOrDefault(n => n.Id == item.Id);
                            if (itemExiste != null)
                            {
                                var index = itens.IndexOf(itemExiste);
                                itens.RemoveAt(index);
                                if (!item.Apagado)
                                {
                                    itens.Insert(index, item);
                                }
                            }
                            else if (!item.Apagado)
                            {
                                itens.Add(item);
                            }
                        }

                        // Roda o sistema para ordenar e exibir os itens
                        if (itens.Count > 0)
                        {
                            // Sort receives the items ordered ascending by DataAtualizacao, so the
                            // oldest comment comes first regardless of arrival order.
                            itens.Sort(itens.OrderBy(p => p.DataAtualizacao).ToList());
                        }
                        else
                        {
                            // Reached when the merge left nothing, for example when every
                            // remaining comment arrived marked Apagado.
                            List.Header = new WeldeliaHeaderEmpty("SemInformacao");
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
