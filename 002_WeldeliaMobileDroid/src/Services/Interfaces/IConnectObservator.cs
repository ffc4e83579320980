/*
 * Callback contract that receives each change of a SignalR connection state.
 */
using Microsoft.AspNet.SignalR.Client;

namespace Weldelia.Mobile.Droid.Services.Interfaces
{
    public interface IConnectObservator
    {
        void StatusAlterado(ConnectionState status);
    }
}
