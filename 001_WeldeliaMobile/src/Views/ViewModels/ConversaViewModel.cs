/*
 * Keeps the list of conversations of one kind, people or groups, fixed at construction, and runs
 * the user commands on it. The constructor wires the commands and registers the instance as a
 * message observer. Init then loads the list through MensagemMobileService; until it does, Items
 * is null and observer updates are dropped. Updates arriving as conversations or messages are
 * reduced to conversation records and merged by AtualizarItem, which removes, updates, moves or
 * inserts a row so the list stays newest-first. ConfiguraHeader swaps the loading header for none
 * or an empty-state header, and reruns only when the list goes between empty and non-empty.
 */
using Acr.UserDialogs;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Weldelia.Models.Usuario;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.Pages;
using Xamarin.Forms;
using DLToolkit.PageFactory;
using Weldelia.Models;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// Added to MensagemMobileService's observers in the constructor and taken out again in the
    /// finalizer; most methods wrap their work in a try that hands exceptions to
    /// ErrorHelper.TratarErro under the method's name.
    /// </summary>
    public class ConversaViewModel : BasePageModel, IMensagemObserver
    {
        /// <summary>
        /// Filters every incoming update and picks the sync, load and lookup calls; types other
        /// than Pessoa and Grupo match no switch case.
        /// </summary>
        protected TipoConversa TipoConversa { get { return GetField<TipoConversa>(); } set { SetField(value); } }
        public string Icone { get { return GetField<string>(); } set { SetField(value); } }
        public string Titulo { get { return GetField<string>(); } set { SetField(value); } }
        /// <summary>
        /// Set back to false after every refresh attempt, whether the sync succeeded or threw.
        /// </summary>
        public bool Atualizando { get { return GetField<bool>(); } set { SetField(value); } }
        /// <summary>
        /// Starts as the loading view; ConfiguraHeader later clears it or replaces it with the
        /// empty-state view.
        /// </summary>
        public View Header { get { return GetField<View>(); } set { SetField(value); } }
        /// <summary>
        /// Each new collection gets a synchronization callback that locks on the list itself, the
        /// same object AtualizarItem locks, so binding access and background merges are serialized.
        /// </summary>
        public ObservableCollection<ConversaMobileModel> Items { get { return GetField<ObservableCollection<ConversaMobileModel>>(); } set { SetField(value); if (value != null) { BindingBase.EnableCollectionSynchronization(Items, null, (list, context, action, writeAccess) => { lock (list) { action(); } }); } } }
        public ICommand AtualizarCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand AbrirCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand PesquisarCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand MenuCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand PerfilCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand AdicionarFavoritoCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand LimparConversaCommand { get { return GetField<ICommand>(); } set { SetField(value); } }
        public ICommand BloquearCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        /// <summary>
        /// Registration is the last step, so an exception while building the commands leaves the
        /// instance unregistered.
        /// </summary>
        public ConversaViewModel(TipoConversa tipo)
        {
            try
            {
                this.TipoConversa = tipo;
                this.Header = new WeldeliaHeaderLoad();
                this.AtualizarCommand = new PageFactoryCommand(this.AtualizarCommandCall);
                this.AbrirCommand = new PageFactoryCommand<ConversaMobileModel>(this.AbrirCommandCall);
                this.PesquisarCommand = new PageFactoryCommand<ConversaMobileModel>(this.PesquisarCommandCall);
                this.MenuCommand = new PageFactoryCommand<ConversaMobileModel>(this.MenuCommandCall);
                this.PerfilCommand = new PageFactoryCommand<ConversaMobileModel>(this.PerfilCommandCall);
                this.AdicionarFavoritoCommand = new PageFactoryCommand<ConversaMobileModel>(this.AdicionarFavoritoCommandCall);
                this.LimparConversaCommand = new PageFactoryCommand<ConversaMobileModel>(this.LimparConversaCommandCall);
                this.BloquearCommand = new PageFactoryCommand<ConversaMobileModel>(this.BloquearCommandCall);

                MensagemMobileService.RegistrarObservador(this);
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "Load", excpt);
            }
        }

        ~ConversaViewModel()
        {
            MensagemMobileService.RemoverObservador(this);
        }

        /// <summary>
        /// Pull-to-refresh: asks the service to sync person or group conversations, passing true;
        /// Items is not reassigned here.
        /// </summary>
        private async void AtualizarCommandCall()
        {
            try
            {
                using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                {
                    switch (this.TipoConversa)
                    {
                        case TipoConversa.Pessoa:
                            await servico.SincronizarConversas(true);
                            break;
                        case TipoConversa.Grupo:
                            await servico.SincronizarConversasGrupo(true);
                            break;
                    }
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "AtualizarCommandCall", excpt);
            }
            finally
            {
                this.Atualizando = false;
            }
        }

        /// <summary>
        /// Reloads the conversation by type and id; if the lookup returns null nothing opens.
        /// </summary>
        private void AbrirCommandCall(ConversaMobileModel item)
        {
            try
            {
                using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                {
                    var conversa = servico.ObterConversa(this.TipoConversa, item.Id);
                    if (conversa != null)
                    {
                        // A fresh ConversaPageViewModel page is built each time, given the
                        // conversation through Init before it is pushed modally.
                        this.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>(false)
                                        .SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa))
                                        .PushModalPage<ConversaPageViewModel>();
                    }
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "AbrirCommandCall", excpt);
            }
        }

        /// <summary>
        /// The selected item is ignored; this always opens the user search page.
        /// </summary>
        private async void PesquisarCommandCall(ConversaMobileModel item)
        {
            try
            {
                var page = new BuscarUsuarios();
                await App.Navigation.PushAsync(page);
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "PesquisarCommandCall", excpt);
            }
        }

        /// <summary>
        /// Builds an action sheet for one row, loading each 48x48 icon in turn before adding its
        /// option.
        /// </summary>
        private async void MenuCommandCall(ConversaMobileModel item)
        {
            try
            {
                var config = new ActionSheetConfig();
                config.SetCancel(FormatHelper.GetString("Cancelar"), null);
                // The profile option is always present; its label depends on whether the row is a
                // person or a group.
                config.Add(item.Tipo == TipoConversa.Pessoa ? FormatHelper.GetString("ExibirPerfil") : FormatHelper.GetString("InformacoeDeGrupo"),
                            () => this.PerfilCommandCall(item),
                            await BitmapLoader.Current.LoadFromResource("user_perfil_black", 48, 48));
                // Favorite and block are offered only for person rows with a non-zero id; clearing
                // the conversation is offered for every row.
                if (item.Id != 0 && item.Tipo == TipoConversa.Pessoa)
                    config.Add(FormatHelper.GetString("AdicionarFavorito"),
                                () => this.AdicionarFavoritoCommandCall(item),
                                await BitmapLoader.Current.LoadFromResource("favorito_add_black", 48, 48));
                config.Add(FormatHelper.GetString("LimparConversa"),
                            () => this.LimparConversaCommandCall(item),
                            await BitmapLoader.Current.LoadFromResource("del_msg_black", 48, 48));
                if (item.Id != 0 && item.Tipo == TipoConversa.Pessoa)
                    config.Add(FormatHelper.GetString("BloquearUsuario"),
                                () => this.BloquearCommandCall(item),
                                await BitmapLoader.Current.LoadFromResource("block_user_black", 48, 48));

                // The sheet is shown without awaiting; each option's action runs the matching
                // handler directly with the same item.
                UserDialogs.Instance.ActionSheet(config);
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "MenuCommandCall", excpt);
            }
        }

        /// <summary>
        /// Person rows open the user profile, any other type opens the group profile; both receive
        /// the row id as PageItem.Codigo.
        /// </summary>
        private async void PerfilCommandCall(ConversaMobileModel item)
        {
            try
            {
                if (item.Tipo == TipoConversa.Pessoa)
                {
                    var page = new PerfilUsuarioView();
                    page.BindingContext = new PageItem { Codigo = item.Id };
                    await App.Navigation.PushModalAsync(page);
                }
                else
                {
                    var page = new PerfilGrupoViewPage();
                    page.BindingContext = new PageItem { Codigo = item.Id };
                    await App.Navigation.PushModalAsync(page);
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "PerfilCommandCall", excpt);
            }
        }

        /// <summary>
        /// Needs connectivity: when offline a 2000 ms error toast is shown and nothing else
        /// happens.
        /// </summary>
        private async void AdicionarFavoritoCommandCall(ConversaMobileModel item)
        {
            try
            {
                var isOnline = await App.UnitOfWork.IsOnline();
                if (!isOnline)
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                using (FavoritoMobileService servico = new FavoritoMobileService(App.UnitOfWork))
                {
                    var usuario = servico.Obter(item.Id);
                    // A local favorite record flagged Apagado counts as absent, so a removed
                    // favorite can be added again.
                    if (usuario != null && !usuario.Apagado)
                    {
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("UsuarioJaFavorito"), FormatHelper.GetString("AdicionarFavorito"), FormatHelper.GetString("Ok"));
                        return;
                    }

                    var sucesso = await servico.Adicionar(item.Id);
                    if (!sucesso)
                    {
                        await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_AdicionarFavorito"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                        return;
                    }

                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_AdicionarFavorito"), 2000);
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "AdicionarFavoritoCommandCall", excpt);
            }
        }

        /// <summary>
        /// Asks for confirmation first, but only person rows go on to removal; for a group row a
        /// "yes" does nothing further.
        /// </summary>
        private async void LimparConversaCommandCall(ConversaMobileModel item)
        {
            try
            {
                var result = await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("Confirmar_LimparConversa"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao"));
                if (result && item.Tipo == TipoConversa.Pessoa)
                {
                    using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        var sucesso = await servico.RemoverConversa(item);
                        if (!sucesso)
                        {
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_LimparConversa"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                            return;
                        }

                        UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_LimparConversa"), 2000);
                    }
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "LimparConversaCommandCall", excpt);
            }
        }

        /// <summary>
        /// Blocking needs connectivity and is checked before the confirmation dialog is shown.
        /// </summary>
        private async void BloquearCommandCall(ConversaMobileModel item)
        {
            try
            {
                var isOnline = await App.UnitOfWork.IsOnline();
                if (!isOnline)
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                // On confirmation the user is blocked first and the conversation removed second;
                // removal runs only if the block succeeded, and either failure shows the same
                // error alert.
                var result = await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("Confirmar_BloquearUsuario"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao"));
                if (result)
                {
                    using (BloqueioMobileService servico = new BloqueioMobileService(App.UnitOfWork))
                    {
                        var sucesso = await servico.Bloquear(item.Id);
                        if (!sucesso)
                        {
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_BloquearUsuario"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                            return;
                        }
                    }
                    using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        var sucesso = await servico.RemoverConversa(item);
                        if (!sucesso)
                        {
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("Erro_BloquearUsuario"), FormatHelper.GetString("Erro"), FormatHelper.GetString("Ok"));
                            return;
                        }
                    }

                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_BloquearUsuario"), 2000);
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "BloquearCommandCall", excpt);
            }
        }

        /// <summary>
        /// Waits 250 ms, then replaces Items with a freshly listed collection for the conversation
        /// type and sets the header.
        /// </summary>
        public async void Init()
        {
            try
            {
                await Task.Delay(250);
                using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                {
                    switch (this.TipoConversa)
                    {
                        case TipoConversa.Pessoa:
                            // Assigning a new collection runs the Items setter, which enables
                            // synchronization for it.
                            this.Items = new ObservableCollection<ConversaMobileModel>(await servico.ListarConversas());
                            break;
                        case TipoConversa.Grupo:
                            this.Items = new ObservableCollection<ConversaMobileModel>(await servico.ListarConversasGrupo());
                            break;
                    }

                    // Runs inside the using block, after Items is set, so the header reflects the
                    // loaded list.
                    this.ConfiguraHeader();
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "Init", excpt);
            }
        }

        /// <summary>
        /// Three outcomes: rows present and a header shown clears it; no rows sets the empty view
        /// keyed "SemConversas" or "SemGrupos"; rows present with no header changes nothing. Items
        /// must not be null here.
        /// </summary>
        private void ConfiguraHeader()
        {
            try
            {
                if (this.Header != null && this.Items.Any())
                {
                    this.Header = null;
                }
                else if (!this.Items.Any())
                {
                    this.Header = new WeldeliaHeaderEmpty(this.TipoConversa == TipoConversa.Pessoa ? "SemConversas" : "SemGrupos");
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "ConfiguraHeader", excpt);
            }
        }

        /// <summary>
        /// Merges one conversation record into Items; rows of another type are ignored before
        /// taking the lock.
        /// </summary>
        private void AtualizarItem(ConversaMobileModel item)
        {
            if (item.Tipo != this.TipoConversa)
                return;

            // Locks the same object that the collection synchronization callback locks.
            lock (this.Items)
            try
            {
                var itemExistente = this.Items.FirstOrDefault(p => p.Id == item.Id);
                if (itemExistente != null)
                {
                    // A deletion flag on an update removes the row. An update for a row that is
                    // not listed is inserted below, unless flagged as deleted.
                    if (item.Apagado)
                    {
                        this.Items.Remove(itemExistente);
                    }
                    else
                    {
                        // A row is repositioned only when both last messages exist and their
                        // creation dates differ; otherwise only its data is refreshed.
                        if (item.UltimaMensagem != null && itemExistente.UltimaMensagem != null && item.UltimaMensagem.DataCriacao != itemExistente.UltimaMensagem.DataCriacao)
                        {
                            int index = 0;
                            // Despite its name, this holds the row's current position, the source
                            // of the Move.
                            var indexDestino = this.Items.IndexOf(itemExistente);
                            // Finds the last row, in newest-first order, whose last message is
                            // strictly newer than the incoming one, and targets the slot just
                            // below it. With no newer row the target stays 0, so the
                            // conversation moves to the top. Rows with no last message compare as
                            // not newer and never become the target.
                            var proximo = this.Items.OrderByDescending(p => p.UltimaMensagem?.DataCriacao).ThenByDescending(p => p.DataAtualizacao).LastOrDefault(p => p.UltimaMensagem?.DataCriacao > item.UltimaMensagem.DataCriacao);
                            if (proximo != null)
                            {
                                // When the anchor sits above the row, removing the row leaves the
                                // anchor in place, so the slot is one below it; when the anchor
                                // sits below, its index already becomes the right slot after
                                // removal. Example: rows A(10), B(8), C(5) and C receives a
                                // message at 9: current index 2, anchor A at 0, 0 < 2 so target 1,
                                // giving A, C, B. If A instead drops to 6: anchor B at 1, not
                                // below 0, target 1, giving B, A, C.
                                index = this.Items.IndexOf(proximo);
                                if (index < indexDestino)
                                    index++;
                            }

                            // The listed instance stays in the collection and receives the
                            // incoming values; only its position may change afterwards.
                            MobileServices.Base.BaseMobileService.CopiarPropriedades(item, itemExistente);
                            
                            // The Move is skipped when the computed slot equals the current one,
                            // for example when the row itself is the anchor.
                            if (this.Items.IndexOf(itemExistente) != index)
                                this.Items.Move(indexDestino, index);
                        }
                        else
                        {
                            // Same dates or a missing last message: the row keeps its place and
                            // only its data is copied.
                            MobileServices.Base.BaseMobileService.CopiarPropriedades(item, itemExistente);
                        }
                    }
                }
                else if (!item.Apagado)
                {
                    // New rows without a last message go to the top.
                    int index = 0;
                    if (item.UltimaMensagem != null)
                    {
                        var proximo = this.Items.OrderByDescending(p => p.UltimaMensagem?.DataCriacao).ThenByDescending(p => p.DataAtualizacao).LastOrDefault(p => p.UltimaMensagem?.DataCriacao > item.UltimaMensagem.DataCriacao);
                        if (proximo != null)
                        {
                            // The new row is not yet in the list, so the slot is simply one below
                            // the anchor. Example: rows A(10), B(8) and a new row at 9: anchor A
                            // at 0, insert at 1, giving A, new, B.
                            index = this.Items.IndexOf(proximo) + 1;
                        }
                    }

                    this.Items.Insert(index, item);
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "AtualizarItem", excpt);
            }
        }

        /// <summary>
        /// Single-conversation entry point; updates are dropped before Init has created Items and
        /// for id 0.
        /// </summary>
        public void UpdateItem(ConversaMobileModel item)
        {
            try
            {
                if (this.Items == null || item.Id == 0)
                    return;

                // Count before the merge, used to detect an empty to non-empty change or the
                // reverse.
                var oldCount = this.Items.Count;

                // On iOS only, posts to the main thread a call that turns off iOS animation when
                // no conversation is active; any exception there is swallowed.
                Device.OnPlatform(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (MensagemMobileService.ConversaAtiva == null)
                            {
                                App.WeldeliaService.EnabledAnimationIOS(false);
                            }
                        }
                        catch { }
                    });
                });

                // The merge runs on the calling thread, not on the main-thread queue posted above.
                this.AtualizarItem(item);
                // Example: 0 rows before and 1 after reruns ConfiguraHeader; 3 before and 4 after
                // does not.
                if ((oldCount == 0 && this.Items.Count > 0) || (oldCount > 0 && this.Items.Count == 0))
                {
                    this.ConfiguraHeader();
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", excpt);
            }
        }

        /// <summary>
        /// Message entry point: ignores messages of another conversation type or with ConversaId 0,
        /// then looks up the owning conversation.
        /// </summary>
        public void UpdateItem(MensagemMobileModel item)
        {
            if (this.Items == null || item.TipoConversa != this.TipoConversa || item.ConversaId == 0)
                return;

            try
            {
                using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                {
                    // A conversation the service cannot find is skipped; a found one goes through
                    // the checks of the conversation overload.
                    var conversa = servico.ObterConversa(item.TipoConversa, item.ConversaId);
                    if (conversa != null)
                        this.UpdateItem(conversa);
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", excpt);
            }
        }

        /// <summary>
        /// Batch version of the conversation overload: keeps only rows of this type with a positive
        /// id and returns early when none remain.
        /// </summary>
        public void UpdateList(IList<ConversaMobileModel> lista)
        {
            if (this.Items == null)
                return;

            var oldCount = this.Items.Count;

            lista = lista.Where(p => p.Tipo == this.TipoConversa && p.Id > 0).ToList();

            if (!lista.Any())
                return;

            try
            {
                // Rows are merged one at a time in list order, so later entries are positioned
                // against the result of earlier ones.
                foreach (var item in lista)
                {
                    this.AtualizarItem(item);
                }

                // The header check runs once for the whole batch, comparing counts before and
                // after all merges.
                if ((oldCount == 0 && this.Items.Count > 0) || (oldCount > 0 && this.Items.Count == 0))
                {
                    this.ConfiguraHeader();
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "UpdateList", excpt);
            }
        }

        /// <summary>
        /// Reduces a batch of messages to the conversations they belong to, then hands them to the
        /// conversation batch overload.
        /// </summary>
        public void UpdateList(IList<MensagemMobileModel> lista)
        {
            if (this.Items == null)
                return;

            lista = lista.Where(p => p.TipoConversa == this.TipoConversa && p.ConversaId > 0).ToList();

            if (!lista.Any())
                return;

            try
            {
                using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                {
                    var listaConversa = new List<ConversaMobileModel>();
                    // Anonymous types compare by value, so each (type, conversation id) pair is
                    // looked up once; messages for conversations 5, 5 and 7 cause two lookups.
                    foreach (var item in lista.Select(p => new { p.TipoConversa, p.ConversaId }).Distinct())
                    {
                        var entry = servico.ObterConversa(item.TipoConversa, item.ConversaId);
                        if (entry != null)
                            listaConversa.Add(entry);
                    }

                    // The returned conversations are filtered again by type and id inside that
                    // overload.
                    this.UpdateList(listaConversa);
                }
            }
            catch (Exception excpt)
            {
                ErrorHelper.TratarErro(this, "UpdateList", excpt);
            }
        }
    }
}
