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
        [JsonProperty]
        public string Senha { get; set; }

        [JsonProperty]
        public bool LoginAutomatico { get; set; }

        [JsonProperty]
        public string DeviceToken { get; set; }
    }

    public partial class Store
    {
        private DateTime _ultimaData;

        public EmpresaMobileModel Empresa { get; set; }

        public ConfiguracaoModel Configuracao { get; set; }

        public List<Usuario> Usuarios { get; set; } = new List<Usuario>();

        public List<ErroMobileModel> Erros { get; set; } = new List<ErroMobileModel>();

        public List<EstadoModel> Estados { get; set; } = new List<EstadoModel>();

        public List<CidadeModel> Cidades { get; set; } = new List<CidadeModel>();

        /// <summary>The e-mails the server sent (password recovery): address and text.</summary>

        /// <summary>Per user, the modules with changes the user's app has not fetched yet.</summary>
        public Dictionary<long, HashSet<Weldelia.Models.ModuloSistema>> Pendentes { get; set; } = new Dictionary<long, HashSet<Weldelia.Models.ModuloSistema>>();

        /// <summary>Session token to user id.</summary>
        public Dictionary<string, long> Sessoes { get; set; } = new Dictionary<string, long>();

        /// <summary>The data of seed.json, plus that of every seed.*.json beside it.</summary>
        public static Store Load(string path)
        {
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
            foreach (var parte in Directory.GetFiles(Path.GetDirectoryName(path), "seed.*.json").OrderBy(p => p))
                JsonConvert.PopulateObject(File.ReadAllText(parte), store);
            return store;
        }

        /// <summary>The time of a change: UTC now, always later than the one before, so watermarks see every change.</summary>
        public DateTime Agora()
        {
            var agora = DateTime.UtcNow;
            _ultimaData = agora > _ultimaData ? agora : _ultimaData.AddMilliseconds(1);
            return _ultimaData;
        }

        /// <summary>Marks a module as changed for the users given, until their app asks.</summary>
        public void Pendente(Weldelia.Models.ModuloSistema modulo, IEnumerable<long> usuarios)
        {
            foreach (var usuario in usuarios)
            {
                if (!Pendentes.TryGetValue(usuario, out var modulos))
                    Pendentes[usuario] = modulos = new HashSet<Weldelia.Models.ModuloSistema>();
                modulos.Add(modulo);
            }
        }

        public long NovoId<T>(IEnumerable<T> lista, Func<T, long> id)
        {
            return lista.Select(id).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
