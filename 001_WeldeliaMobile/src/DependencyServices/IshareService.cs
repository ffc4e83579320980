/*
 * Declares awaitable text-and-link sharing to WhatsApp and Twitter, each yielding a bool.
 */
using System.Threading.Tasks;

namespace Weldelia.Mobile.DependencyServices
{
    public interface IShareService
    {
        Task<bool> ShareToWhatsApp(string texto, string link);
        Task<bool> ShareToTwitter(string texto, string link);

    }

}
