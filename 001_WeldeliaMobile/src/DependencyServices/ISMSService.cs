/*
 * Declares a single SMS send that takes destination, centralSMS and message strings.
 */
namespace Weldelia.Mobile.DependencyServices
{
    public interface ISMSService
    {
        void EnviarSMS(string telefoneDestino, string centralSMS, string mensagem);
    }
}
