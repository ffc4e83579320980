/*
 * Declares a Facebook session contract: a settable Token, Erro and UsuarioLogado command, and
 * read-only status flags. Logar cannot be awaited, unlike ObterPerfil and Postar.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Weldelia.Models.Facebook;

namespace Weldelia.Mobile.DependencyServices
{
    public interface IFacebookService
    {
        string Token { get; set; }
        string Erro { get; set; }
        bool IsLogado { get;  }
        bool IsErro { get; }
        ICommand UsuarioLogado { get; set; }

        void Logar();
        Task<FacebookUser> ObterPerfil();
        Task<bool> Postar(FacebookPost post);
    }
}
