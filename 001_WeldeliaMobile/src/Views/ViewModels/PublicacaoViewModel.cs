/*
 * Backs a page that lists publications. Init loads the first batch into Items, the history command
 * appends older batches, and the refresh command runs a sync through PublicacaoMobileService. The
 * constructor registers the instance as an observer with that service and the finalizer removes
 * it, so pushed changes arrive through UpdateItem and UpdateList. Both of those hand each item to
 * AtualizarItem, which removes, updates, moves or inserts it in Items. HasHistorico turns false
 * once a batch returns fewer than 10 items, and most methods send exceptions to
 * ErrorHelper.TratarErro tagged with their own name.
 */
#region Using
using Plugin.DeviceInfo.Abstractions;
using System;
using System.Threading.Tasks;
using DLToolkit.PageFactory;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Windows.Input;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Interfaces;
#endregion

namespace Weldelia.Mobile.Views.ViewModels
{
    public class PublicacaoViewModel : BasePageModel, IPublicacaoObserver
    {
        #region Variáveis ou propriedades
        public string Icone
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }
        public string Titulo
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }
        public bool HasHistorico
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }
        public bool Atualizando
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }
        public View Header
        {
            get { return GetField<View>(); }
            set { SetField(value); }
        }
        public View Footer
        {
            get { return GetField<View>(); }
            set { SetField(value); }
        }
        public ObservableCollection<PublicacaoMobileModel> Items
        {
            get { return GetField<ObservableCollection<PublicacaoMobileModel>>(); }
            set
            {
                SetField(value);

                // The collection is registered with Xamarin.Forms so that binding access to it
                // runs through this callback, which locks on the list itself. A null value is not
                // registered.
                if (value != null)
                    BindingBase.EnableCollectionSynchronization(Items, null, (list, context, action, writeAccess) =>
                    {
                        lock (list)
                        {
                            action();
                        }
                    });
            }
        }
        public ICommand AtualizarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        public ICommand HistoricoCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        #endregion

        #region Construtor e destrutor
        public PublicacaoViewModel()
        {
            try
            {
                Titulo = FormatHelper.GetString("Publicacoes");
                Icone = "menu_publicacao";
                // Starts with a loading header, which ConfiguraHeader later clears or swaps for
                // the empty-state header once Init has a list.
                Header = new WeldeliaHeaderLoad();
                HasHistorico = true;
                AtualizarCommand = new PageFactoryCommand(AtualizarCommandCall);
                HistoricoCommand = new PageFactoryCommand(ObterHistorico);

                //Registra observador de atualização
                PublicacaoMobileService.RegistrarObservador(this);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }
        /// <summary>
        /// This only runs when the object is finalized, not when the page closes, so the service
        /// can still call UpdateItem or UpdateList until then.
        /// </summary>
        ~PublicacaoViewModel()
        {
            //Remove observador para atualização
            PublicacaoMobileService.RemoverObservador(this);
        }
        #endregion

        #region Métodos e rotinas
        /// <summary>
        /// Because this is async void, callers cannot await it, so every failure is caught here.
        /// The finally block resets Atualizando whether the sync succeeds or throws.
        /// </summary>
        private async void AtualizarCommandCall()
        {
            try
            {
                if (!Atualizando)
                    Atualizando = true;

                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    await servico.Sincronizar();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AtualizarCommandCall", ex);
            }
            finally
            {
                Atualizando = false;
            }
        }
        public async void Init()
        {
            try
            {
                await Task.Delay(250);

                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var lista = await servico.Listar();
                    var adapter = new ObservableCollection<PublicacaoMobileModel>(lista);
                    Items = adapter;

                    // A first batch under 10 items means there is nothing older to fetch. For
                    // example, 7 items set HasHistorico to false, and ObterHistorico then returns
                    // at once.
                    if (Items.Count < 10)
                        HasHistorico = false;

                    ConfiguraHeader();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex);
            }
        }
        /// <summary>
        /// Three outcomes: with items present and a header showing, the header is removed; with no
        /// items, the empty-state header is shown; with items and no header, nothing changes. If
        /// Items is still null, Any throws and the catch handles it.
        /// </summary>
        private void ConfiguraHeader()
        {
            try
            {
                if (Header != null && Items.Any())
                {
                    Header = null;
                }
                else if (!Items.Any())
                {
                    Header = new WeldeliaHeaderEmpty("SemPublicacoes");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfiguraHeader", ex);
            }
        }
        private async void ObterHistorico()
        {
            try
            {
                if (!HasHistorico)
                    return;

                // Shows a loading footer while the older batch is fetched. It is cleared only
                // after the batch has been merged.
                Footer = new WeldeliaFooterMaisResultados("CarregandoHistorico");

                await Task.Delay(1000);

                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var adapter = Items;
                    // Passes the number of items already shown, for example 10 after the first
                    // load, so the request depends on how much of the list is present.
                    var lista = await servico.ListarHistorico(adapter.Count);

                    if (lista.Count < 10)
                        HasHistorico = false;

                    foreach (var item in lista)
                    {
                        // Skips entries whose Id is already in the list and entries flagged
                        // Apagado. This prevents duplicates when sync and paging return the same
                        // publication.
                        if (adapter.FirstOrDefault(p => p.Id == item.Id) == null && !item.Apagado)
                            adapter.Add(item);
                    }

                    Footer = null;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ObterHistorico", ex);
            }
        }
        /// <summary>
        /// Merges one changed publication into Items by Id. A known item is removed if deleted,
        /// repositioned if its ordering fields changed, or otherwise updated in place. An unknown
        /// item that is not deleted is inserted at its ordered position.
        /// </summary>
        private void AtualizarItem(PublicacaoMobileModel item)
        {
            try
            {
                var itemAtual = Items.FirstOrDefault(p => p.Id == item.Id);
                if (itemAtual != null)
                {
                    if (item.Apagado)
                    {
                        Items.Remove(itemAtual);
                    }
                    else
                    {
                        // Repositioning is needed only when a field that drives the order changed.
                        // Any other change is just copied onto the existing instance.
                        if (item.DataPublicacao != itemAtual.DataPublicacao || item.Destaque != itemAtual.Destaque || item.DestaqueOrdem != itemAtual.DestaqueOrdem)
                        {
                            var posicao = 0;
                            var index = Items.IndexOf(itemAtual);
                            // Highlighted items are placed before the first highlighted item whose
                            // DestaqueOrdem is equal or greater. Other items go before the newest
                            // non-highlighted item dated earlier. With no match, posicao stays 0,
                            // the top of the list.
                            var objeto = item.Destaque ? Items.OrderBy(p => p.DestaqueOrdem).FirstOrDefault(p => p.Destaque && p.DestaqueOrdem >= item.DestaqueOrdem) : Items.OrderByDescending(p => p.DataPublicacao).FirstOrDefault(p => !p.Destaque && p.DataPublicacao < item.DataPublicacao);
                            if (objeto != null)
                                posicao = Items.IndexOf(objeto);

                            // Values are copied onto the existing instance rather than replacing
                            // it, so bindings to that object stay attached.
                            BaseMobileService.CopiarPropriedades(item, itemAtual);

                            if (Items.IndexOf(itemAtual) != posicao)
                            {
                                //Altera a posição do objeto na lista
                                if (Items.IndexOf(itemAtual) < posicao)
                                    Items.Move(index, posicao - 1);
                                else
                                    Items.Move(index, posicao);
                            }
                            else
                                BaseMobileService.CopiarPropriedades(item, itemAtual);
                        }
                        else
                            BaseMobileService.CopiarPropriedades(item, itemAtual);
                    }
                }
                else
                {
                    // A deleted item with no match in the list is simply ignored.
                    if (!item.Apagado)
                    {
                        var posicao = 0;
                        var objeto = item.Destaque ? Items.OrderBy(p => p.DestaqueOrdem).FirstOrDefault(p => p.Destaque && p.DestaqueOrdem >= item.DestaqueOrdem) : Items.OrderByDescending(p => p.DataPublicacao).FirstOrDefault(p => !p.Destaque && p.DataPublicacao < item.DataPublicacao);

                        if (objeto != null)
                        {
                            posicao = Items.IndexOf(objeto);
                            //Caso tenha encontrado, adiciona o item na posição acima dela
                            Items.Insert(posicao, item);
                        }
                        else
                            //Caso contrário, adiciona o item no início da lista
                            Items.Insert(0, item);

                        // Drops the empty-state header once the first item has arrived.
                        ConfiguraHeader();

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AtualizarItem", ex);
            }
        }
        #endregion

        #region Observador
        public void UpdateItem(PublicacaoMobileModel item)
        {
            AtualizarItem(item);
        }
        /// <summary>
        /// Items are applied one at a time, 100 ms apart, so a list of 20 takes about 2 seconds.
        /// Because this is async void, the caller resumes at the first await. No exception handling
        /// is needed here, since AtualizarItem catches its own.
        /// </summary>
        public async void UpdateList(IList<PublicacaoMobileModel> lista)
        {
            foreach (var item in lista)
            {
                await Task.Delay(100);

                AtualizarItem(item);
            }
        }
        #endregion
    }
}
