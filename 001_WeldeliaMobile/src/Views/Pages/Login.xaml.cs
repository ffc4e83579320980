/*
 * Runs the login screen. When the page appears, it loads the company record to set the title, and
 * it shows or hides the sign-up, forgot-password and network-status buttons based on the company
 * setting and on connectivity. While a handler works, SetEnableAction turns off every action, and
 * a finally block turns them back on. Login checks the fields, then the connection status. With no
 * internet, on IPv6, or with the server unreachable, it compares the typed credentials with the
 * locally stored login. Otherwise it authenticates through the user service and polls a background
 * sync before it makes RootPage the main page.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using DLToolkit.PageFactory;
using System;
using XLabs.Platform.Device;
using XLabs.Ioc;
using Weldelia.Models;
using Weldelia.Models.Configuracao;
using System.Threading.Tasks;
using Weldelia.Mobile.Resources;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Errors during construction are handed to ErrorHelper instead of propagating, so the page
        /// is still created if the XAML load or the background image fails.
        /// </summary>
        public Login()
        {
            try
            {
                InitializeComponent();
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
                // An empty back-button title here means that pages pushed on top of this one show
                // a back arrow with no text.
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);
                BackgroundImage = FormatHelper.GetImageName("background2internas");
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "load", ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The async lookups are queued on the main thread, so their results can set Title and
            // button visibility directly.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    using (var servico = new Mobile.MobileServices.EmpresaMobileService(App.UnitOfWork))
                    {
                        var empresa = await servico.Obter();
                        try
                        {
                            Title = empresa.Nome;
                            // Sign-up is shown only when the company allows it, and the offline
                            // check below can still hide it.
                            btncriarC.IsVisible = empresa.PermitirCadastro;

                            // With no connection, forgot-password and sign-up are hidden and the
                            // network-status button appears. The stored-credential check in
                            // login_Clicked then remains the way in.
                            if (!await App.UnitOfWork.IsOnline())
                            {
                                btnEsqueci.IsVisible = false;
                                btncriarC.IsVisible = false;
                                btnStatusRede.IsVisible = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "OnAppearing", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "login_Clicked", ex);
                }
            });
        }

        /// <summary>
        /// Switches all four buttons together. Disabling also removes the toolbar login item, so a
        /// login cannot start from the toolbar while another handler is running.
        /// </summary>
        private void SetEnableAction(bool enable)
        {
            if (enable)
            {
                btnLogar.IsEnabled = true;
                btnEsqueci.IsEnabled = true;
                btncriarC.IsEnabled = true;
                btnStatusRede.IsEnabled = true;
                // Cleared first, so enabling twice still leaves one login button.
                this.ToolbarItems.Clear();
                this.ToolbarItems.Add(new ToolbarItem(FormatHelper.GetString("Entrar"), "accept", () =>
                {
                    // The toolbar item reuses the login handler with the login button as sender,
                    // and login_Clicked never reads the event args.
                    login_Clicked(btnLogar, new Xamarin.Forms.BackButtonPressedEventArgs());
                }));
            }
            else
            {
                btnLogar.IsEnabled = false;
                btnEsqueci.IsEnabled = false;
                btncriarC.IsEnabled = false;
                btnStatusRede.IsEnabled = false;
                this.ToolbarItems.Clear();
            }
        }

        private async void criarc_Clicked(object sender, EventArgs e)
        {
            try
            {
                SetEnableAction(false);
                await Navigation.PushAsync(new Cadastro());
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Criar", ex);
            }
            finally
            {
                // Actions are turned back on once the push completes, so they work again when the
                // user comes back to this page.
                SetEnableAction(true);
            }
        }

        private async void esqueci_Clicked(object sender, EventArgs e)
        {
            try
            {
                SetEnableAction(false);
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(FormatHelper.GetString("ReenviandoSenha"));
                // The email comes from the login field. If the field is empty, the user is
                // prompted instead of the service being called.
                if (!string.IsNullOrEmpty(login.Text))
                {
                    var email = login.Text;
                    using (var servico = new Mobile.MobileServices.UsuarioMobileService(App.UnitOfWork))
                    {
                        var Param = new RecuperarSenhaModel();
                        Param.Email = email.Trim();
                        // The company Id is fetched again for each request and sent along with the
                        // trimmed email.
                        var empresa = await new Mobile.MobileServices.EmpresaMobileService(App.UnitOfWork).Obter();
                        Param.EmpresaId = empresa.Id;
                        
                        await servico.RecuperarSenha(Param);
                        
                        // The success alert is not awaited, so the finally block runs at once and
                        // hides the loading dialog a second time.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                DisplayAlert("", FormatHelper.GetString("SenhaEnviadaComSucesso"), FormatHelper.GetString("OK"));
                            }
                            catch (Exception ex)
                            {
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                ErrorHelper.TratarErro(this, "esqueci_Clicked", ex);
                            }
                        });
                    }
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await DisplayAlert("", FormatHelper.GetString("InformeSeuEmail"), FormatHelper.GetString("OK"));
                }
            }
            catch (Exception ex)
            {
                // A failure shows the raw exception message under the forgot-password title before
                // it is logged.
                await DisplayAlert(FormatHelper.GetString("EsqueciMinhaSenha"), ex.Message, FormatHelper.GetString("OK"));
                ErrorHelper.TratarErro(this, "esqueci_Clicked", ex);
            }
            finally
            {
                SetEnableAction(true);
                // Hiding here covers every path, including the empty-email branch that already hid
                // the dialog.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        protected async void login_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Actions stay off during validation, and each early return turns them back on.
                SetEnableAction(false);

                if (string.IsNullOrEmpty(login.Text))
                {
                    await DisplayAlert("", FormatHelper.GetString("InformeSeuEmail"), FormatHelper.GetString("OK"));
                    SetEnableAction(true);
                    return;
                }

                if (string.IsNullOrEmpty(senha.Text))
                {
                    await DisplayAlert("", FormatHelper.GetString("InformeSuaSenha"), FormatHelper.GetString("OK"));
                    SetEnableAction(true);
                    return;
                }

                // The connection status is read before any network call. The three fallbacks below
                // differ only in the alert key they show.
                ConexaoStatus status = await App.UnitOfWork.GetConexaoStatus();
                if (!status.Internet)
                {
                    LoginModel model = (new UsuarioMobileService(App.UnitOfWork)).ObterLogin();
                    if (model != null && model.Email == login.Text && model.Senha == senha.Text)
                    {
                        Application.Current.MainPage = new RootPage();
                        return;
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(FormatHelper.GetString("SemInternet"));
                        SetEnableAction(true);
                        return;
                    }
                }

                // An IPv6 connection is handled like a missing connection, so only a
                // stored-credential match lets the user in.
                if (status.TipoProtocolo == TipoProtocolo.Ipv6)
                {
                    LoginModel model = (new UsuarioMobileService(App.UnitOfWork)).ObterLogin();
                    if (model != null && model.Email == login.Text && model.Senha == senha.Text)
                    {
                        Application.Current.MainPage = new RootPage();
                        return;
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(FormatHelper.GetString("SemIpv6"));
                        SetEnableAction(true);
                        return;
                    }
                }

                // If the server is unreachable, the same stored-credential check decides whether
                // the user gets in.
                if (!status.Servidor)
                {
                    LoginModel model = (new UsuarioMobileService(App.UnitOfWork)).ObterLogin();
                    if (model != null && model.Email == login.Text && model.Senha == senha.Text)
                    {
                        Application.Current.MainPage = new RootPage();
                        return;
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(FormatHelper.GetString("SemServidor"));
                        SetEnableAction(true);
                        return;
                    }
                }

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Autenticando"));
                // The field values are captured once, so text edited during the awaits below does
                // not change what is sent.
                var loginV = login.Text;
                var senhaV = senha.Text;
                var manterLogin = swLogin.IsToggled;

                using (var servico = new Mobile.MobileServices.UsuarioMobileService(App.UnitOfWork))
                {
                    // The device Id resolved through XLabs is sent as DeviceName along with the
                    // app's token, OS and version.
                    var deviceInfo = Resolver.Resolve<IDevice>();
                    var deviceID = deviceInfo.Id;
                    var empresa = await new Mobile.MobileServices.EmpresaMobileService(App.UnitOfWork).Obter();
                    var namespaceOra = empresa.Namespace;

                    // A false result shows a generic error. Specific failures come back as
                    // exceptions whose messages the catch block maps.
                    var logar = await servico.Logar(new LoginModel { Email = loginV.Trim(), Senha = senhaV.Trim(), LoginAutomatico = manterLogin, DeviceName = deviceID, DeviceToken = App.DeviceToken, DeviceOS = App.DeviceOS, Versao = App.Version , CultureInfo = FormatHelper.GetString("CultureInfo"),Namespace = namespaceOra});
                    if (logar)
                    {
                        // The sync task is not awaited. Progress is followed through the static
                        // Sincronizando flag and SincronizacaoStatus text instead.
                        Task.Factory.StartNew(() => ConfiguracaoMobileService.SincronizarGeral(App.UnitOfWork, false));

                        // If Sincronizando is still false after this first 200 ms wait, the loop
                        // is skipped and RootPage opens immediately.
                        await Task.Delay(200);
                        var textoLoad = string.Empty;
                        while (ConfiguracaoMobileService.Sincronizando)
                        {
                            await Task.Delay(200);

                            // The dialog is rebuilt only when the status text changes. For
                            // example, a status that stays the same for five polls causes one
                            // ShowLoading, not five.
                            if (textoLoad != ConfiguracaoMobileService.SincronizacaoStatus)
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.ShowLoading(ConfiguracaoMobileService.SincronizacaoStatus);
                                textoLoad = ConfiguracaoMobileService.SincronizacaoStatus;
                            }
                        }
                        UserDialogs.Instance.HideLoading();
                        // Replacing MainPage discards this page, but the finally block still runs
                        // SetEnableAction on it.
                        Application.Current.MainPage = new RootPage();
                    }
                    else
                    {
                        // The failure alert is dispatched to the main thread and not awaited.
                        // Actions are turned back on inside the callback as well as in finally.
                        Device.BeginInvokeOnMainThread(()=>{
                            try
                            {
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                                DisplayAlert("", FormatHelper.GetString("ErroInesperado"), FormatHelper.GetString("OK"));
                                SetEnableAction(true);
                            }
                            catch (Exception ex)
                            {
                                ErrorHelper.TratarErro(this, "login_Clicked", ex);
                                SetEnableAction(true);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                // Known codes in the exception message are mapped to localized resource keys. Any
                // other message passes through TraduzirMensagem.
                switch(ex.Message)
                {
                    case "Erro_Login_01":
                        await DisplayAlert(FormatHelper.GetString("Erro"), FormatHelper.GetString("EmpresaNaoEncontrada"), FormatHelper.GetString("OK")); break;
                    case "Erro_Login_02":
                        await DisplayAlert(FormatHelper.GetString("Erro"), FormatHelper.GetString("LoginNaoEncontrado"), FormatHelper.GetString("OK")); break;
                    case "Erro_Login_03":
                        await DisplayAlert(FormatHelper.GetString("Erro"), FormatHelper.GetString("SenhaInvalida"), FormatHelper.GetString("OK")); break;
                    default:
                        await DisplayAlert(FormatHelper.GetString("Erro"), FormatHelper.TraduzirMensagem(ex.Message), FormatHelper.GetString("OK")); break;
                }
            }
            finally
            {
                // This runs on the early returns too. Because the toolbar is cleared before the
                // item is added, enabling twice stays harmless.
                SetEnableAction(true);
            }
        }

        /// <summary>
        /// Opens the network status page without awaiting the push, and actions are not turned off
        /// while the push runs.
        /// </summary>
        private void BtnStatusRede_OnClicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new StatusPage());
            return;
        }
    }
}
