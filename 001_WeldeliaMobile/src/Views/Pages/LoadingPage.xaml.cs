/*
 * Startup screen that runs a chain of checks off the UI thread and then replaces the application's
 * main page. It first resolves the company record, then checks configuration against the app
 * version, then decides where the user lands. Each step shows its status text on the main thread
 * and, if it does not throw, calls the next step directly. When an earlier step throws, the error
 * goes to the error helper and the later steps are not called.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.Pages
{
	public partial class LoadingPage : ContentPage
	{
		public LoadingPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs the chain on a background task so the page stays responsive; it starts again
			// each time the page appears.
			Task.Factory.StartNew(VerificarEmpresa);
		}

		protected void tentarNovamente_Clicked(object sender, EventArgs e)
		{
			// Restarts the whole chain from the company check and hides the retry button while it
			// runs.
			Task.Run(() => { VerificarEmpresa(); });
			tentarNovamete.IsVisible = false;
		}

		/// <summary>
		/// Tries three lookups in order and stops at the first non-null result. The result is not
		/// used here, so the configuration check runs even if all three return null.
		/// </summary>
		public async void VerificarEmpresa()
		{
			try
			{
				// Label updates go through the main thread because this method runs on a
				// background task.
				Device.BeginInvokeOnMainThread(() => status.Text = Helpers.FormatHelper.GetString("VerificandoServidor"));

				using (MobileServices.EmpresaMobileService servico = new MobileServices.EmpresaMobileService(App.UnitOfWork))
				{
					Models.Empresa.EmpresaMobileModel empresa = await servico.Obter(true);
					if (empresa == null)
					{
						empresa = await servico.ObterPorNamespace(App.Namespace);
						if (empresa == null)
							empresa = await servico.ObterPorResource();
					}
				}

				// Called after the service is disposed and not awaited, because the method is
				// async void.
				VerificarConfiguracoes();
			}
			catch (Exception ex)
			{
				Helpers.ErrorHelper.TratarErro(this, "VerificarEmpresa", ex, false);
			}
		}

		public async void VerificarConfiguracoes()
		{
			try
			{
				Device.BeginInvokeOnMainThread(() => status.Text = Helpers.FormatHelper.GetString("VerficandoConfiguracoes"));

				using (MobileServices.ConfiguracaoMobileService servico = new MobileServices.ConfiguracaoMobileService(App.UnitOfWork))
				{
					await servico.VerificarConfiguracoes(App.Version);
				}

				// Reached only when the configuration check did not throw.
				VerificarAutenticacao();
			}
			catch (Exception ex)
			{
				Helpers.ErrorHelper.TratarErro(this, "VerificarConfiguracoes", ex, true);
			}
		}

		/// <summary>
		/// Without a saved login, or with automatic login off, the user goes to Login. Online, it
		/// logs in again with the device token and OS: success opens RootPage, failure shows an
		/// alert and opens Login. Offline, a session token lets the user into RootPage, otherwise
		/// Login.
		/// </summary>
		public async void VerificarAutenticacao()
		{
			try
			{
				Device.BeginInvokeOnMainThread(() => status.Text = Helpers.FormatHelper.GetString("VerificandoAutenticacao"));

				using (MobileServices.UsuarioMobileService servico = new MobileServices.UsuarioMobileService(App.UnitOfWork))
				{
					Models.LoginModel login = servico.ObterLogin();
					if (login == null || !login.LoginAutomatico)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								Application.Current.MainPage = new Library.WeldeliaNavigationPage(new Login())
								{
									BarBackgroundColor = Helpers.FormatHelper.Style.Colors.StatusBarBackground,
									BarTextColor = Helpers.FormatHelper.Style.Colors.StatusBarTexto
								};
							}
							catch (Exception e)
							{
								Helpers.ErrorHelper.TratarErro(this, "VerificarAutenticacao", e, true);
							}
						});

						// Returning inside the using block still disposes the service.
						return;
					}

					// Only when online are the stored credentials sent to the server again.
					bool verificarOnline = await App.UnitOfWork.IsOnline();

					if (verificarOnline)
					{
						login.DeviceToken = App.DeviceToken;
						login.DeviceOS = App.DeviceOS;
						bool loginOk = await servico.Logar(login);

						if (loginOk)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								try
								{
									Application.Current.MainPage = new RootPage();
								}
								catch (Exception e)
								{
									Helpers.ErrorHelper.TratarErro(this, "VerificarAutenticacao", e, false);
								}
							});
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								try
								{
									UserDialogs.Instance.Alert(Helpers.FormatHelper.GetString("LoginOuSenhaIncorretos"));
									Application.Current.MainPage = new Library.WeldeliaNavigationPage(new Login())
									{
										BarBackgroundColor = Helpers.FormatHelper.Style.Colors.StatusBarBackground,
										BarTextColor = Helpers.FormatHelper.Style.Colors.StatusBarTexto
									};
								}
								catch (Exception e)
								{
									Helpers.ErrorHelper.TratarErro(this, "VerificarAutenticacao", e, false);
								}
							});
						}
					}
					else if (servico.Sessao != null && !string.IsNullOrEmpty(servico.Sessao.Token))
					{
						// Offline but holding a session token, the user enters without contacting
						// the server.
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								Application.Current.MainPage = new RootPage();
							}
							catch (Exception e)
							{
								Helpers.ErrorHelper.TratarErro(this, "VerificarAutenticacao", e, true);
							}
						});
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								Application.Current.MainPage = new Library.WeldeliaNavigationPage(new Login())
								{
									BarBackgroundColor = Helpers.FormatHelper.Style.Colors.StatusBarBackground,
									BarTextColor = Helpers.FormatHelper.Style.Colors.StatusBarTexto
								};
							}
							catch (Exception e)
							{
								Helpers.ErrorHelper.TratarErro(this, "VerificarAutenticacao", e, false);
							}
						});
					}

				}
			}
			catch (Exception ex)
			{
				// Reporting and navigation sit inside their own try with an empty catch, so a
				// second failure cannot escape this async void method.
				try
				{
					Helpers.ErrorHelper.TratarErro(this, "VerificarAutenticacao", ex, false);

					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage = new Library.WeldeliaNavigationPage(new Login())
						{
							BarBackgroundColor = Helpers.FormatHelper.Style.Colors.StatusBarBackground,
							BarTextColor = Helpers.FormatHelper.Style.Colors.StatusBarTexto
						};

						// The translated message stays on screen for 10000 milliseconds over the
						// new Login page.
						UserDialogs.Instance.ShowError(Helpers.FormatHelper.TraduzirMensagem(ex.Message), 10000);
					});
				}
				catch
				{
				}
			}
		}
	}
}
