/*
 * Declares SignalR connection control: a status read, awaitable start and stop, and synchronous
 * test and disconnect calls.
 */
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;

namespace Weldelia.Mobile.DependencyServices
{
    public interface IConnectService
    {
        ConnectionState GetStatus();

        void TestarConexao();
        Task Start();
        Task Stop();
        void Desconectar();
    }
}
