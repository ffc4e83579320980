// Stand-in for the app's server: its data, kept in memory and loaded from seed.json at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Empresa;
using Weldelia.Models.Usuario;

namespace Weldelia.Server
{
    /// <summary>A user of the company as the server keeps it: the profile plus the password.</summary>
    public class Usuario : UsuarioPerfilModel
    {
        public string Senha { get; set; }

        public bool LoginAutomatico { get; set; }

        public string DeviceToken { get; set; }
    }

    public partial class Store
    {
        private DateTime _ultimaData;

        public EmpresaMobileModel Empresa { get; set; }

        public ConfiguracaoModel Configuracao { get; set; }

        public List<Usuario> Usuarios { get; set; } = new List<Usuario>();

        public List<ErroMobileModel> Erros { get; set; } = new List<ErroMobileModel>();

        /// <summary>Session token to user id.</summary>
        public Dictionary<string, long> Sessoes { get; set; } = new Dictionary<string, long>();

        public static Store Load(string path)
        {
            return JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
        }

        /// <summary>The time of a change: UTC now, always later than the one before, so watermarks see every change.</summary>
        public DateTime Agora()
        {
            var agora = DateTime.UtcNow;
            _ultimaData = agora > _ultimaData ? agora : _ultimaData.AddMilliseconds(1);
            return _ultimaData;
        }

        public long NovoId<T>(IEnumerable<T> lista, Func<T, long> id)
        {
            return lista.Select(id).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
