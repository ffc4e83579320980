// Stand-in for the app's server: the publications feed, each post with its attachment, every
// user's reaction to it and its comments.
using System.Collections.Generic;
using Weldelia.Models.Publicacao;

namespace Weldelia.Server
{
    public partial class Store
    {
        /// <summary>The company's posts, each with its attachment (Anexo) embedded; MeuStatus is left empty here.</summary>
        public List<PublicacaoModel> Publicacoes { get; set; } = new List<PublicacaoModel>();

        /// <summary>One row per user and post: Id is the user, the dates are the user's like, dislike, views and click.</summary>
        public List<PublicacaoUsuarioModel> PublicacoesUsuarios { get; set; } = new List<PublicacaoUsuarioModel>();

        public List<PublicacaoComentarioModel> PublicacoesComentarios { get; set; } = new List<PublicacaoComentarioModel>();
    }
}
