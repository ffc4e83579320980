/*
 * Shows and edits the guest list of one Compromisso. Init stores the Compromisso and the Criador
 * flag, then loads the guests in the background through CarregarDados. The agenda service pushes
 * later changes into the UpdateItem/UpdateList methods, which patch the ObservableCollection under
 * the same lock that Xamarin.Forms uses for cross-thread collection access. Adding goes through
 * SelecionarPessoasViewModel, which calls SelecionarItem back. Adding and removing report to the
 * server and then adjust the Compromisso counters and save them locally. Header holds a loading or
 * empty placeholder view, and it is null while the list has entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Models;
using Acr.UserDialogs;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileModels.Interfaces;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using System.Threading.Tasks;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Models.Grupo;
using Weldelia.Models.Base;
using System.Collections.ObjectModel;
using DLToolkit.PageFactory;
using Syncfusion.Data.Extensions;

namespace Weldelia.Mobile.Views.ViewModels
{
	/// <summary>
	/// Registers itself as an agenda observer when built, so Destroy must run to unregister it.
	/// </summary>
	public class AgendaTabConvidadosViewModel : BasePageModel, IAgendaObserver, IParentSelector<UsuarioMobileModel>
    {
        #region Propertys
        public string Icone { get { return GetField<string>(); } set { SetField(value); } }
        public string Titulo { get { return GetField<string>(); } set { SetField(value); } }

        public System.Windows.Input.ICommand AdicionarCommand { get { return GetField<System.Windows.Input.ICommand>(); } set { SetField(value); } }
        public System.Windows.Input.ICommand RemoverCommand { get { return GetField<System.Windows.Input.ICommand>(); } set { SetField(value); } }
        public System.Windows.Input.ICommand SelecionarCommand { get { return GetField<System.Windows.Input.ICommand>(); } set { SetField(value); } }
        public System.Windows.Input.ICommand ConfirmarCommand { get { return GetField<System.Windows.Input.ICommand>(); } set { SetField(value); } }

        public View Header { get { return GetField<View>(); } set { SetField(value); } }

        /// <summary>
        /// Setting the Compromisso also raises change notifications for the header counters,
        /// because those counters are computed from it on each read.
        /// </summary>
        public CompromissoMobileModel Compromisso { get { return GetField<CompromissoMobileModel>(); } set { SetField(value); NotifyCabecalho(); } }
        /// <summary>
        /// An empty or null list shows the empty-list header and skips collection synchronization.
        /// Otherwise the collection is registered with a callback that locks on the list itself,
        /// which is the same lock UpdateItem takes. This lets background threads change the
        /// collection while the UI reads it.
        /// </summary>
        public ObservableCollection<CompromissoUsuarioMobileModel> Convidados { get { return GetField<ObservableCollection<CompromissoUsuarioMobileModel>>(); }  set { SetField(value); if (Convidados == null || !Convidados.Any()) { Header = new WeldeliaHeaderEmpty("CompromissoSemConvidados"); return; } BindingBase.EnableCollectionSynchronization(Convidados, null, (list, context, action, writeAccess) => { lock (list) action(); }); Header = null; } }

        public bool Novo { get; private set; }
        public bool Criador { get { return GetField<bool>(); } set { SetField(value); } }

        public bool HasPendentes { get { return Compromisso != null && Compromisso.TotalPendentes > 0; } }
        /// <summary>
        /// When the creator is viewing and the Compromisso itself is Confirmado, the creator's own
        /// confirmation is part of the total, so more than one is needed. For example,
        /// TotalConfirmados of 1 gives false.
        /// </summary>
        public bool HasConfirmados { get { return Compromisso != null ? (Criador && Compromisso.Status == StatusConfirmacaoCompromisso.Confirmado ? Compromisso.TotalConfirmados > 1 : Compromisso.TotalConfirmados > 0) : false; } }
        public bool HasRecusados { get { return Compromisso != null ? (Criador && Compromisso.Status == StatusConfirmacaoCompromisso.Recusado ? Compromisso.TotalRecusados > 1 : Compromisso.TotalRecusados > 0) : false; } }

        /// <summary>
        /// Leaves out the creator's own confirmation, matching the list, which drops the creator's
        /// row. For example, Criador true, Status Confirmado and a total of 3 give 2.
        /// </summary>
        public int TotalConfirmados { get { return Compromisso != null ? (Criador && Compromisso.Status == StatusConfirmacaoCompromisso.Confirmado ? Compromisso.TotalConfirmados - 1 : Compromisso.TotalConfirmados) : 0; } }
        /// <summary>
        /// Applies the same creator adjustment as TotalConfirmados, for refusals.
        /// </summary>
        public int TotalRecusados { get { return Compromisso != null ? (Criador && Compromisso.Status == StatusConfirmacaoCompromisso.Recusado ? Compromisso.TotalRecusados - 1 : Compromisso.TotalRecusados) : 0; } }

        #endregion

        #region Construtor
        /// <summary>
        /// Starts with the loading header, which CarregarDados or UpdateItem later replaces.
        /// </summary>
        public AgendaTabConvidadosViewModel()
		{
            Icone = "menu_grupo";
            Titulo = FormatHelper.GetString("Pessoas");

            AdicionarCommand = new PageFactoryCommand(AdicionarCommandCall);
            RemoverCommand = new PageFactoryCommand<CompromissoUsuarioMobileModel>(RemoverConvidado);
            SelecionarCommand = new PageFactoryCommand<CompromissoUsuarioMobileModel>(SelecionarConvidado);
            ConfirmarCommand = new PageFactoryCommand(ConfirmarCommandCall);
           
            AgendaMobileService.RegistrarObservador(this);

            Header = new WeldeliaHeaderLoad();
        }

        /// <summary>
        /// Unregisters the observer if Destroy was not called earlier.
        /// </summary>
        ~AgendaTabConvidadosViewModel()
        {
            Destroy();
        }

        public void Destroy()
        {
            AgendaMobileService.RemoverObservador(this);
        }

        /// <summary>
        /// Criador is set before Compromisso, so the notifications raised by the Compromisso setter
        /// read counters that already include the creator adjustment. The guest list is then loaded
        /// on a background task, so Init returns before the data arrives.
        /// </summary>
        public void Init(CompromissoMobileModel model, bool novo)
        {
            try
            {
                Novo = novo;

                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    // The current user is the creator when the Compromisso's owner matches the
                    // session user.
                    Criador = model.UsuarioId == servico.Sessao.UserId;
                    if (Criador)
                        Titulo = FormatHelper.GetString("ConvidarPessoas");
                }

                Compromisso = model;

                System.Threading.Tasks.Task.Factory.StartNew(CarregarDados);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex);
            }
        }

        /// <summary>
        /// Waits half a second, then queries the guests of the current Compromisso. Because this is
        /// async void, failures surface only through ErrorHelper.
        /// </summary>
        async void CarregarDados()
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(500);

                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    var lista = await servico.ListarConvidados(Compromisso.Id);
                    // The creator does not appear as their own guest. UpdateItem follows the same
                    // rule and ignores that row.
                    if (Criador)
                        lista.Remove(lista.FirstOrDefault(p => p.UsuarioId == Compromisso.UsuarioId));

                    Convidados = new ObservableCollection<CompromissoUsuarioMobileModel>(lista);
                    Header = Convidados.Any() ? null : new WeldeliaHeaderEmpty("CompromissoSemConvidados");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarDados", ex);
            }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Opens the people picker with this view model as its parent. A chosen person comes back
        /// through SelecionarItem.
        /// </summary>
        private void AdicionarCommandCall()
        {
            PageFactory.GetPageAsNewInstance<SelecionarPessoasViewModel>()
                       .SendActionToPageModel(v => { v.Parent = this; })
                       .PushPage();
        }

        private void ConfirmarCommandCall()
        {
            PageFactory.PopPageAsync();
        }

        /// <summary>
        /// Builds the new guest rows, sends them to the server and then adjusts the counters. Only
        /// the counters and the locally saved Compromisso change here, not the Convidados
        /// collection.
        /// </summary>
        async void AdicionarConvidado(UsuarioMobileModel item)
        {
            try
            {
                if (Compromisso == null)
                    return;

                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Aguarde"));

                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    var convidados = new List<CompromissoUsuarioMobileModel>();
                    // An item whose source is the localized group label stands for a whole group,
                    // so item.Id is used as the group id for listing its members.
                    if (item.FonteUsuario == FormatHelper.GetString("UsuariosDoGrupo"))
                    {
                        var lista = await (new GrupoMobileService(App.UnitOfWork)).ListarMembros(new ListConfigModel<GrupoStatusModel> { CurrentPage = 0, FirstRecord = 0, ObjectFilter = new GrupoStatusModel { Id = item.Id } });

                        // A member is kept only when they are not already a guest and Criador is
                        // true and they are not the session user. So when Criador is false, a
                        // group adds no one.
                        convidados.AddRange(lista.Where(user => Convidados.FirstOrDefault(p => p.UsuarioId == user.Id) == null && (Criador && user.Id != servico.Sessao.UserId))
                                                .Select(user => new CompromissoUsuarioMobileModel
                                                {
                                                    CompromissoId = Compromisso.Id,
                                                    UsuarioId = user.Id,
                                                    Nome = user.Nome,
                                                    Foto = user.Foto,
                                                    Status = StatusConfirmacaoCompromisso.Pendente
                                                }));
                    }
                    else
                    {
                        // A single person who is already listed is ignored silently.
                        if (Convidados.FirstOrDefault(p => p.UsuarioId == item.Id) != null)
                        {
                            UserDialogs.Instance.HideLoading();
                            return;
                        }

                        convidados.Add(new CompromissoUsuarioMobileModel
                        {
                            CompromissoId = Compromisso.Id,
                            UsuarioId = item.Id,
                            Nome = item.Nome,
                            Foto = item.Foto,
                            Status = StatusConfirmacaoCompromisso.Pendente
                        });
                    }

                    // The counters move only after the server accepts the rows. For example,
                    // adding a group with 3 new members raises TotalConvidados and TotalPendentes
                    // by 3 each. A false return from the server is reported as missing internet.
                    if (convidados.Any())
                    {
                        if (!await servico.AdicionarConvidados(convidados))
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("SemInternet"));
                            return;
                        }

                        Compromisso.TotalConvidados += convidados.Count;
                        Compromisso.TotalPendentes += convidados.Count;
                        servico.SalvarCompromissoLocal(Compromisso);
                    }

                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "AdicionarConvidado", ex, true);
            }
        }

        /// <summary>
        /// Removes one guest on the server, then decreases TotalConvidados and the counter that
        /// matches the guest's status. For example, a Recusado guest lowers TotalRecusados by 1. A
        /// status outside the three handled cases changes only TotalConvidados.
        /// </summary>
        async void RemoverConvidado(CompromissoUsuarioMobileModel item)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Aguarde"));

                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    var convidados = new List<CompromissoUsuarioMobileModel>() { item };
                    if (!await servico.RemoverConvidados(convidados))
                    {
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("SemInternet"));
                        return;
                    }

                    Compromisso.TotalConvidados -= 1;
                    switch (item.Status)
                    {
                        case StatusConfirmacaoCompromisso.Pendente: Compromisso.TotalPendentes -= 1; break;
                        case StatusConfirmacaoCompromisso.Confirmado: Compromisso.TotalConfirmados -= 1; break;
                        case StatusConfirmacaoCompromisso.Recusado: Compromisso.TotalRecusados -= 1; break;
                    }
                    servico.SalvarCompromissoLocal(Compromisso);

                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "AdicionarConvidado", ex, true);
            }
        }

        async void SelecionarConvidado(CompromissoUsuarioMobileModel item)
        {
            try
            {
                // Builds the action sheet for the tapped guest. Chat and favorite are offered only
                // for other users, while the profile entry is always shown.
                ActionSheetConfig config = new ActionSheetConfig();
                config.SetCancel(FormatHelper.GetString("Cancelar"));

                if (item.UsuarioId != new BaseMobileService(App.UnitOfWork).Sessao.UserId)
                {
                    config.Add(FormatHelper.GetString("IniciarConversa"), () => { IniciarConversa(item); }, await Splat.BitmapLoader.Current.LoadFromResource("chat_black", 48, 48));
                    config.Add(FormatHelper.GetString("AdicionarFavorito"), () => { AdicionarFavorito(item); }, await Splat.BitmapLoader.Current.LoadFromResource("favorito_add_black", 48, 48));
                }

                config.Add(FormatHelper.GetString("ExibirPerfil"), () => { ExibirPerfil(item); }, await Splat.BitmapLoader.Current.LoadFromResource("user_perfil_black", 48, 48));

                UserDialogs.Instance.ActionSheet(config);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "SelecionarConvidado", ex, true);
            }
        }

        /// <summary>
        /// Reuses the existing private conversation with the user or creates one, then opens it
        /// modally and passes it to the page's Init.
        /// </summary>
        async void IniciarConversa(CompromissoUsuarioMobileModel item)
        {
            try
            {
                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    var conversa = servico.ObterConversa(TipoConversa.Privada, item.UsuarioId);
                    if (conversa == null)
                        conversa = await servico.CriarConversa(item);

                    PageFactory.GetPageAsNewInstance<ConversaPageViewModel>()
                               .PushModalPage(true)
                               .SendActionToPageModel(v => { v.Init(conversa); });
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "IniciarConversa", ex, true);
            }
        }

        private async void ExibirPerfil(CompromissoUsuarioMobileModel item)
        {
            try
            {
                // The profile view gets the user id through a PageItem binding context, not
                // through a constructor.
                var view = new PerfilUsuarioView();
                view.BindingContext = new PageItem { Codigo = item.UsuarioId };

                await App.Navigation.PushModalAsync(view);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ExibirPerfil", ex);
            }
        }

        /// <summary>
        /// Requires a connection before anything else. An existing favorite counts as a duplicate
        /// only when it is not marked Apagado, so a deleted one is added again.
        /// </summary>
        async void AdicionarFavorito(CompromissoUsuarioMobileModel item)
        {
            try
            {
                if (!(await App.UnitOfWork.IsOnline()))
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                using (var servico = new FavoritoMobileService(App.UnitOfWork))
                {
                    var favorito = servico.Obter(item.UsuarioId);
                    if (favorito != null && !favorito.Apagado)
                    {
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("UsuarioJaFavorito"), FormatHelper.GetString("AdicionarFavorito"), FormatHelper.GetString("Ok"));
                        return;
                    }

                    bool retorno = await servico.Adicionar(item.UsuarioId);
                    if (!retorno)
                    {
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_AdicionarFavorito"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                        return;
                    }

                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_AdicionarFavorito"), 2000);
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_AdicionarFavorito"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                ErrorHelper.TratarErro(this, "AdicionarFavorito", ex);
            }
        }
        #endregion

        #region IAgendaObserver
        /// <summary>
        /// Applies a single pushed guest change. Rows from other Compromissos are ignored, and so
        /// is the creator's own row when Criador is true, in line with CarregarDados.
        /// </summary>
        public void UpdateItem(CompromissoUsuarioMobileModel item)
        {
            try
            {
                if (item == null || item.CompromissoId != Compromisso.Id || (Criador && (Compromisso.UsuarioId == item.UsuarioId)))
                    return;

                // Takes a local copy of the reference so the lock and every edit act on one
                // collection, even if the property is replaced meanwhile.
                var convidadosAtuais = Convidados;
                lock (convidadosAtuais)
                {
                    // A deleted row is removed by Id. An existing row has its properties copied in
                    // place, so bound views update without a replace.
                    if (item.Apagado)
                        convidadosAtuais.Remove(convidadosAtuais.FirstOrDefault(p => p.Id == item.Id));
                    else
                    {
                        var convidado = convidadosAtuais.FirstOrDefault(p => p.Id == item.Id);
                        if (convidado != null)
                            BaseMobileService.CopiarPropriedades(item, convidado);
                        else
                        {
                            // Finds the insertion point by sorting a copy that includes the new
                            // item by Nome. For example, inserting Bruno into [Ana, Carlos] gives
                            // index 1.
                            var lista = convidadosAtuais.ToList();
                            lista.Add(item);

                            convidadosAtuais.Insert(lista.OrderBy(p => p.Nome).IndexOf(item), item);
                        }
                    }
                }

                // Keeps the header consistent with the list and only assigns it when the state
                // actually changes.
                if (Convidados.Any())
                {
                    if (Header != null)
                        Header = null;
                }
                else if (Header == null)
                    Header = new WeldeliaHeaderEmpty("CompromissoSemConvidados");
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", ex);
            }
        }

        /// <summary>
        /// Runs each pushed guest through the same per-item rules.
        /// </summary>
        public void UpdateList(IList<CompromissoUsuarioMobileModel> lista)
        {
            foreach (var item in lista)
                UpdateItem(item);
        }

        /// <summary>
        /// Reloads the guests only when the pushed Compromisso is the one shown and its
        /// DataAtualizacao differs. This skips reloads for unchanged copies.
        /// </summary>
        public void UpdateItem(CompromissoMobileModel item)
        {
            if (Compromisso != null && Compromisso.Id == item.Id && Compromisso.DataAtualizacao != item.DataAtualizacao)
            {
                Compromisso = item;
                CarregarDados();
            }
        }

        /// <summary>
        /// Applies the same reload rule as the single-item overload, using the first entry with a
        /// matching Id.
        /// </summary>
        public void UpdateList(IList<CompromissoMobileModel> lista)
        {
            if (Compromisso != null && lista.Any(p => p.Id == Compromisso.Id))
            {
                var model = lista.FirstOrDefault(p => p.Id == Compromisso.Id);
                if (Compromisso.DataAtualizacao != model.DataAtualizacao)
                {
                    Compromisso = model;
                    CarregarDados();
                }
            }
        }
       
        public void UpdateItem(CompromissoAnexoMobileModel item)
        {
            //Não utilizado
        }

        public void UpdateList(IList<CompromissoAnexoMobileModel> lista)
        {
            //Não utilizado
        }

        /// <summary>
        /// Lists every derived header property, so a new derived counter must be added here to
        /// refresh.
        /// </summary>
        void NotifyCabecalho()
        {
            OnPropertyChanged("HasPendentes");
            OnPropertyChanged("HasConfirmados");
            OnPropertyChanged("HasRecusados");
            OnPropertyChanged("TotalConfirmados");
            OnPropertyChanged("TotalRecusados");
        }
        #endregion

        #region IParentSelector
        /// <summary>
        /// Called back by the people picker for each chosen user or group.
        /// </summary>
        public void SelecionarItem(UsuarioMobileModel item)
        {
            AdicionarConvidado(item);
        }

        public void SelecionarItems(IList<UsuarioMobileModel> item)
        {
        }
        #endregion
    }
}
