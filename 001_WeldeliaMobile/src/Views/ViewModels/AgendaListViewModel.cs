using System;
using System.Linq;
using System.Windows.Input;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Weldelia.Models;
using System.Collections.Generic;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// View model for the agenda list: keeps three groups (pending invitations, upcoming,
    /// declined), trims expired items every minute and applies changes pushed through
    /// IAgendaObserver.
    /// </summary>
    public class AgendaListViewModel : BasePageModel, IAgendaObserver
    {
        #region Delegates
        public delegate void OnDataLoadEventHandler();
        #endregion

        #region Eventos
        public event OnDataLoadEventHandler DataLoad;
        protected virtual void OnDataLoad()
        {
            DataLoad?.Invoke();
        }
        #endregion

        #region Construtor
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public AgendaListViewModel()
        {
            try
            {
                Titulo = FormatHelper.GetString("Agenda");
                Icone = "menu_agenda";
                Header = new WeldeliaHeaderLoad();
                //Eventos que deverão ser chamados caso o item da lista seja clicado
                AtualizarCommand = new PageFactoryCommand(() => { AtualizarCommandCall(); });
                AbrirCalendarioCommand = new PageFactoryCommand(() => { AbrirCalendarioCommandCall(); });
                VerCompromissoCommand = new PageFactoryCommand<CompromissoMobileModel>(model => { VerCompromissoCommandCall(model); });

                //Inicializa o timer
                Timer = new WeldeliaTimer(TimeSpan.FromMinutes(1), TimerCallback);
                Timer.Start();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, false);
            }
        }

        /// <summary>
        /// Método destrutor.
        /// </summary>
        ~AgendaListViewModel()
        {
            // Runs only when the object is collected, so the service may keep this observer alive
            // and this unregistration may never run; unregister explicitly if the lifetime
            // matters.
            AgendaMobileService.RemoverObservador(this);
        }

        /// <summary>
        /// Inicializar o model.
        /// </summary>
        public async void Init()
        {
            try
            {
                // Waits half a second before loading, so Init returns to the caller before Items
                // is filled.
                await Task.Delay(500);
                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    // Assigning an empty collection here runs the Items setter, which shows the
                    // empty header until the groups below are added and Header is set again.
                    Items = new ObservableCollection<Grouping<string, CompromissoMobileModel>>();
                    //Lista os convites
                    var lista = servico.ListarConvites();
                    // Groups with no items are never added, so the group order is fixed
                    // (invitations, upcoming, declined) but any of them may be absent.
                    if (lista.Any())
                    {
                        Items.Add(new Grouping<string, CompromissoMobileModel>(FormatHelper.GetString("ConvitesPendentes"), lista));
                    }

                    //Lista os proximos compromissos
                    lista = servico.ListarProximosCompromissos();
                    if (lista.Any())
                    {
                        Items.Add(new Grouping<string, CompromissoMobileModel>(FormatHelper.GetString("ProximosCompromissos"), lista));
                    }

                    //Lista os recusados
                    lista = servico.ListarRecusados();
                    if (lista.Any())
                    {
                        Items.Add(new Grouping<string, CompromissoMobileModel>(FormatHelper.GetString("CompromissosRecusados"), lista));
                    }
                }
                // Setting Header also sets IsGroup, so the grouped list is shown only when at
                // least one group exists.
                Header = !Items.Any() ? new WeldeliaHeaderEmpty("SemCompromisso") : null;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex, false);
            }
        }

        /// <summary>
        /// Sincroniza os dados.
        /// </summary>
        public void Sincronizar()
        {
            try
            {
                // The timer is stopped so the expiry pass cannot run while the list is being
                // merged; TimerCallback below restarts it.
                Timer.Stop();
                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    //Sincroniza a tela com base na data de atualização.
                    var dataAtualizacao = DateTime.MinValue;
                    // Takes the newest DataAtualizacao across all groups; if Items is empty it
                    // stays DateTime.MinValue and the local sync starts from the earliest date.
                    foreach (var item in Items)
                    {
                        if (item.Count > 0)
                        {
                            var data = item.OrderByDescending(p => p.DataAtualizacao).Select(p => p.DataAtualizacao).FirstOrDefault();
                            if (data > dataAtualizacao)
                            {
                                dataAtualizacao = data;
                            }
                        }
                    }
                    var lista = servico.SincronizarLocal(dataAtualizacao);
                    UpdateList(lista);
                    // Called directly to drop expired items after the merge, and its finally block
                    // restarts the timer.
                    TimerCallback();
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the name "Init", so failures here are hard to tell
                // apart from Init failures.
                ErrorHelper.TratarErro(this, "Init", ex, false);
            }
        }

        /// <summary>
        /// Chama o método para qual o link do botão faz menção.
        /// </summary>
        private async void AtualizarCommandCall()
        {
            try
            {
                //Para o timer até que o processo finalize.
                Timer.Stop();

                //Indica que a aplicação está atualizando.
                Atualizando = true;

                // Categories are synced before appointments, and the timer restarts in finally
                // even if either step throws.
                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    //Busca as categorias na base e insere no banco local
                    await servico.SincronizarCategoria();

                    //Busca os compromissos na base e insere no banco local
                    await servico.SincronizarCompromissos();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AtualizarCommandCall", ex, false);
            }
            finally
            {
                //Indica que a aplicação não está mais atualizando.
                Atualizando = false;

                //Inicializa o timer.
                Timer.Start();
            }
        }
        #endregion

        #region Propriedades
        /// <summary>
        /// Icone que sera mostrado na tela.
        /// </summary>
        public string Icone
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define o titulo da página.
        /// </summary>
        public string Titulo
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Property que definine o Header/Footer de carregamento. 
        /// </summary>
        public bool Atualizando
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Property que define o Header para a lista. 
        /// </summary>
        public View Header
        {
            get { return GetField<View>(); }
            set
            {
                SetField(value);
                // A null header means there are items to show, so the list switches to grouped
                // mode; any header turns grouping off.
                IsGroup = value == null;
            }
        }

        /// <summary>
        /// Property que indica se deve ser usado listview com grupo.
        /// </summary>
        public bool IsGroup
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define os itens a serem exibidos na tela.
        /// </summary>
        public ObservableCollection<Grouping<string, CompromissoMobileModel>> Items
        {
            get { return GetField<ObservableCollection<Grouping<string, CompromissoMobileModel>>>(); }
            set
            {
                SetField(value);
                if (Items == null || !Items.Any())
                {
                    Header = new WeldeliaHeaderEmpty("SemCompromisso");
                }
                else
                {
                    // Each new non-empty collection is registered so changes from other threads
                    // run under a lock on the list; an empty collection is not registered.
                    BindingBase.EnableCollectionSynchronization(Items, null, (list, context, action, writeAccess) =>
                    {
                        lock (list)
                        {
                            action();
                        }
                    });
                    // Clearing the header here also turns IsGroup on through the Header setter.
                    Header = null;
                }
            }
        }

        /// <summary>
        /// Propriedade que define o link de atualizar.
        /// </summary>
        public ICommand AtualizarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        
        /// <summary>
        /// Propriedade que define o link para visualizar o compromisso.
        /// </summary>
        public ICommand VerCompromissoCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Propriedade que define o link para abrir o calendário.
        /// </summary>
        public ICommand AbrirCalendarioCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define o timer para atualizar a lista de compromissos.
        /// </summary>
        public WeldeliaTimer Timer
        {
            get { return GetField<WeldeliaTimer>(); }
            set { SetField(value); }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Abrir o calendário.
        /// </summary>
        private void AbrirCalendarioCommandCall()
        {
            try
            {
                //Para o time de sincronização
                Timer.Stop();

                //Abre a tela do calendário
                this.PageFactory.GetPageAsNewInstance<AgendaCalendarioViewModel>(false).PushPage(true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "AbrirCalendarioCommandCall", ex, false);
            }
        }

        private void VerCompromissoCommandCall(CompromissoMobileModel model)
        {
            try
            {
                //Para o time de sincronização
                Timer.Stop();

                //Abre a tela de visualização do compromisso
                this.PageFactory.GetPageAsNewInstance<AgendaTabbedViewModel>(false).PushPage(true).SendActionToPageModel<AgendaTabbedViewModel>(x => { x.Init(model); });
            }
            catch (Exception ex)
            {
                // The error is logged with the name of the calendar command.
                ErrorHelper.TratarErro(this, "AbrirCalendarioCommandCall", ex, false);
            }
        }

        /// <summary>
        /// Remove os itens que chegaram ao final de validade.
        /// </summary>
        private void TimerCallback()
        {
            try
            {
                //Para o time de sincronização
                Timer.Stop();
                if (Items == null)
                {
                    return;
                }
                // Compares against the UTC form of now, since DataHoraFinal is kept in UTC.
                var data = FormatHelper.GetUtcDate(DateTime.Now);

                // Walks backwards so removing a group does not shift the indexes still to visit.
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    var g = Items[i];
                    // Removes expired items while more than one remains, so one expired item per
                    // group is always kept and a group never becomes empty by this loop.
                    while (g.Count(p => p.DataHoraFinal <= data) > 1)
                    {
                        //Remove todos os itens, exceto o último
                        g.Remove(g.First(p => p.DataHoraFinal <= data));
                    }
                    if (g.Count == 0)
                    {
                        // The last group is not removed; Items is replaced with an empty
                        // collection instead, which shows the empty header.
                        if (Items.Count > 1)
                        {
                            Items.Remove(g);
                        }
                        else //Se não, cria uma lista vazia, para evitar problemas do ViewModel que era utilizado qndo a tela sendo chamada direto (FindInstance)
                        {
                            Items = new ObservableCollection<Grouping<string, CompromissoMobileModel>>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TimerCallBack", ex, false);
            }
            finally
            {
                Timer.Start();
            }
        }

        public void UpdateItem(CompromissoMobileModel item)
        {
            try
            {
                if (Items == null)
                {
                    Items = new ObservableCollection<Grouping<string, CompromissoMobileModel>>();
                }
                //Item que será inserido/alterado
                CompromissoMobileModel editar = null;
                //Procura o item dentro da lista
                Grouping<string, CompromissoMobileModel> recorte = null;
                foreach (var g in Items)
                {
                    // Matches by Id only; each appointment is assumed to be in at most one group.
                    editar = g.FirstOrDefault(p => p.Id == item.Id);
                    //Procura o item dentro do grupo atual através do id do compromisso
                    if (editar != null)
                    {
                        //Se o grupo estiver diferente do recebido, significa que deverá ser inserido no grupo corrreto.
                        //Se o número de dados for maior que 1, o agrupamento poderá mudar, porém, se for apenas 1, significa
                        //que o grupo deverá ser deletado, caso o agrupamento mude
                        if (editar.Status != item.Status || (editar.DataHoraInicial != item.DataHoraInicial && g.Count > 1) || item.Apagado || item.DataHoraFinal < FormatHelper.GetUtcDate(DateTime.Now))
                        {
                            g.Remove(editar);
                        }
                        else //Já está correto
                        {
                            // Updates the existing object's fields in place so the bound view
                            // keeps the same row instance.
                            BaseMobileService.CopiarPropriedades(item, editar);
                            return;
                        }
                        recorte = g;
                        break;
                    }
                }
                if (recorte != null && recorte.Count == 0)
                {
                    if (Items.Count > 1)
                    {
                        //Remove o item da lista, caso não seja o último
                        if (Device.OS == TargetPlatform.Android || Items.IndexOf(recorte) > 0)
                        {
                            Items.Remove(recorte);
                        }
                    }
                    else
                    {
                        Items = new ObservableCollection<Grouping<string, CompromissoMobileModel>>();
                    }
                    recorte = null;
                }
                //Se estiver apagado ou o convite já tiver passado, não deverá ser criado.
                if (item.Apagado || item.DataHoraFinal < FormatHelper.GetUtcDate(DateTime.Now))
                {
                    return;
                }

                switch (item.Status)
                {
                    case StatusConfirmacaoCompromisso.AguardandoConfirmacao:
                        recorte = Items.FirstOrDefault(p => p.Key == FormatHelper.GetString("ConvitesPendentes"));
                        break;
                    case StatusConfirmacaoCompromisso.Confirmado:
                        recorte = Items.FirstOrDefault(p => p.Key == FormatHelper.GetString("ProximosCompromissos"));
                        break;
                    case StatusConfirmacaoCompromisso.Recusado:
                        recorte = Items.FirstOrDefault(p => p.Key == FormatHelper.GetString("CompromissosRecusados"));
                        break;
                }
                if (recorte == null)
                {
                    switch (item.Status)
                    {
                        case StatusConfirmacaoCompromisso.AguardandoConfirmacao:
                            recorte = new Grouping<string, CompromissoMobileModel>(FormatHelper.GetString("ConvitesPendentes"), new List<CompromissoMobileModel>());
                            Items.Insert(0, recorte);
                            break;
                        case StatusConfirmacaoCompromisso.Confirmado:
                            recorte = new Grouping<string, CompromissoMobileModel>(FormatHelper.GetString("ProximosCompromissos"), new List<CompromissoMobileModel>());
                            // Upcoming is inserted at index 1 when two or more groups exist,
                            // otherwise at 0; e.g. with groups [pending, declined] it becomes
                            // [pending, upcoming, declined].
                            Items.Insert(Items.Count > 1 ? 1 : 0, recorte);
                            break;
                        case StatusConfirmacaoCompromisso.Recusado:
                            recorte = new Grouping<string, CompromissoMobileModel>(FormatHelper.GetString("CompromissosRecusados"), new List<CompromissoMobileModel>());
                            Items.Add(recorte);
                            break;
                    }
                    // Status values outside the three handled cases leave recorte null, so the
                    // item is dropped.
                    recorte?.Add(item);
                }
                else
                {
                    int index = 0;
                    //Deixa na lista em ordem de início
                    if (recorte.Count > 0)
                    { 
                        //Localiza o último item que inicia antes do item recebido
                        var posicao = recorte.OrderByDescending(p => p.DataHoraInicial).FirstOrDefault(p => p.DataHoraInicial <= item.DataHoraInicial);
                        // Inserts after the latest item starting at or before the new one; e.g.
                        // starts 9:00 and 11:00 with a new 10:00 item give index 1. Ties go after
                        // the existing item.
                        index = posicao != null ? recorte.IndexOf(posicao) + 1 : 0;
                    }
                    recorte.Insert(index, item);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", ex, false);
            }
            finally
            {
                // Runs even after an error so the header always matches whether any group is left.
                Header = Items.Any() ? null : new WeldeliaHeaderEmpty("SemCompromisso");
            }
        }

        public void UpdateList(IList<CompromissoMobileModel> lista)
        {
            // Items are filtered by DataHoraFinal >= UtcNow before merging, so expired entries
            // from the server are skipped.
            if (!lista.Any()) return;
            foreach (var item in lista.Where(p => p.DataHoraFinal >= DateTime.UtcNow))
            {
                UpdateItem(item);
            }
        }

        /// <summary>
        /// Guest and attachment changes from the observer are ignored by this list.
        /// </summary>
        public void UpdateItem(CompromissoUsuarioMobileModel item) {}

        public void UpdateList(IList<CompromissoUsuarioMobileModel> lista) {}

        public void UpdateItem(CompromissoAnexoMobileModel item) {}

        public void UpdateList(IList<CompromissoAnexoMobileModel> lista) {}
        #endregion
    }
}
