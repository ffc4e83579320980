/*
 * Declares shared data access: a SQLite.Net connection, awaitable online, Wi-Fi and
 * connection-status checks, and notification of one message or a list of publications.
 */
using SQLite.Net;
using System.Threading.Tasks;
using Weldelia.Models.Configuracao;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Base
{
    public interface IUnitOfWork
    {
        SQLiteConnection    GetConnection();
        Task<bool>          IsOnline();
        Task<bool>          IsWifi();
        Task<ConexaoStatus> GetConexaoStatus();

        void NotificarMensagem(MensagemMobileModel  msg);
        void NotificarPublicacao(System.Collections.Generic.IList<PublicacaoMobileModel> pubs);
    }
}
