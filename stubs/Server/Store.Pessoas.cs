// Stand-in for the app's server: the data of people (likes), favourites and blocks.
using System;
using System.Collections.Generic;
using Weldelia.Models.Usuario;

namespace Weldelia.Server
{
    /// <summary>One like: UsuarioId likes UsuarioGostadoId since DataGostei.</summary>
    public class Gostei
    {
        public long UsuarioId { get; set; }

        public long UsuarioGostadoId { get; set; }

        public DateTime DataGostei { get; set; }
    }

    public partial class Store
    {
        public List<Gostei> Gosteis { get; set; } = new List<Gostei>();

        /// <summary>Each user's favourites; a removed one stays with Apagado set.</summary>
        public List<UsuarioFavoritoModel> Favoritos { get; set; } = new List<UsuarioFavoritoModel>();

        /// <summary>Each user's blocks; an unblocked one stays with Apagado set.</summary>
        public List<UsuarioBloqueioModel> Bloqueios { get; set; } = new List<UsuarioBloqueioModel>();
    }
}
