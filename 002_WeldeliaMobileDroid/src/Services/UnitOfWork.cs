/*
 * Android side of IUnitOfWork: a single lazily opened SQLite connection to the database file in
 * the app's files folder, network checks read fresh from the ConnectivityManager on every call, a
 * connection status report, and notifications built by NotifyHelper.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using SQLite.Net;
using Weldelia.Mobile.Droid.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Contants;

namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// The app's database file, the device's network and the notifications of new messages and
    /// publications.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        private SQLiteConnection _conexao;

        public static UnitOfWork Current { get; set; }

        public SQLiteConnection GetConnection()
        {
            // Opened on first use and reused afterwards, so every caller shares this one
            // connection.
            return _conexao ?? (_conexao = new SQLiteConnection(Path.Combine(Application.Context.FilesDir.AbsolutePath, Keys.NomeDoBanco)));
        }

        /// <summary>
        /// A property, so each check reads the current network; it is null when there is none,
        /// which IsOnline reports as false and IsWifi as not Wi-Fi.
        /// </summary>
        private static NetworkInfo Rede => ((ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;

        public Task<bool> IsOnline()
        {
            return Task.FromResult(Rede?.IsConnected ?? false);
        }

        public Task<bool> IsWifi()
        {
            return Task.FromResult(Rede?.Type == ConnectivityType.Wifi);
        }

        /// <summary>
        /// The network, whether the server answers its ping, and the protocol the server's address
        /// uses; the speed is not measured.
        /// </summary>
        public async Task<ConexaoStatus> GetConexaoStatus()
        {
            var status = new ConexaoStatus { Internet = await IsOnline(), TipoProtocolo = TipoProtocolo.Ipv4 };
            // When offline the report returns at once with Ipv4 and the other fields left at their
            // defaults, without a ping.
            if (!status.Internet)
                return status;

            status.TipoInternet = await IsWifi() ? TipoInternet.Wifi : TipoInternet.Dados;
            using (var servico = new ConfiguracaoMobileService(this))
                status.Servidor = await servico.Ping();
            try
            {
                var enderecos = await Dns.GetHostAddressesAsync(new System.Uri(Urls.UrlApi).Host);
                // Ipv6 is set only when every resolved address is IPv6, and Any is needed because
                // All is true for an empty result; a DNS failure leaves Ipv4.
                if (enderecos.Any() && enderecos.All(e => e.AddressFamily == AddressFamily.InterNetworkV6))
                    status.TipoProtocolo = TipoProtocolo.Ipv6;
            }
            catch (SocketException)
            {
            }
            return status;
        }

        public void NotificarMensagem(MensagemMobileModel msg)
        {
            NotifyHelper.CreateNotification(msg);
        }

        public void NotificarPublicacao(IList<PublicacaoMobileModel> pubs)
        {
            foreach (var pub in pubs)
                NotifyHelper.CreateNotification(pub);
        }
    }
}
