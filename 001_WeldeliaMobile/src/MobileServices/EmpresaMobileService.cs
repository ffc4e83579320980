/*
 * Keeps a local database copy of the company record and its modules, extra fields and extra lists,
 * filling it from the server API by namespace or from the bundled Empresa resource strings. The
 * constructor creates the five tables that the other methods read and write. Obter serves the
 * local copy. When asked to sync, it either starts Sincronizar in the background or awaits it when
 * nothing is stored yet. ObterPorNamespace and Sincronizar share one replace rule: a child table
 * is emptied and rewritten only when the server sends a non-empty list. Failures are logged
 * through GravaErro and end in a null result or a silent return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Empresa;
using Weldelia.Models.Modulo;
using System.Resources;
using Weldelia.Mobile.Resources;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.CadastroAdicional;

namespace Weldelia.Mobile.MobileServices
{
    /// <summary>
    /// Class EmpresaMobileService.
    /// Implements the <see cref="Weldelia.Mobile.MobileServices.Base.BaseMobileService" />
    /// </summary>
    /// <seealso cref="Weldelia.Mobile.MobileServices.Base.BaseMobileService" />
    public class EmpresaMobileService : BaseMobileService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmpresaMobileService"/> class.
        /// </summary>
        /// <param name="sqLite">Objeto do banco.</param>
        public EmpresaMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            // The tables are created up front because Obter, both loaders and Sincronizar all read
            // or write these five tables.
            TableCreate(typeof(EmpresaMobileModel), false);
            TableCreate(typeof(ModuloEmpresaMobileModel), false);
            TableCreate(typeof(CampoAdicionalModel), false);
            TableCreate(typeof(CadastroAdicionalModel), false);
            TableCreate(typeof(CadastroAdicionalItemModel), false);
        }

        #region BaseMobileService

        /// <summary>
        /// Obters the specified sincronizar.
        /// </summary>
        /// <param name="sincronizar">if set to <c>true</c> [sincronizar].</param>
        /// <returns>EmpresaMobileModel.</returns>
        public new async Task<EmpresaMobileModel> Obter(bool sincronizar = true)
        {
            // Only the first stored company row is used; null means no company has been stored
            // yet, and that decides the branch taken below.
            var dbRetorno = DbConnection.ObterPrimeiro<EmpresaMobileModel>();

            // With sincronizar false the result comes from local tables only, with no network
            // call, and is null when no company is stored.
            if (!sincronizar)
            {
                if (dbRetorno != null)
                {
                    // The child tables are not filtered by company, so every stored row of each
                    // table is attached to the returned company.
                    dbRetorno.Modulos = DbConnection.Listar<ModuloEmpresaMobileModel>();
                    dbRetorno.CamposAdicionais = DbConnection.Listar<CampoAdicionalModel>();
                    dbRetorno.CadastrosAdicionais = DbConnection.Listar<CadastroAdicionalModel>();

                    if (dbRetorno.CadastrosAdicionais != null && dbRetorno.CadastrosAdicionais.Any())
                    {
                        foreach (var cadastro in dbRetorno.CadastrosAdicionais)
                        {
                            // Each list's items are read from the items table by their list's Id.
                            cadastro.Itens = DbConnection.Listar<CadastroAdicionalItemModel>(x => x.CadastroAdicionalId == cadastro.Id);
                        }
                    }
                }

                return dbRetorno;
            }
            else
            {
                if (dbRetorno != null)
                {
                    dbRetorno.Modulos = DbConnection.Listar<ModuloEmpresaMobileModel>();
                    dbRetorno.CamposAdicionais = DbConnection.Listar<CampoAdicionalModel>();
                    dbRetorno.CadastrosAdicionais = DbConnection.Listar<CadastroAdicionalModel>();

                    if (dbRetorno.CadastrosAdicionais != null && dbRetorno.CadastrosAdicionais.Any())
                    {
                        foreach (var cadastro in dbRetorno.CadastrosAdicionais)
                        {
                            cadastro.Itens = DbConnection.Listar<CadastroAdicionalItemModel>(x => x.CadastroAdicionalId == cadastro.Id);
                        }
                    }

                    // The local copy is returned at once while Sincronizar runs on another task
                    // without being awaited, so anything it fetches appears only on a later call;
                    // its errors are logged inside Sincronizar and never reach this caller.
                    Task.Factory.StartNew(Sincronizar);
                }
                else
                {
                    // The first company row is read again after the awaited sync; when offline,
                    // Sincronizar changes nothing and the re-read still gives null.
                    await Sincronizar();

                    dbRetorno = DbConnection.ObterPrimeiro<EmpresaMobileModel>();
                }

                return dbRetorno;
            }
        }
        #endregion

        #region ObterPorNamespace

        /// <summary>
        /// Obters the por namespace.
        /// </summary>
        /// <param name="pnamespace">The pnamespace.</param>
        /// <returns>Task&lt;EmpresaMobileModel&gt;.</returns>
        public async Task<EmpresaMobileModel> ObterPorNamespace(string pnamespace)
        {
            // Offline, an exception and a server error all yield null, so callers cannot tell them
            // apart.
            var onLine = await UnitOfWork.IsOnline();
            if (!onLine)
            {
                return null;
            }
            try
            {
                //Faz a requisição
                var parameter = new ParameterStringModel(pnamespace);
                // The same endpoint, with public authorization and the namespace wrapped in a
                // ParameterStringModel, is also used by Sincronizar.
                var retorno = await PostApiReturn<ReturnModel<EmpresaMobileModel>>("Empresa/ObterPorNamespace", TipoAutorizacao.Publica, parameter);
                //Chegou algum erro externo.
                if (retorno.IsError)
                {
                    var erro = new Exception(retorno.Message);
                    GravaErro(this, nameof(ObterPorNamespace), erro);
                    return null;
                }
                DbConnection.Obter<EmpresaMobileModel>(retorno.Entity.Id);
                //Trata o sincronismo da empresa.
                DbConnection.Salvar(retorno.Entity);

                // A null or empty list from the server leaves the stored rows as they were, so a
                // list emptied on the server is not cleared on the device by this path.
                if (retorno.Entity.Modulos != null && retorno.Entity.Modulos.Any())
                {
                    DbConnection.RemoverTodos<ModuloEmpresaMobileModel>();
                    DbConnection.SalvarLista(retorno.Entity.Modulos);
                }

                if (retorno.Entity.CamposAdicionais != null && retorno.Entity.CamposAdicionais.Any())
                {
                    DbConnection.RemoverTodos<CampoAdicionalModel>();
                    DbConnection.SalvarLista(retorno.Entity.CamposAdicionais);
                }

                if (retorno.Entity.CadastrosAdicionais != null && retorno.Entity.CadastrosAdicionais.Any())
                {
                    DbConnection.RemoverTodos<CadastroAdicionalModel>();
                    // Items are cleared together with their lists, then each list is saved
                    // followed by its own Itens, so items and their parent lists come from the
                    // same response.
                    DbConnection.RemoverTodos<CadastroAdicionalItemModel>();

                    foreach (var cadastro in retorno.Entity.CadastrosAdicionais)
                    {
                        DbConnection.Salvar(cadastro);
                        DbConnection.SalvarLista(cadastro.Itens);
                    }
                }

                // The server entity is returned as received, with its lists, not re-read from the
                // local tables.
                return retorno.Entity;
            }
            catch (Exception exception)
            {
                GravaErro(this, nameof(ObterPorNamespace), exception);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Obters the por resource.
        /// </summary>
        /// <returns>EmpresaMobileModel.</returns>
        public async Task<EmpresaMobileModel> ObterPorResource()
        {
            try
            {
                // Builds the company from resource strings with no network call; PermitirCadastro
                // is always false for a company made this way.
                var empresa = new EmpresaMobileModel();

                var resourceManager = Empresa.ResourceManager;

                // Convert.ToInt64 gives 0 for a missing Id string and throws FormatException on
                // non-numeric text, which the catch turns into a null result.
                empresa.Id = Convert.ToInt64(resourceManager.GetString("Id"));
                empresa.Nome = resourceManager.GetString("Nome");
                empresa.Namespace = resourceManager.GetString("Namespace");
                empresa.PermitirCadastro = false;

                // Each string is a semicolon-separated list of module names; a missing key gives a
                // null string, Split throws, and the catch returns null.
                var modulos = resourceManager.GetString("Modulos").Split(Convert.ToChar(";"));
                var modulosAba = resourceManager.GetString("Modulo_Aba").Split(Convert.ToChar(";"));
                var modulosMenu = resourceManager.GetString("Modulo_Menu").Split(Convert.ToChar(";"));

                empresa.Modulos = new List<ModuloEmpresaMobileModel>();

                foreach (var modulo in modulos)
                {
                    var moduloModel = new ModuloEmpresaMobileModel();

                    moduloModel.Modulo = modulo;
                    // Enum.Parse is case-sensitive and throws on a name that is not a
                    // ModuloSistema member; saving comes after the loop, so one bad name stores
                    // nothing.
                    var moduloSistema = (ModuloSistema)Enum.Parse(typeof(ModuloSistema), modulo);
                    moduloModel.ModuloId = (long)moduloSistema;
                    // Matching is exact against the split tab list with no trimming, so a space
                    // after a semicolon makes the name miss.
                    moduloModel.Aba = modulosAba.Contains(modulo);

                    if (moduloModel.Aba)
                    {
                        // The order is the zero-based position in the tab list, not in Modulos:
                        // with Modulos "X;Y" and Modulo_Aba "Y;X", X gets OrdemAba 1 and Y gets 0.
                        // Modules that are not listed keep the default order.
                        moduloModel.OrdemAba = modulosAba.ToList().IndexOf(modulo);
                    }

                    moduloModel.Menu = modulosMenu.Contains(modulo);

                    if (moduloModel.Menu)
                    {
                        // The menu follows the same rule, using the position in Modulo_Menu.
                        moduloModel.OrdemMenu = modulosMenu.ToList().IndexOf(modulo);
                    }

                    empresa.Modulos.Add(moduloModel);
                }

                // The company and its modules are saved only after every module name has parsed.
                DbConnection.Salvar(empresa);
                DbConnection.SalvarLista(empresa.Modulos);

                return empresa;
            }
            catch (Exception exception)
            {
                GravaErro(this, nameof(ObterPorResource), exception);
                return null;
            }
        }

        /// <summary>
        /// Sincronizars this instance.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Sincronizar()
        {
            // When offline, or when no company is stored, the method returns without touching any
            // table; the stored company's namespace is what gets sent.
            var onLine = await UnitOfWork.IsOnline();
            if (!onLine)
            {
                return;
            }
            try
            {
                //Verifica se tem a empresa
                var empresaSincronizar = DbConnection.ObterPrimeiro<EmpresaMobileModel>();

                if (empresaSincronizar == null)
                    return;

                //Faz a requisição
                var parameter = new ParameterStringModel(empresaSincronizar.Namespace);
                var retorno = await PostApiReturn<ReturnModel<EmpresaMobileModel>>("Empresa/ObterPorNamespace", TipoAutorizacao.Publica, parameter);
                //Chegou algum erro externo.
                if (retorno.IsError)
                {
                    // A server-side error is logged and leaves every local table unchanged.
                    var erro = new Exception(retorno.Message);
                    GravaErro(this, nameof(Sincronizar), erro);
                    return;
                }

                //Verifica se já existe algo sincronizado, para pegar e limpar
                var empresa = DbConnection.Obter<EmpresaMobileModel>(retorno.Entity.Id);
                //Trata o sincronismo da empresa.
                //Não tem a empresa, deve salvar
                if (empresa == null)
                {
                    DbConnection.Salvar(retorno.Entity);
                }
                //Já tem, vamos ver se alguma informação foi alterada, então salva, senão, mantêm como está
                else if (empresa.DataAtualizacao != retorno.Entity.DataAtualizacao)
                {
                    DbConnection.Salvar(retorno.Entity);
                }

                // The tables are replaced under the connection's lock, so a screen built meanwhile
                // on another thread (the menu, at start) never reads them empty.
                lock (DbConnection.Lock)
                {
                    //Sincroniza os módulos.
                    if (retorno.Entity.Modulos != null && retorno.Entity.Modulos.Any())
                    {
                        DbConnection.RemoverTodos<ModuloEmpresaMobileModel>();
                        DbConnection.SalvarLista(retorno.Entity.Modulos);
                    }

                    if (retorno.Entity.CamposAdicionais != null && retorno.Entity.CamposAdicionais.Any())
                    {
                        DbConnection.RemoverTodos<CampoAdicionalModel>();
                        DbConnection.SalvarLista(retorno.Entity.CamposAdicionais);
                    }

                    if (retorno.Entity.CadastrosAdicionais != null && retorno.Entity.CadastrosAdicionais.Any())
                    {
                        DbConnection.RemoverTodos<CadastroAdicionalModel>();
                        DbConnection.RemoverTodos<CadastroAdicionalItemModel>();

                        foreach (var cadastro in retorno.Entity.CadastrosAdicionais)
                        {
                            DbConnection.Salvar(cadastro);
                            DbConnection.SalvarLista(cadastro.Itens);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged and swallowed, so neither the awaited call nor the
                // background start in Obter ever sees an exception.
                GravaErro(this, nameof(Sincronizar), exception);
            }
        }
    }
}
