/*
 * Keeps the app's local configuration and reference data in step with the server API, and drives
 * the app-wide sync of feature modules. A single ConfiguracaoModel row is read from the local
 * database, fetched from Configuracao/ObterConfiguracao when missing or refreshed in the
 * background when present, and rewritten when the app version changes. States are cached locally
 * after their first fetch, cities are always read online, and additional registries and fields are
 * pulled incrementally from their newest DataAtualizacao. SincronizarGeral and
 * SincronizarPendencias call the other module services in a fixed order, checking the SignalR
 * connection between steps. Both share the static Sincronizando flag with Sincronizar, so a run
 * started while the flag is set returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.CadastroAdicional;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Usuario;

using EmpresaMobileModel = Weldelia.Models.Empresa.EmpresaMobileModel;

namespace Weldelia.Mobile.MobileServices
{
    /// <summary>
    /// DbConnection, UnitOfWork, GetApiReturn, PostApiReturn and GravaErro come from
    /// BaseMobileService; every method here reaches the local database or the server only through
    /// them.
    /// </summary>
    public class ConfiguracaoMobileService : BaseMobileService
    {
        #region Constructors

        /// <summary>
        /// Passes false to TableCreate for the five tables this service reads, so that they exist
        /// before any query. VersaoNova passes true instead, for a wider set that also covers
        /// conversation, message, attachment, publication and appointment tables.
        /// </summary>
        public ConfiguracaoMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            TableCreate(typeof(ConfiguracaoModel), false);
            TableCreate(typeof(EstadoModel), false);
            TableCreate(typeof(CadastroAdicionalModel), false);
            TableCreate(typeof(CadastroAdicionalItemModel), false);
            TableCreate(typeof(CampoAdicionalModel), false);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called by VerificarConfiguracoes when the stored Versao is missing or differs from the
        /// running one. The tables are handled first, then the configuration row is rebuilt and
        /// stamped with the new version.
        /// </summary>
        public async Task VersaoNova(string versao)
        {
            TableCreate(typeof(ConfiguracaoModel), true);
            TableCreate(typeof(ConversaMobileModel), true);
            TableCreate(typeof(MensagemMobileModel), true);
            TableCreate(typeof(AnexoModel), true);
            TableCreate(typeof(PublicacaoMobileModel), true);
            TableCreate(typeof(CompromissoMobileModel), true);
            TableCreate(typeof(CadastroAdicionalModel), true);
            TableCreate(typeof(CadastroAdicionalItemModel), true);
            TableCreate(typeof(CampoAdicionalModel), true);

            // Obter may already sync from the server when the table is empty. The default model
            // below is built only when that still yields nothing, for example while offline.
            var config = await Obter();
            config = config ?? new ConfiguracaoModel()
            {
                S3Path = "https://s3.amazonaws.com/example-bucket/small/",
                S3Key = "YOUR_S3_ACCESS_KEY",
                S3Secret = "YOUR_S3_SECRET_KEY",
                TempoSessao = 1444
            };
            // Stamping the version means the next VerificarConfiguracoes with the same string sees
            // a match and only starts a background sync.
            config.Versao = versao;
            // Salvar deletes every ConfiguracaoModel row before inserting, so the table ends up
            // with just this one.
            Salvar(config);
        }

        /// <summary>
        /// Returns the first stored configuration at once when there is one, and starts Sincronizar
        /// without awaiting it so the row is refreshed in the background. With no local row it
        /// awaits the sync and reads again, so the result can still be null if the device is
        /// offline or the server call fails.
        /// </summary>
        public async Task<ConfiguracaoModel> Obter()
        {
            var result = DbConnection.ObterPrimeiro<ConfiguracaoModel>();
            if (result != null)
                Task.Factory.StartNew(()=> Sincronizar());
            else
            {
                await Sincronizar();
                result = DbConnection.ObterPrimeiro<ConfiguracaoModel>();
            }
            return result;
        }

        /// <summary>
        /// Decides between a full rebuild and a plain refresh. A null row or a Versao different
        /// from the argument, for example "2.1" stored and "2.2" passed, runs VersaoNova; a match
        /// only starts Sincronizar in the background.
        /// </summary>
        public async Task VerificarConfiguracoes(string versao)
        {
            var result = DbConnection.ObterPrimeiro<ConfiguracaoModel>();
            if (result == null || result.Versao != versao)
                await VersaoNova(versao);
            else
                Task.Factory.StartNew(() => Sincronizar());
        }

        /// <summary>
        /// Exceptions are logged through GravaErro and not rethrown, so callers get no signal that
        /// the save failed.
        /// </summary>
        public void Salvar(ConfiguracaoModel item)
        {
            try
            {
                DbConnection.RemoverTodos<ConfiguracaoModel>();
                DbConnection.Salvar(item);
            }
            catch (Exception ex)
            {
                GravaErro(this, "Salvar", ex);
            }
        }

        /// <summary>
        /// Calls the server's ping endpoint without authorization and returns its boolean Result,
        /// or false when the call does not succeed.
        /// </summary>
        public async Task<bool> Ping()
        {
            try
            {
                // Starts as false so the method answers false unless the continuation replaces it
                // with the server's reply.
                var returnValue = new ReturnBooleanModel(false);
                await GetApiReturn<ReturnBooleanModel>("Configuracao/Ping", TipoAutorizacao.SemAutorizacao).
                      ContinueWith(task =>
                      {
                          if (task.IsCanceled || task.IsFaulted)
                              returnValue = new ReturnBooleanModel(false)
                              {
                                  ErrCode = 1,
                                  Message = task.Exception.Message
                              };

                          // IsCompleted is also true for faulted and canceled tasks, so a failed
                          // request reaches task.Result. The exception that raises surfaces at the
                          // await, and the catch turns it into false.
                          if (task.IsCompleted)
                              returnValue = task.Result;
                      });
                return returnValue.Result;
            }
            catch { return false; }
        }

        /// <summary>
        /// Same request pattern as Ping, but posts the connection id with user authorization to the
        /// TestarHub endpoint and returns the server's boolean answer.
        /// </summary>
        public async Task<bool> TestarHub(string connectId)
        {
            try
            {
                var returnValue = new ReturnBooleanModel(false);
                await PostApiReturn<ReturnBooleanModel>("Configuracao/TestarHub", TipoAutorizacao.SomenteUsuario,
                                                        new ParameterStringModel(connectId)).
                      ContinueWith(task =>
                      {
                          if (task.IsCanceled || task.IsFaulted)
                              returnValue = new ReturnBooleanModel(false)
                              {
                                  ErrCode = 1,
                                  Message = task.Exception.Message
                              };

                          if (task.IsCompleted)
                              returnValue = task.Result;
                      });
                return returnValue.Result;
            }
            catch { return false; }
        }

        /// <summary>
        /// States are fetched from the server only while the local table is empty. After the first
        /// successful fetch the cached list is returned whole, whatever pais is passed.
        /// </summary>
        public async Task<List<EstadoModel>> ListarEstados(string pais)
        {
            var lista = DbConnection.Listar<EstadoModel>();
            if (!lista.Any())
            {
                var online = await UnitOfWork.IsOnline();
                // Offline with an empty cache gives an empty list rather than an error.
                if (!online)
                    return new List<EstadoModel>();

                var parameter = new ParameterStringModel(pais);
                var result = await PostApiReturn<ReturnListModel<EstadoModel>>("Configuracao/ListarEstados", TipoAutorizacao.SemAutorizacao, parameter);
                if (result.IsError)
                    return new List<EstadoModel>();
                // The fetched list is stored before returning, so later calls are served from the
                // database.
                DbConnection.SalvarLista(result.List);
                return result.List.OrderBy(p => p.Nome).ToList();
            }
            return lista.OrderBy(p => p.Nome).ToList();
        }

        /// <summary>
        /// Cities are never cached: every call needs a connection and returns an empty list when
        /// offline or on an API error.
        /// </summary>
        public async Task<List<CidadeModel>> ListarCidades(long estadoId, string nome, int registroInicial, int quantidade)
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
                return new List<CidadeModel>();
            // Paging is done by the server. With registroInicial 0 and quantidade 20 the request
            // asks for the first twenty cities of the state that match nome.
            var getData = new ListConfigModel<CidadeModel>();
            getData.Keyword = nome;
            getData.ObjectFilter.EstadoId = estadoId;
            getData.FirstRecord = registroInicial;
            getData.RecordsPerPage = quantidade;
            var result = await PostApiReturn<ReturnListModel<CidadeModel>>("Configuracao/ListarCidades", TipoAutorizacao.SemAutorizacao, getData);
            if (result.IsError)
                return new List<CidadeModel>();
            return result.List;
        }

        /// <summary>
        /// Reads only active, non-deleted registries sorted by Nome. Each one's Itens list is
        /// filled from the item table with its non-deleted items ordered by OrdemExibicao.
        /// </summary>
        public List<CadastroAdicionalModel> ListarCadastrosAdicionais()
        {
            var lista = DbConnection.Listar<CadastroAdicionalModel>(p => !p.Apagado && p.Ativo).OrderBy(p => p.Nome).ToList();
            foreach (var item in lista)
            {
                item.Itens.AddRange(DbConnection.Listar<CadastroAdicionalItemModel>(
                    p => !p.Apagado && p.CadastroAdicionalId == item.Id).OrderBy(x => x.OrdemExibicao).ToList());
            }
            return lista.OrderBy(p => p.Nome).ToList();
        }

        /// <summary>
        /// Returns active, non-deleted additional fields from the local table only, sorted by
        /// Label.
        /// </summary>
        public List<CampoAdicionalModel> ListarCamposAdicionais()
        {
            return DbConnection.Listar<CampoAdicionalModel>(p => !p.Apagado && p.Ativo).OrderBy(p => p.Label).ToList();
        }

        /// <summary>
        /// Incremental pull of additional registries. It does nothing offline, and errors are
        /// logged rather than thrown.
        /// </summary>
        public async Task SincronizarCadastrosAdicionais()
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
                return;

            try
            {
                // The newest local DataAtualizacao becomes the request's Date. An empty table
                // leaves Date null, which asks the server for the whole list.
                var ultimo = DbConnection.Listar<CadastroAdicionalModel>("SELECT * FROM CadastroAdicionalModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();
                var getData = new ParameterDateModel { Date = null };
                if (ultimo != null)
                    getData.Date = ultimo.DataAtualizacao;

                var result = await PostApiReturn<ReturnListModel<CadastroAdicionalModel>>("Configuracao/ListarCadastrosAdicionais", TipoAutorizacao.SomenteUsuario, getData);
                if (result.IsError)
                    return;

                // A server row is written when it is missing locally or when its DataAtualizacao
                // differs from the stored one. Its child items are saved with it, so a changed
                // registry also refreshes its items.
                foreach (var item in result.List)
                {
                    var constroller = DbConnection.Obter<CadastroAdicionalModel>(item.Id);
                    if (constroller == null)
                    {
                        DbConnection.Salvar(item);
                        DbConnection.SalvarLista(item.Itens);
                    }
                    else if (constroller.DataAtualizacao != item.DataAtualizacao)
                    {
                        DbConnection.Salvar(item);
                        DbConnection.SalvarLista(item.Itens);
                    }
                }
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
        }

        /// <summary>
        /// Same incremental pattern as SincronizarCadastrosAdicionais, for additional fields, which
        /// have no child items to store.
        /// </summary>
        public async Task SincronizarCamposAdicionais()
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
                return;

            try
            {
                var ultimo = DbConnection.Listar<CampoAdicionalModel>("SELECT * FROM CampoAdicionalModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();
                var getData = new ParameterDateModel { Date = null };
                if (ultimo != null)
                    getData.Date = ultimo.DataAtualizacao;

                var result = await PostApiReturn<ReturnListModel<CampoAdicionalModel>>("Configuracao/ListarCamposAdicionais", TipoAutorizacao.SomenteUsuario, getData);
                if (result.IsError)
                    return;

                foreach (var item in result.List)
                {
                    var constroller = DbConnection.Obter<CampoAdicionalModel>(item.Id);
                    if (constroller == null)
                        DbConnection.Salvar(item);
                    else if (constroller.DataAtualizacao != item.DataAtualizacao)
                        DbConnection.Salvar(item);
                }
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
        }

        /// <summary>
        /// Refreshes the stored configuration from the server. It shares the static Sincronizando
        /// flag with SincronizarGeral and SincronizarPendencias, so it returns immediately while
        /// any of them is running.
        /// </summary>
        public async Task Sincronizar()
        {
            if (Sincronizando)
                return;

            try
            {
                // The flag is set inside the try, so the finally clears it on every exit,
                // including the offline early return.
                Sincronizando = true;
                var online = await UnitOfWork.IsOnline();
                if (!online)
                    return;

                var result = await GetApiReturn<ReturnModel<ConfiguracaoModel>>("Configuracao/ObterConfiguracao", TipoAutorizacao.SemAutorizacao);
                // An API error is logged here through GravaErro with the server's message.
                if (result.IsError)
                {
                    var exception = new Exception(result.Message);
                    GravaErro(this, "Sincronizar", exception);
                }

                // The server's configuration carries no local app version, so the stored Versao is
                // copied onto it. Without this, VerificarConfiguracoes would see a mismatch and
                // rebuild the tables on the next start.
                var configBanco = DbConnection.ObterPrimeiro<ConfiguracaoModel>();
                if (configBanco != null)
                {
                    result.Entity.Versao = configBanco.Versao;
                }

                // The new row is saved before the old one is removed, so a reader (Obter) never
                // finds the table empty.
                DbConnection.Salvar(result.Entity);
                // Keeps only the row with the largest rowid, which is the one just saved, leaving
                // a single configuration row.
                if (configBanco != null)
                    DbConnection.Execute("DELETE FROM ConfiguracaoModel WHERE rowid < (SELECT MAX(rowid) FROM ConfiguracaoModel)");
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
            finally
            {
                Sincronizando = false;
            }
        }

        /// <summary>
        /// Static entry point for a full sync. It returns true without doing anything when a sync
        /// is already running, and false when the connection drops between steps or an exception is
        /// caught.
        /// </summary>
        public static async Task<bool> SincronizarGeral(IUnitOfWork unitOfWork, bool validarOnLine = true)
        {
            if (Sincronizando)
                return true;

            Sincronizando = true;
            try
            {
                // Pending errors are sent before anything else, through a separate instance built
                // on the same unit of work.
                using (var servico = new ConfiguracaoMobileService(unitOfWork))
                    await servico.EnviarErros();

                EmpresaMobileModel empresa;
                // The company's Modulos list decides which module steps run below; a module the
                // company lacks is skipped.
                using (var servico = new EmpresaMobileService(unitOfWork))
                    empresa = await servico.Obter(false);

                // This connection check is repeated before each step. It applies only when
                // validarOnLine is true and App.ConnectService exists, and it stops the run with
                // the SincDesconectado status text.
                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Conversa))
                {
                    using (var servico = new MensagemMobileService(unitOfWork))
                    {
                        // SincronizacaoStatus is set to a FormatHelper string naming the step just
                        // before that step's work starts.
                        SincronizacaoStatus = FormatHelper.GetString("SincConversa");
                        await servico.SincronizarConversas();
                    }
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Grupo))
                {
                    using (var servico = new MensagemMobileService(unitOfWork))
                    {
                        SincronizacaoStatus = FormatHelper.GetString("SincGrupos");
                        await servico.SincronizarConversasGrupo();
                    }
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Atendimento))
                {
                    using (var servico = new AtendimentoMobileService(unitOfWork))
                    {
                        SincronizacaoStatus = FormatHelper.GetString("SincAtendimento");
                        await servico.Sincronizar();
                        // Attendance sync is followed by a message sync through a new
                        // MensagemMobileService, called with 0.
                        await new MensagemMobileService(unitOfWork).SincronizarMensagems(0);
                    }
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Publicacao))
                {
                    using (var servico = new PublicacaoMobileService(unitOfWork))
                    {
                        SincronizacaoStatus = FormatHelper.GetString("SincPublicacao");
                        await servico.Sincronizar();
                    }
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Evento))
                {
                    using (var servico = new EventoMobileService(unitOfWork))
                    {
                        SincronizacaoStatus = FormatHelper.GetString("SincEventos");
                        await servico.Sincronizar();
                    }
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Agenda))
                {
                    using (var servico = new AgendaMobileService(unitOfWork))
                    {
                        SincronizacaoStatus = FormatHelper.GetString("SincAgenda");
                        await servico.SincronizarCategoria();
                        await servico.SincronizarCompromissos();
                    }
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                // Either the Favorito or the Bloqueio module triggers both the favorites sync and
                // the block sync.
                if (empresa.Modulos.Any(p => p.ModuloId == (long)ModuloSistema.Favorito || p.ModuloId == (long)ModuloSistema.Bloqueio))
                {
                    SincronizacaoStatus = FormatHelper.GetString("SincFavoritos");
                    using (var servico = new FavoritoMobileService(unitOfWork))
                        await servico.Sincronizar();
                    using (var servico = new BloqueioMobileService(unitOfWork))
                        await servico.Sincronizar();
                }

                if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    Sincronizando = false;
                    SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                    return false;
                }

                // Additional registries and fields are synced for every company, with no module
                // check, as the last step.
                using (var servico = new ConfiguracaoMobileService(unitOfWork))
                {
                    SincronizacaoStatus = FormatHelper.GetString("SincCamposAdic");
                    await servico.SincronizarCadastrosAdicionais();
                    await servico.SincronizarCamposAdicionais();
                }

                return true;
            }
            catch(Exception e)
            {
                // Exceptions from any step are passed to ErrorHelper.TratarErro with false and
                // turned into a false result; the finally still clears the flag.
                ErrorHelper.TratarErro(typeof(ConfiguracaoMobileService), "SincronizarGeral", e, false);
                return false;
            }
            finally
            {
                Sincronizando = false;
            }
        }

        /// <summary>
        /// Asks the server which modules have pending changes for the current user. It returns an
        /// empty list when offline, on an API error or on an exception, so callers cannot tell
        /// these cases apart from "nothing pending".
        /// </summary>
        public async Task<List<ModuloSistema>> ListarSincronizacaoPendente()
        {
            var pendencias = new List<ModuloSistema>();

            var online = await UnitOfWork.IsOnline();
            if (!online)
                return pendencias;

            try
            {
                var result = await GetApiReturn<ReturnModel<UsuarioSincronizacaoModel>>("Configuracao/ListarSincronizacaoPendente", TipoAutorizacao.SomenteUsuario);
                if (result.IsError)
                {
                    var exception = new Exception(result.Message);
                    GravaErro(this, "ListarSincronizacaoPendente", exception);
                    return pendencias;
                }

                pendencias = result.Entity.ModulosPendentes.ToList();
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarSincronizacaoPendente", ex);
            }

            return pendencias;
        }

        /// <summary>
        /// Syncs only the listed modules, in list order; a module listed twice is synced twice.
        /// Unlike SincronizarGeral it is an instance method, but it builds the other services from
        /// the unitOfWork argument.
        /// </summary>
        public async Task<bool> SincronizarPendencias(IList<ModuloSistema> pendencias, IUnitOfWork unitOfWork, bool validarOnLine = true)
        {
            // Shares the static Sincronizando guard, so it reports true without syncing while
            // another sync is running.
            if (Sincronizando)
                return true;

            Sincronizando = true;
            try
            {
                using (var servico = new ConfiguracaoMobileService(unitOfWork))
                    await servico.EnviarErros();

                EmpresaMobileModel empresa;
                using (var servico = new EmpresaMobileService(unitOfWork))
                    empresa = await servico.Obter(false);

                // An empty list still sends errors and loads the company, then returns true.
                foreach (var p in pendencias)
                {
                    // The connection is checked before every pending module, not only between
                    // module types.
                    if (validarOnLine && App.ConnectService != null && App.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                    {
                        SincronizacaoStatus = FormatHelper.GetString("SincDesconectado");
                        return false;
                    }

                    // Each case runs only if the company has that module. Values with no case
                    // here, such as Favorito or Bloqueio, are passed over.
                    switch (p)
                    {
                        case ModuloSistema.Atendimento:
                            if (empresa.Modulos.Any(m => m.ModuloId == (long)ModuloSistema.Atendimento))
                            {
                                using (var servico = new AtendimentoMobileService(unitOfWork))
                                {
                                    SincronizacaoStatus = FormatHelper.GetString("SincAtendimento");
                                    await servico.Sincronizar();
                                    await new MensagemMobileService(unitOfWork).SincronizarMensagems(0);
                                }
                            }

                            break;
                        case ModuloSistema.Conversa:
                            if (empresa.Modulos.Any(m => m.ModuloId == (long)ModuloSistema.Conversa))
                            {
                                using (var servico = new MensagemMobileService(unitOfWork))
                                {
                                    SincronizacaoStatus = FormatHelper.GetString("SincConversa");
                                    await servico.SincronizarConversas();
                                }
                            }

                            break;
                        case ModuloSistema.Grupo:
                            if (empresa.Modulos.Any(m => m.ModuloId == (long)ModuloSistema.Grupo))
                            {
                                using (var servico = new MensagemMobileService(unitOfWork))
                                {
                                    SincronizacaoStatus = FormatHelper.GetString("SincGrupos");
                                    await servico.SincronizarConversasGrupo();
                                }
                            }

                            break;
                        case ModuloSistema.Publicacao:
                            if (empresa.Modulos.Any(m => m.ModuloId == (long)ModuloSistema.Publicacao))
                            {
                                using (var servico = new PublicacaoMobileService(unitOfWork))
                                {
                                    SincronizacaoStatus = FormatHelper.GetString("SincPublicacao");
                                    await servico.Sincronizar();
                                }
                            }

                            break;
                        case ModuloSistema.Evento:
                            if (empresa.Modulos.Any(m => m.ModuloId == (long)ModuloSistema.Evento))
                            {
                                using (var servico = new EventoMobileService(unitOfWork))
                                {
                                    SincronizacaoStatus = FormatHelper.GetString("SincEventos");
                                    await servico.Sincronizar();
                                }
                            }

                            break;
                        case ModuloSistema.Agenda:
                            if (empresa.Modulos.Any(m => m.ModuloId == (long)ModuloSistema.Agenda))
                            {
                                using (var servico = new AgendaMobileService(unitOfWork))
                                {
                                    SincronizacaoStatus = FormatHelper.GetString("SincAgenda");
                                    await servico.SincronizarCategoria();
                                    await servico.SincronizarCompromissos();
                                }
                            }

                            break;
                        // CADAP has no company-module check and uses this instance's own sync
                        // methods rather than a new service.
                        case ModuloSistema.CADAP:
                            SincronizacaoStatus = FormatHelper.GetString("SincCamposAdic");
                            await SincronizarCadastrosAdicionais();
                            await SincronizarCamposAdicionais();
                            break;
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                ErrorHelper.TratarErro(typeof(ConfiguracaoMobileService), "SincronizarPendencias", ex, false);
                return false;
            }
            finally
            {
                Sincronizando = false;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Static, so one flag is shared by every instance and by the static SincronizarGeral.
        /// Sincronizar, SincronizarGeral and SincronizarPendencias all check it on entry and clear
        /// it in their finally blocks.
        /// </summary>
        internal static bool Sincronizando = false;
        /// <summary>
        /// Holds the text of the current sync step. It starts with the Aguarde string and is
        /// overwritten by each step of SincronizarGeral and SincronizarPendencias.
        /// </summary>
        internal static string SincronizacaoStatus = FormatHelper.GetString("Aguarde");

        #endregion
    }
}
