/*
 * Shows the users confirmed for one event in pages of 20. Each request asks for 21 rows, and a
 * 21st row only signals that more exist: it is dropped and the "more results" footer is shown.
 * When the last row appears while that footer is present, BuscarMais waits 2 seconds and fetches
 * the next batch from offset itens.Count, appending it and removing the footer on a short batch.
 * An empty first load picks its header from the connection status. Observer pushes of user lists
 * are merged by Id and EventoId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models.Evento;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Helpers;
using Weldelia.Models.Configuracao;

namespace Weldelia.Mobile.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class EventoConfirmadosViewPage : ContentPage, IEventoObserver
    {
        protected WeldeliaHeaderLoad Load { get; set; }

        /// <summary>
        /// Guards BuscarMais against overlapping fetches. It is only read and written inside
        /// main-thread callbacks, so the check and the set do not race with each other.
        /// </summary>
        private bool buscandoMais;

        public EventoConfirmadosViewPage()
        {
            InitializeComponent();

            try
            {
                EventoMobileService.RegistrarObservador(this);

                List.Header = new WeldeliaHeaderLoad();

                // Paging triggers only when the row appearing is the last item and a footer
                // exists. The footer's presence is the signal that more pages remain, so removing
                // it stops further fetches.
                List.ItemAppearing += (sender, e) =>
                {
                    var itens = List.ItemsSource as ObservableCollection<EventoUsuarioModel>;

                    if (e.Item != null && e.Item == itens[itens.Count() - 1] && List.Footer != null)
                    {
                        BuscarMais();
                    }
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

            PageItem item = this.BindingContext as PageItem;

            if (item != null)
            {
                PopularTela(Convert.ToInt64(item.Codigo));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            base.OnBackButtonPressed();
        }

        private async void PopularTela(long id)
        {
            try
            {
                using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                {
                    EventoMobileModel evento = servico.ObterEvento(id);

                    // Asks for 21 rows to show 20. For example, 21 returned means the 21st is
                    // dropped and the footer is added; 15 returned means all 15 are shown with no
                    // footer.
                    List<EventoUsuarioModel> listUsuario = await servico.ListarUsuarios(evento.Id, 0, 21);

                    if (listUsuario.Any())
                    {
                        if (listUsuario.Count == 21)
                        {
                            listUsuario.Remove(listUsuario.Last());
                            List.Footer = new WeldeliaFooterMaisResultados();
                        }

                        List.ItemTemplate = new DataTemplate(typeof(EventoUsuarioCell));
                        List.ItemsSource = new ObservableCollection<EventoUsuarioModel>(listUsuario);
                        List.Header = null;
                    }
                    else
                    {
                        // An empty result is explained in a fixed order: no internet first, then
                        // no server, and only otherwise a genuine "no confirmed users" message.
                        var conexao = await App.UnitOfWork.GetConexaoStatus();
                        if (conexao.Internet == false)
                        {
                            List.Header = new WeldeliaHeaderEmpty("SemInternet");
                            return;
                        }
                        else if (conexao.Servidor == false)
                        {
                            List.Header = new WeldeliaHeaderEmpty("SemServidor");
                            return;
                        }
                        else
                        {
                            List.Header = new WeldeliaHeaderEmpty("SemConfirmados");
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }

        private void BuscarMais()
        {
            // The whole fetch runs inside the main-thread callback, and its awaits resume there,
            // so the collection and footer are changed on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (buscandoMais)
                {
                    return;
                }

                buscandoMais = true;

                try
                {
                    // Waits 2 seconds before fetching. A second ItemAppearing on the last row
                    // during this wait is ignored while this fetch is in progress.
                    await Task.Delay(2000);

                    var itens = List.ItemsSource as ObservableCollection<EventoUsuarioModel>;

                    if (itens == null)
                    {
                        return;
                    }

                    var item = BindingContext as PageItem;

                    if (item != null)
                    {
                        using (EventoMobileService servico = new EventoMobileService(App.UnitOfWork))
                        {
                            // The offset is the number of rows already shown. For example, with 20
                            // rows shown it requests offset 20 and size 21. The event id comes
                            // from the current PageItem code rather than from a loaded event.
                            List<EventoUsuarioModel> usuarios = await servico.ListarUsuarios(Convert.ToInt64(item.Codigo), itens.Count, 21);

                            // Nothing more to load, so the footer is removed and the ItemAppearing
                            // handler stops calling BuscarMais.
                            if (usuarios.Any() == false)
                            {
                                List.Footer = null;
                                return;
                            }

                            // A full 21-row batch keeps the footer and drops the probe row. A
                            // shorter batch is the last page: for example, 20 shown plus 13
                            // returned gives 33 rows and no footer.
                            if (usuarios.Count == 21)
                            {
                                usuarios.Remove(usuarios.Last());
                            }
                            else
                            {
                                List.Footer = null;
                            }

                            foreach (var usuario in usuarios)
                            {
                                itens.Add(usuario);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "BuscarMais", ex, false);
                }
                finally
                {
                    // Reset in finally so that an early return or an error does not block later
                    // fetches.
                    buscandoMais = false;
                }
            });
        }

        public void UpdateItem(EventoMobileModel item)
        {

        }

        public void UpdateList(IList<EventoMobileModel> lista)
        {

        }

        public void UpdateList(IList<EventoComentarioModel> lista)
        {

        }

        public void UpdateList(IList<EventoUsuarioModel> lista)
        {
            try
            {
                // An empty push returns immediately, without touching the list or its header.
                if (!lista.Any())
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var itens = List.ItemsSource as ObservableCollection<EventoUsuarioModel>;

                        // A missing or empty collection is replaced, so a push that arrives before
                        // PopularTela finishes still has a collection to merge into.
                        if (itens == null || itens.Count == 0)
                        {
                            List.ItemsSource = new ObservableCollection<EventoUsuarioModel>();
                            itens = List.ItemsSource as ObservableCollection<EventoUsuarioModel>;
                        }

                        // Desabilita animação no iOS para "adicionar usuários" na lista
                        App.WeldeliaService.EnabledAnimationIOS(false);

                        foreach (var item in lista)
                        {
                            // A match needs both Id and EventoId, so the same Id under another
                            // event counts as a new row.
                            var itemExiste = itens.FirstOrDefault(n => n.Id == item.Id && n.EventoId == item.EventoId);
                            if (itemExiste != null)
                            {
                                var index = itens.IndexOf(itemExiste);
                                // A matched row is removed and, unless it is marked Apagado,
                                // reinserted at the same index, which keeps its position until the
                                // sort below.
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
                            // Sort receives the rows ordered ascending by DataAtualizacao. This
                            // reorders the rows that paging had appended in server order.
                            itens.Sort(itens.OrderBy(p => p.DataAtualizacao).ToList());
                        }
                        else
                        {
                            // Shown when the merge removed every row, for example when all pushed
                            // users arrived marked Apagado.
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
    }
}
