/*
 * Contract for holding the bound state and binder of the sender service.
 */
namespace Weldelia.Mobile.Droid.DroidService
{
    public interface ISenderServiceConnection
    {
        bool IsBound { get; set; }
        SenderServiceBinder Binder { get; set; }
        void BinderConnected();
    }
}
