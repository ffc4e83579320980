/*
 * Resolves the base addresses of the API, the SignalR hubs and the website, and lists the fixed
 * addresses of the media repositories and of YouTube links.
 */
namespace Weldelia.Models.Contants
{
    /// <summary>
    /// The getters return the production addresses, except that UrlApi and UrlSignalR follow the
    /// setting WELDELIA_SERVER when it is set; the other constants are selectable alternatives.
    /// </summary>
    public class Urls
    {
        #region Produção

        /// <summary>
        /// Base address ends with a slash so relative paths can be appended directly. The setting
        /// WELDELIA_SERVER (e.g. "http://127.0.0.1:53630/") points the app at another server.
        /// </summary>
        public static string UrlApi
        {
            get
            {
                // Appends "api/" directly, so the setting must end with "/", or the segment runs
                // into the last part of the address.
                return Servidor == null ? Urls.UrlApiProducao : Servidor + "api/";
            }
        }

        public static string UrlSignalR
        {
            get
            {
                // Uses the same setting as UrlApi with "SignalR/Hubs/" appended, which keeps both
                // on one server.
                return Servidor == null ? UrlSignalRProducao : Servidor + "SignalR/Hubs/";
            }
        }

        /// <summary>
        /// Reads the environment variable on every access, so a change made during the run takes
        /// effect on the next read.
        /// </summary>
        private static string Servidor => System.Environment.GetEnvironmentVariable("WELDELIA_SERVER");

        public static string UrlWebSite
        {
            get
            {
                return Urls.UrlWebSiteProducao;
            }
        }

        public const string UrlApiProducao = "https://service.appserver.example/api/";

        public const string UrlSignalRProducao = "https://service.appserver.example/SignalR/Hubs/";

        public const string UrlWebSiteProducao = "https://backoffice.appserver.example/";

        #endregion

        #region Desenvolvimento

        /// <summary>
        /// No getter here returns these; code must reference them by name.
        /// </summary>
        public const string UrlApiDesenvolvimento = "http://service-dev.appserver.example/V300/api/";

        public const string UrlSignalRDesenvolvimento = "http://webservices-dev.appserver.example/V300/SignalR/Hubs/";

        public const string UrlApiLocal = "http://localhost:53630/api/";

        public const string UrlSignalRLocal = "http://localhost:53630/SignalR/Hubs/";

        public const string UrlWebSiteDesenvolvimento = "http://backoffice-dev.appserver.example/";

        public const string UrlWebSiteLocal = "http://localhost:2391/";

        #endregion

        #region link just links

        /// <summary>
        /// A video id appended to this forms a watch link.
        /// </summary>
        public const string UrlYoutubeView = "https://www.youtube.com/watch?v=";

        #endregion

        #region Repositorio AWS

        /// <summary>
        /// Each ends with "/" so that a file name can be appended.
        /// </summary>
        public const string UrlRepositorioSmall = "http://s3.amazonaws.com/appbucket/small/";

        public const string UrlRepositorioMedium = "http://s3.amazonaws.com/appbucket/medium/";

        public const string UrlRepositorioLarge = "http://s3.amazonaws.com/appbucket/large/";

        public const string UrlRepositorioAudio = "http://s3.amazonaws.com/appbucket/audio/";

        public const string UrlRepositorioVideo = "http://s3.amazonaws.com/appbucket/videos/";

        public const string UrlRepositorioDoc = "http://s3.amazonaws.com/appbucket/doc/";

        /// <summary>
        /// Thumbnail host for YouTube videos; paths under it take a video id.
        /// </summary>
        public const string UrlRepositorioYoutube = "http://img.youtube.com/vi/";

        #endregion

    }
}
