/*
 * Fills a diagnostics screen with the device's id, maker and name and with the current connection
 * state. The constructor starts a background task that calls both loaders. Each loader queues its
 * work on the main thread because it writes labels. Each loader also has its own catch, so a
 * failure in one still leaves the other's labels filled.
 */
using System;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Net.Http;
using Weldelia.Mobile.Helpers;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class StatusPage : ContentPage
    {
        public StatusPage()
        {
            InitializeComponent();

            // The outer catch only sees errors thrown while queueing the work; errors inside the
            // queued work are handled in the loaders.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.BuscarDadosDoDispositivo();
                    this.BuscarDadosDaRede();
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this,"Load", ex);
                }
            });
        }

        protected void BuscarDadosDoDispositivo()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // IDevice comes from the XLabs resolver, so the platform must have registered
                    // it; otherwise the catch reports the error and the labels stay unchanged.
                    var device = Resolver.Resolve<IDevice>();
                    LblDispositivoID.Text = device.Id;
                    LblDispositivoNome.Text = string.Format("{0} - {1}", device.Manufacturer, device.Name);
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this,  "BuscarDadosDoDispositivo", ex);
                }
            });
        }

        protected void BuscarDadosDaRede()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await App.UnitOfWork.IsOnline();
                    var conexao = await App.UnitOfWork.GetConexaoStatus();
                    LblInternet.Text = conexao.Internet ? "Conectado" : "Off-Line";
                    // With no internet, the server, interface, protocol and speed labels get fixed
                    // placeholder texts instead of values from conexao.
                    if(!conexao.Internet)
                    {
                        LblServidor.Text = "Off-Line";
                        LblInterface.Text = "Indisponivel";
                        LblProtocolo.Text = "Indisponivel";
                        LblVelocidade.Text = "0";
                    }
                    else
                    {
                        LblServidor.Text = conexao.Servidor ? "On-Line" : "Off-Line";
                        LblInterface.Text = conexao.TipoInternet.ToString();
                        LblProtocolo.Text = conexao.TipoProtocolo.ToString();
                        // Velocidade may be null, and null or any value of zero or less shows "Não
                        // identificada.". For example, 0 gives that text, while 54 shows "54".
                        LblVelocidade.Text = (conexao.Velocidade == null || conexao.Velocidade <= 0) ? "Não identificada." : conexao.Velocidade.ToString();
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "BuscarDadosDaRede", ex);
                }
            });
        }
    }
}
