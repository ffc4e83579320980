/*
 * Backs a page for picking a person to invite. Init loads favorites, recent conversations and
 * group conversation members into a flat Cache, splits them into titled groups, and starts a
 * background fetch that appends up to 25 server users to a trailing nearby-users group. Once Init
 * has set Iniciado, each change to TextoPesquisa clears the list and defers Pesquisar to a timer.
 * Pesquisar regroups the filtered Cache and repeats the server fetch with the keyword. Choosing a
 * person hands it to Parent and closes the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Weldelia.Mobile.Views.Base;
using DLToolkit.PageFactory;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileModels.Interfaces;
using Weldelia.Mobile.MobileServices;
using Weldelia.Models.Base;
using Weldelia.Mobile.Library;
using Weldelia.Models.Usuario;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class SelecionarPessoasViewModel : BasePageModel
    {
        /// <summary>
        /// Receives the chosen person in SelecionarCommandCall. It must also be an
        /// AgendaTabConvidadosViewModel, because UsuariosJaConvidados casts it to read the invited
        /// list; any other implementation throws InvalidCastException while loading or searching,
        /// which ErrorHelper then receives.
        /// </summary>
        public IParentSelector<UsuarioMobileModel> Parent { get; set; }

        #region DisplayMembers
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
        /// <summary>
        /// Before Init sets Iniciado, changes are only stored. After that, each change stops the
        /// timer, clears Items (which brings back the loading header) and the footer, then starts
        /// the timer again, so the search runs from the timer callback rather than on every
        /// keystroke.
        /// </summary>
        public string TextoPesquisa
        {
            get { return GetField<string>(); }
            set
            {
                SetField(value);
                if (Iniciado)
                {
                    TimerPesquisa.Stop();
                    if (Items != null)
                        Items = null;
                    if (Footer != null)
                        Footer = null;
                    TimerPesquisa.Start();
                }
            }
        }
        public ICommand CancelCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        public ICommand SelecionarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        /// <summary>
        /// A non-null header is a loading or empty placeholder, so IsGroup is true only while
        /// Header is null and the grouped list itself is meant to show.
        /// </summary>
        public View Header
        {
            get { return GetField<View>(); }
            set
            {
                SetField(value);
                IsGroup = value == null;
            }
        }
        public View Footer
        {
            get { return GetField<View>(); }
            set { SetField(value); }
        }
        public bool Iniciado
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }

        public bool IsGroup
        {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }
        #endregion

        #region ObservableFields
        /// <summary>
        /// Flat list of every locally sourced person from Init. Each entry's FonteUsuario holds the
        /// localized title of its group, and Init and Pesquisar use that value to split the list
        /// back into groups.
        /// </summary>
        public IList<UsuarioMobileModel> Cache
        {
            get { return GetField<IList<UsuarioMobileModel>>(); }
            set { SetField(value); }
        }
        /// <summary>
        /// Setting a list clears the header and registers the list for synchronization with a
        /// callback that runs each access under a lock on the list. This is needed because
        /// BuscarPessoasProximas adds to it from a task started with Task.Factory.StartNew. Setting
        /// null puts the loading header back.
        /// </summary>
        public ObservableCollection<Grouping<string, UsuarioMobileModel>> Items
        {
            get { return GetField<ObservableCollection<Grouping<string, UsuarioMobileModel>>>(); }
            set
            {
                if (value != null)
                {
                    Header = null;
                    BindingBase.EnableCollectionSynchronization(
                            value,
                            null,
                            (IEnumerable list, object context, Action action, bool writeAccess) =>
                            {
                                lock (list)
                                {
                                    action();
                                }
                            });
                }
                else
                    Header = new WeldeliaHeaderLoad();
                SetField(value);
            }
        }
        #endregion

        #region Timer Pesquisa Global
        public WeldeliaTimer TimerPesquisa { get; set; }
        #endregion

        /// <summary>
        /// People already invited. Favorites, recent conversations and server results are filtered
        /// by matching their UsuarioId against each candidate's id.
        /// </summary>
        private IList<CompromissoUsuarioMobileModel> UsuariosJaConvidados
        {
            get { return (((AgendaTabConvidadosViewModel)Parent)).Convidados; }
        }

        /// <summary>
        /// The page starts with the loading header, and the search timer calls Pesquisar at a 500
        /// ms interval.
        /// </summary>
        public SelecionarPessoasViewModel()
        {
            try
            {
                Titulo = FormatHelper.GetString("SelecionarPessoas");
                Icone = "menu_agenda";
                Header = new WeldeliaHeaderLoad();
                CancelCommand = new PageFactoryCommand(CancelCommandCall);
                SelecionarCommand = new PageFactoryCommand<UsuarioMobileModel>(SelecionarCommandCall);
                TimerPesquisa = new WeldeliaTimer(TimeSpan.FromMilliseconds(500), Pesquisar);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        /// <summary>
        /// Parent must be set before this runs. The groups are built in a fixed order (favorites,
        /// recent conversations, group users, then nearby users last). The server fetch starts
        /// before Iniciado is set, so search text typed earlier never runs Pesquisar against a
        /// Cache that is still null.
        /// </summary>
        public async void Init()
        {
            try
            {
                await Task.Delay(500);
                Cache = new List<UsuarioMobileModel>();
                var Lista = new ObservableCollection<Grouping<string, UsuarioMobileModel>>();

                #region Favoritos
                using (var servico = new FavoritoMobileService(App.UnitOfWork))
                {
                    var FavoritosResponse = await servico.Listar();
                    var Favoritos = FavoritosResponse.
                                    Where(f => !UsuariosJaConvidados.Any(x => x.UsuarioId == f.UsuarioFavoritoId)).
                                    ToList();

                    if (Favoritos.Any())
                    {
                        foreach (UsuarioFavoritoModel usuario in Favoritos)
                            Cache.Add(new UsuarioMobileModel
                            {
                                Id = usuario.UsuarioFavoritoId,
                                Nome = usuario.Nome,
                                Foto = usuario.Foto,
                                FotoMobile = usuario.Foto,
                                DataAtualizacao = usuario.DataAtualizacao,
                                FonteUsuario = FormatHelper.GetString("Favoritos"),
                            });
                        // Grouping enumerates the Where query in its constructor, so each group
                        // holds a snapshot of the matching Cache entries at this point, and later
                        // additions to Cache do not appear in it.
                        Lista.Add(new Grouping<string, UsuarioMobileModel>(
                                  FormatHelper.GetString("Favoritos"),
                                  Cache.Where(p => p.FonteUsuario == FormatHelper.GetString("Favoritos"))));
                    }
                }
                #endregion

                #region Conversas Recentes
                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    var ConversaReponse = await servico.ListarConversas(offline: true);
                    var Conversas = ConversaReponse.
                                    Where(c => !UsuariosJaConvidados.Any(x => x.UsuarioId == c.Id)).
                                    ToList();
                    if (Conversas.Any())
                    {
                        foreach (ConversaMobileModel conversa in Conversas)
                            Cache.Add(new UsuarioMobileModel
                            {
                                Id = conversa.Id,
                                Nome = conversa.Titulo,
                                Foto = conversa.Foto,
                                FotoMobile = conversa.Foto,
                                OnLine = conversa.OnLine,
                                DataAtualizacao = conversa.DataAtualizacao,
                                FonteUsuario = FormatHelper.GetString("ConversasRecentes")
                            });
                        Lista.Add(new Grouping<string, UsuarioMobileModel>(
                                 FormatHelper.GetString("ConversasRecentes"),
                                 Cache.Where(p => p.FonteUsuario == FormatHelper.GetString("ConversasRecentes"))));
                    }
                }
                #endregion

                #region Usuários dos grupos
                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    var ConversaGrupoReponse = await servico.ListarConversasGrupo(offline: true);
                    // Unlike the two sections above, these entries are not filtered against
                    // UsuariosJaConvidados.
                    var ConversaGrupo = ConversaGrupoReponse.ToList();
                    if (ConversaGrupo.Any())
                    {
                        foreach (ConversaMobileModel conversa in ConversaGrupo)
                            Cache.Add(new UsuarioMobileModel
                            {
                                Id = conversa.Id,
                                Nome = conversa.Titulo,
                                Foto = conversa.Foto,
                                FotoMobile = conversa.Foto,
                                OnLine = conversa.OnLine,
                                DataAtualizacao = conversa.DataAtualizacao,
                                FonteUsuario = FormatHelper.GetString("UsuariosDoGrupo")
                            });
                        Lista.Add(new Grouping<string, UsuarioMobileModel>(
                                FormatHelper.GetString("UsuariosDoGrupo"),
                                Cache.Where(p => p.FonteUsuario == FormatHelper.GetString("UsuariosDoGrupo"))));
                    }
                }
                #endregion

                Header = Lista.Any() ? null : new WeldeliaHeaderEmpty();
                // The nearby-users group is always added last and starts empty.
                // BuscarPessoasProximas fills it through Last(), so it must stay the final group.
                Lista.Add(new Grouping<string, UsuarioMobileModel>(
                        FormatHelper.GetString("UsuariosProximos"), new List<UsuarioMobileModel>()));
                Items = Lista;
                // The "more results" footer stays until BuscarPessoasProximas gets its response
                // and clears it.
                Footer = new WeldeliaFooterMaisResultados();

                // This call is not awaited. BuscarPessoasProximas is async void, so the task from
                // StartNew completes at its first await, and its errors are handled inside the
                // method.
                Task.Factory.StartNew(BuscarPessoasProximas);
                Iniciado = true;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex);
            }
        }

        #region Commands
        /// <summary>
        /// Clearing the text goes through the TextoPesquisa setter, so once Iniciado is set it
        /// triggers a new search. An empty string matches every name in Pesquisar, so all cached
        /// people come back.
        /// </summary>
        private void CancelCommandCall()
        {
            TextoPesquisa = string.Empty;
        }

        /// <summary>
        /// Hands the chosen person to Parent and then closes this page. A failure in either step
        /// goes to ErrorHelper.
        /// </summary>
        private void SelecionarCommandCall(UsuarioMobileModel item)
        {
            try
            {
                Parent.SelecionarItem(item);
                PageFactory.PopPageAsync(false, true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "SelecionarCommandCall", ex);
            }
        }
        #endregion

        /// <summary>
        /// Fetches the first 25 server users that match the trimmed search text, or any users when
        /// the text is empty, and appends those not yet invited to the last group of Items.
        /// </summary>
        private async void BuscarPessoasProximas()
        {
            try
            {
                if (Items == null)
                    return;

                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    var Config = new ListConfigModel<UsuarioMobileModel>();
                    if (!string.IsNullOrEmpty(TextoPesquisa))
                        Config.Keyword = TextoPesquisa.Trim();
                    Config.FirstRecord = 0;
                    Config.RecordsPerPage = 25;

                    // The list is captured before the await. If Items is replaced or cleared in
                    // the meantime by a new search or by typing, ReferenceEquals fails and the
                    // stale results are dropped instead of being added to a list that is no longer
                    // shown.
                    var ListaAtual = Items;
                    var ResponseMoreUsuarios = await servico.ListarUsuarios(Config);
                    if (ListaAtual == null || !ReferenceEquals(ListaAtual, Items))
                        return;
                    var MoreUsuarios = ResponseMoreUsuarios.
                                    Where(c => !UsuariosJaConvidados.Any(x => x.UsuarioId == c.Id)).
                                    ToList();

                    Footer = null;
                    // If there are no new people and only the empty nearby group is present (so
                    // nothing matched locally either), the list is replaced by an empty one. The
                    // empty header is set afterwards because the Items setter clears the header
                    // first.
                    if (MoreUsuarios.Any())
                        foreach (UsuarioMobileModel pessoa in MoreUsuarios)
                            ListaAtual.Last().Add(pessoa);
                    else
                        if (Items?.Count == 1)
                    {
                        Items = new ObservableCollection<Grouping<string, UsuarioMobileModel>>();
                        Header = new WeldeliaHeaderEmpty();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "BuscarPessoasProximas", ex);
            }
        }

        /// <summary>
        /// Stops the timer, then rebuilds the groups from Cache only, keeping in each source group
        /// the names that contain the search text, ignoring case. For example, "ana" matches
        /// "Mariana" and "ANA". A source with no match is left out entirely, the empty nearby group
        /// is appended last, and the server fetch starts again with the keyword.
        /// </summary>
        private void Pesquisar()
        {
            try
            {
                TimerPesquisa.Stop();

                var Lista = new ObservableCollection<Grouping<string, UsuarioMobileModel>>();

                if (Cache.Any(p => p.FonteUsuario == FormatHelper.GetString("Favoritos") && p.Nome.ToLower().Contains(TextoPesquisa.ToLower())))
                    Lista.Add(new Grouping<string, UsuarioMobileModel>(
                                FormatHelper.GetString("Favoritos"),
                                Cache.Where(p => p.FonteUsuario == FormatHelper.GetString("Favoritos") && p.Nome.ToLower().Contains(TextoPesquisa.ToLower()))));

                if (Cache.Any(p => p.FonteUsuario == FormatHelper.GetString("ConversasRecentes") && p.Nome.ToLower().Contains(TextoPesquisa.ToLower())))
                    Lista.Add(new Grouping<string, UsuarioMobileModel>(
                               FormatHelper.GetString("ConversasRecentes"),
                               Cache.Where(p => p.FonteUsuario == FormatHelper.GetString("ConversasRecentes") && p.Nome.ToLower().Contains(TextoPesquisa.ToLower()))));

                if (Cache.Any(p => p.FonteUsuario == FormatHelper.GetString("UsuariosDoGrupo") && p.Nome.ToLower().Contains(TextoPesquisa.ToLower())))
                    Lista.Add(new Grouping<string, UsuarioMobileModel>(
                                FormatHelper.GetString("UsuariosDoGrupo"),
                                Cache.Where(p => p.FonteUsuario == FormatHelper.GetString("UsuariosDoGrupo") && p.Nome.ToLower().Contains(TextoPesquisa.ToLower()))));

                Lista.Add(new Grouping<string, UsuarioMobileModel>(
                        FormatHelper.GetString("UsuariosProximos"), new List<UsuarioMobileModel>()));
                Items = Lista;
                Footer = new WeldeliaFooterMaisResultados();

                Task.Factory.StartNew(BuscarPessoasProximas);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Pesquisar", ex);
            }
        }
    }
}
