// Stand-in for the app's server: the REST dispatcher. Bodies come in as JSON in the charset the
// request names (the app sends UTF-16); every answer is status 200 with the JSON envelope, enums as
// numbers and dates in UTC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Weldelia.Models.Base;
using Weldelia.Models.Empresa;

namespace Weldelia.Server
{
    /// <summary>One request: its body, the caller and the id at the end of a GET path.</summary>
    public class Call
    {
        public string Body { get; set; }

        public EmpresaMobileModel Empresa { get; set; }

        /// <summary>The signed-in user, when the request carries a session token.</summary>
        public Usuario Usuario { get; set; }

        public long? Id { get; set; }

        public T Read<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body ?? "null", Api.Json) ?? Activator.CreateInstance<T>();
        }
    }

    /// <summary>An error the envelope reports: ErrCode and Message (a resource key the app translates).</summary>
    public class ApiError : Exception
    {
        public ApiError(string message, int code = 400) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    public partial class Api
    {
        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc };

        private readonly Dictionary<string, Func<Call, object>> _routes = new Dictionary<string, Func<Call, object>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _publicas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Api(Store store, Hub hub)
        {
            Store = store;
            Hub = hub;
            foreach (var register in GetType().GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(m => m.Name.StartsWith("Registrar")))
                register.Invoke(this, null);
        }

        public Store Store { get; }

        public Hub Hub { get; }

        /// <summary>A route any caller may use; the others need a session.</summary>
        private void Publica(string route, Func<Call, object> handler)
        {
            _routes[route] = handler;
            _publicas.Add(route);
        }

        private void Route(string route, Func<Call, object> handler)
        {
            _routes[route] = handler;
        }

        public async Task Handle(HttpContext context)
        {
            var path = ((string)context.Request.RouteValues["path"] ?? string.Empty).Trim('/');
            var call = new Call();
            object result;
            try
            {
                var route = path;
                if (!_routes.ContainsKey(route) && path.Contains('/') && long.TryParse(path.Substring(path.LastIndexOf('/') + 1), out var id))
                {
                    route = path.Substring(0, path.LastIndexOf('/'));
                    call.Id = id;
                }
                if (!_routes.TryGetValue(route, out var handler))
                    throw new ApiError("Erro_404", 404);

                var charset = context.Request.GetTypedHeaders().ContentType?.Charset.Value;
                using (var reader = new StreamReader(context.Request.Body, charset == null ? Encoding.UTF8 : Encoding.GetEncoding(charset)))
                    call.Body = await reader.ReadToEndAsync();
                lock (Store)
                {
                    Autenticar(context, call);
                    if (call.Usuario == null && !_publicas.Contains(route))
                        throw new ApiError("SemAcesso", 401);
                    result = handler(call);
                }
            }
            catch (ApiError e)
            {
                result = new ReturnBooleanModel { ErrCode = e.Code, Message = e.Message };
            }
            catch (Exception e)
            {
                result = new ReturnBooleanModel { ErrCode = 500, Message = e.Message };
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(result, Json));
        }

        /// <summary>"token X" names a session; "novo KEY" with an empresaId header names the company.</summary>
        private void Autenticar(HttpContext context, Call call)
        {
            var authorization = context.Request.Headers["Authorization"].ToString().Split(' ');
            if (authorization.Length == 2 && authorization[0].Equals("token", StringComparison.OrdinalIgnoreCase)
                && Store.Sessoes.TryGetValue(authorization[1], out var usuarioId))
            {
                call.Usuario = Store.Usuarios.First(u => u.Id == usuarioId);
                call.Empresa = Store.Empresa;
            }
            else if (long.TryParse(context.Request.Headers["empresaId"], out var empresaId) && empresaId == Store.Empresa.Id)
                call.Empresa = Store.Empresa;
        }

        private static ReturnModel<T> Entity<T>(T entity)
        {
            return new ReturnModel<T> { Entity = entity, DateTimeServer = DateTime.UtcNow };
        }

        private static ReturnListModel<T> Lista<T>(IEnumerable<T> list, int recordCount = 0) where T : class
        {
            var result = new ReturnListModel<T> { List = list.ToList() };
            result.ListConfig.RecordCount = recordCount;
            return result;
        }

        private static ReturnBooleanModel Ok(bool result = true)
        {
            return new ReturnBooleanModel(result) { DateTimeServer = DateTime.UtcNow };
        }
    }
}
