// Stand-in for ModernHttpClient (not served by any registry here): the platform HTTP handler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
