/*
 * Serves as the base for mobile services: it wraps the shared SQLite connection, makes sure the
 * session and error tables exist, and makes JSON calls to the web API. GravaErro first writes a
 * caught error to a local table, then EnviarErros pushes the stored errors in one batch and
 * deletes only the rows the server accepted. PostApiReturn and GetApiReturn build a new HttpClient
 * per call, choose the Authorization header from TipoAutorizacao and deserialize the body into the
 * requested type. TableCreate and ChangedTable rebuild a table whose columns no longer match its
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Contants;
using Weldelia.Models.Empresa;

namespace Weldelia.Mobile.MobileServices.Base
{
    [Preserve(AllMembers = true)]
    public class BaseMobileService : IDisposable
    {
        /// <summary>
        /// Types already schema-checked in this process; ChangedTable inspects each type once and
        /// afterwards reports it unchanged.
        /// </summary>
        private static List<Type> tabelasVerficadas = new List<Type>();
        /// <summary>
        /// Wraps the unit of work's connection, but the wrapper keeps only the first connection it
        /// is ever given.
        /// </summary>
        public WeldeliaSQLiteConnection DbConnection;

        /// <summary>
        /// Static, so each new service replaces the unit of work that all services see.
        /// </summary>
        public static IUnitOfWork UnitOfWork { get; set; }

        /// <summary>
        /// True while EnviarErros runs, so overlapping sends return at once; it also breaks the
        /// loop in which a failed send logs an error that would trigger another send.
        /// </summary>
        internal static bool EnviandoErros = false;

        /// <summary>
        /// Reads the first stored session row on every access without caching it; null when no
        /// session is stored.
        /// </summary>
        public SessionModel Sessao
        {
            get
            {
                return DbConnection.ObterPrimeiro<SessionModel>();
            }
        }

        public BaseMobileService(IUnitOfWork sqLite)
        {
            try
            {
                UnitOfWork = sqLite;

                DbConnection = new WeldeliaSQLiteConnection(UnitOfWork.GetConnection());

                // Both tables are ensured here because GravaErro and Sessao read them from any
                // service.
                TableCreate(typeof(SessionModel));
                TableCreate(typeof(ErroMobileModel));
            }
            catch (Exception)
            {

            }

        }

        #region Erros
        /// <summary>
        /// Being async void, this cannot be awaited by callers; every exception inside it is caught
        /// here.
        /// </summary>
        public async void GravaErro(object classe, string metodo, Exception ex)
        {
            try
            {
                if (ex.Message.Contains("Erro_"))
                    return;

                if (ex.Message == "SemInternet")
                    return;

                // Builds the text from the innermost message, then each message down the inner
                // chain, then the innermost stack trace; for example, A wrapping B wrapping C
                // gives "C -> B -> C" followed by C's stack trace.
                var erro = ex.GetBaseException().Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    erro += $" -> {ex.Message}";
                }
                erro += $" \n\rStackTrace -> {ex.StackTrace}";

                var errorModel = new ErroMobileModel();
                // Classe is the runtime type name of the caller object, and Aplicacao is derived
                // from it; for example, a class in Weldelia.Mobile.MobileServices gives
                // "MobileService", and a name that matches none of the tests gives "App Client".
                errorModel.Classe = classe.GetType().FullName;

                // Order matters: "Weldelia.Mobile.Forms.iOS" must be tested before
                // "Weldelia.Mobile.Forms", which would also match it.
                if (errorModel.Classe.Contains("MobileServices"))
                    errorModel.Aplicacao = "MobileService";
                else if (errorModel.Classe.Contains("Weldelia.Mobile.Droid"))
                    errorModel.Aplicacao = "App Android";
                else if (errorModel.Classe.Contains("Weldelia.Mobile.Forms.iOS"))
                    errorModel.Aplicacao = "App iOS";
                else if (errorModel.Classe.Contains("Weldelia.Mobile.Forms"))
                    errorModel.Aplicacao = "App Forms";
                else
                    errorModel.Aplicacao = "App Client";

                errorModel.Metodo = metodo;
                errorModel.Data = DateTime.UtcNow;
                errorModel.Erro = erro;

                // Without a stored session, the user and company ids keep their defaults.
                errorModel.TipoUsuario = TipoUsuario.Unknown;
                if (Sessao != null)
                {
                    errorModel.UsuarioId = Sessao.UserId;
                    errorModel.EmpresaId = Sessao.EmpresaId;
                }

                // Storing the error before sending keeps it on the device if the upload fails; the
                // next EnviarErros call includes it again.
                DbConnection.Inserir(errorModel);

                // Caso não ocorra nenhum erro ao tentar gravar, envia os erros
                // ao Web Service
                await EnviarErros();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends every stored error in one POST with Initial authorization. An empty table ends the
        /// call without a request, and finally clears the flag on every path.
        /// </summary>
        public async Task EnviarErros()
        {
            if (EnviandoErros)
                return;

            try
            {
                EnviandoErros = true;

                var erros = DbConnection.Listar<ErroMobileModel>();

                if (erros.Count == 0)
                    return;

                var returnModel = await this.PostApiReturn<ReturnBooleanModel>("Configuracao/EnviarErros", TipoAutorizacao.Initial, erros);

                // Logging this failure calls back into EnviarErros, which returns at once because
                // the flag is still set, so the new error waits for a later send.
                if (returnModel.IsError)
                    GravaErro(this, "EnviarErros", new Exception(returnModel.Message));
                else
                {
                    if (returnModel.Result)
                    {
                        // Only the ids that were sent are deleted, so errors stored while the
                        // request ran stay for the next batch.
                        var errosEnviados = erros.Select(erro => (long)erro.Id).ToList();
                        DbConnection.RemoverLista<ErroMobileModel>(errosEnviados);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                EnviandoErros = false;
            }
        }
        #endregion

        #region HttpMethod

        /// <summary>
        /// Serializes parameter to JSON and posts it as UTF-16 text to Urls.UrlApi and apiName
        /// joined with no separator, for example "Configuracao/EnviarErros". The body is
        /// deserialized into T whatever the HTTP status, with dates converted to local time.
        /// </summary>
        public async Task<T> PostApiReturn<T>(string apiName, TipoAutorizacao tipoAutorizacao, object parameter)
        {
            var data = JsonConvert.SerializeObject(parameter);
            var httpClient = new HttpClient(new NativeMessageHandler());
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var uri = new Uri(string.Format("{0}{1}", Urls.UrlApi, apiName));

            // Initial sends the "novo" scheme with the app key, plus an empresaId header when a
            // company row is stored; SessionToken needs a stored session and sends its token; any
            // other value adds no Authorization header.
            switch (tipoAutorizacao)
            {
                case TipoAutorizacao.Initial:
                    httpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(string.Format("novo {0}", "YOUR_APP_KEY"));
                    var empresaMobile = DbConnection.ObterPrimeiro<EmpresaMobileModel>();

                    if (empresaMobile != null)
                        httpClient.DefaultRequestHeaders.Add("empresaId", empresaMobile.Id.ToString());
                    break;
                case TipoAutorizacao.SessionToken:
                    if (Sessao == null)
                        throw new Exception("Você precisa de uma sessão para chamar este metodo");
                    httpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(string.Format("token {0}", Sessao.Token));
                    break;
            }

            try
            {
                using (var response = await httpClient.PostAsync(uri, new StringContent(data, Encoding.Unicode, "application/json")))
                {
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), new JsonSerializerSettings() { DateTimeZoneHandling = DateTimeZoneHandling.Local });
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same headers and deserialization as PostApiReturn, but sends a GET. With an Id,
        /// one trailing slash is stripped before "/Id" is appended, so "Itens/" and 5 give
        /// "Itens/5".
        /// </summary>
        public async Task<T> GetApiReturn<T>(string apiName, TipoAutorizacao tipoAutorizacao, long? Id = null)
        {
            var httpClient = new HttpClient(new NativeMessageHandler());
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var uri = !Id.HasValue
                ? new Uri(string.Format("{0}{1}", Urls.UrlApi, apiName))
                : new Uri(string.Format("{0}{1}/{2}", Urls.UrlApi, apiName.Substring(apiName.Length - 1, 1) == "/" ? apiName.Substring(0, apiName.Length - 1) : apiName, Id));

            switch (tipoAutorizacao)
            {
                case TipoAutorizacao.Initial:
                    httpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(string.Format("novo {0}", "YOUR_APP_KEY"));
                    var empresaMobile = DbConnection.ObterPrimeiro<EmpresaMobileModel>();

                    if (empresaMobile != null)
                        httpClient.DefaultRequestHeaders.Add("empresaId", empresaMobile.Id.ToString());
                    break;
                case TipoAutorizacao.SessionToken:
                    if (Sessao == null)
                        throw new Exception("Você precisa de uma sessão para chamar este metodo");
                    httpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(string.Format("token {0}", Sessao.Token));
                    break;
            }

            try
            {
                using (var response = await httpClient.GetAsync(uri))
                {
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), new JsonSerializerSettings() { DateTimeZoneHandling = DateTimeZoneHandling.Local });
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Generic Methods

        /// <summary>
        /// Looks the class name up in sqlite_master; a null scalar means no such table exists.
        /// </summary>
        protected bool TableExists(Type t)
        {
            var nomeTabela = t.Name;
            var sql = "SELECT name FROM sqlite_master WHERE type='table' AND name=?;";
            return DbConnection.ExecuteScalar<string>(sql, nomeTabela) != null;
        }

        /// <summary>
        /// An existing table is dropped and recreated when overrideTable is set or its columns no
        /// longer match, and this discards all of its rows.
        /// </summary>
        protected void TableCreate(Type t, bool overrideTable = false)
        {
            var conn = DbConnection;
            if (!TableExists(t))
                conn.CreateTable(t);
            else if (overrideTable || ChangedTable(t))
            {
                var nomeTabela = t.Name;
                var dropTable = $"DROP TABLE '{nomeTabela}';";
                conn.Execute(dropTable);
                conn.CreateTable(t);
            }
        }

        /// <summary>
        /// Selects every writable public property without Ignore as a column. If SQLite rejects the
        /// query, for example because a new property has no column yet, the table counts as
        /// changed. Columns that exist only in the table pass the check.
        /// </summary>
        private bool ChangedTable(Type type)
        {
            try
            {
                if (tabelasVerficadas.Contains(type))
                    return false;

                tabelasVerficadas.Add(type);

                var platform = DbConnection.Platform;
                var nomeTabela = type.Name;
                var tableMapping = DbConnection.GetMapping(type);

                var dalebaseInfo = platform.ReflectionService.GetPublicInstanceProperties(type);
                var columns = new List<string>();
                foreach (var p in dalebaseInfo)
                {
                    var hasIgnoreAtribute = p.CustomAttributes.Any(attr => attr.AttributeType == typeof(IgnoreAttribute));

                    if (p.CanWrite && !hasIgnoreAtribute)
                        columns.Add(p.Name);
                }

                var str = string.Format("SELECT {0} FROM {1} WHERE 1=1;", string.Join(", ", columns), nomeTabela);

                DbConnection.Listar(tableMapping, str);

                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Nothing to release, because the connection is static and shared by all services.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region Metodos Genericos
        /// <summary>
        /// Copies each destination property that has a setter and a source property of the same
        /// name and type, skipping ICollection&lt;T&gt; properties. Values are compared with Equals
        /// first, so the result is true only if at least one property actually changed.
        /// </summary>
        public static bool CopiarPropriedades(object origem, object destino)
        {
            var possuiAlteracao = false;
            var tipoDestino = destino.GetType();
            var tipoOrigem = origem.GetType();

            foreach (var propDestino in tipoDestino.GetRuntimeProperties())
            {
                var propOrigem = tipoOrigem.GetRuntimeProperty(propDestino.Name);

                if (propOrigem != null && propDestino.CanWrite && propOrigem.PropertyType == propDestino.PropertyType && propOrigem.PropertyType.Name != "ICollection`1")
                {
                    if (!Equals(propDestino.GetValue(destino), propOrigem.GetValue(origem)))
                    {
                        propDestino.SetValue(destino, propOrigem.GetValue(origem));
                        possuiAlteracao = true;
                    }
                }
            }

            return possuiAlteracao;
        }
        #endregion
    }
}
