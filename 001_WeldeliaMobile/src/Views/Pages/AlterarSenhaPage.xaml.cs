/*
 * Lets the user change their password from a page. On tap, it checks that all three fields are
 * filled and that the new password matches its confirmation. It then sends the trimmed old and new
 * passwords through UsuarioMobileService while a loading indicator is shown. On success it pops
 * back to the root page and shows a success toast; on failure it shows an error toast. Exceptions
 * hide the indicator and are passed to ErrorHelper.
 */
using Acr.UserDialogs;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Weldelia.Models.Usuario;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class AlterarSenhaPage : KeyboardResizingAwareContentPage
    {
        public AlterarSenhaPage()
		{
			InitializeComponent ();
            BackgroundImage = FormatHelper.GetImageName("background2internas");
        }

        private async void Alterar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The checks use the raw text, so a field of only spaces passes here and is sent
                // as an empty string after Trim.
                if (string.IsNullOrEmpty(TxtSenha.Text) || (string.IsNullOrEmpty(TxtNovaSenha.Text) || (string.IsNullOrEmpty(TxtConfirmacao.Text))))
                {
                    await this.DisplayAlert(FormatHelper.GetString("Atencao"), FormatHelper.GetString("SenhasObrigatorias"), FormatHelper.GetString("Entendi"));
                    return;
                }

                // The comparison is on untrimmed text, so "abc" and "abc " count as different even
                // though the new password is sent trimmed.
                if (TxtNovaSenha.Text != TxtConfirmacao.Text)
                {
                    await this.DisplayAlert(FormatHelper.GetString("Atencao"), FormatHelper.GetString("SenhasNaoCoferem"), FormatHelper.GetString("Entendi"));
                    return;
                }

                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("AlterandoSenha"));

                using (var usuarioService = new UsuarioMobileService(App.UnitOfWork))
                {
                    var senhaRetorno = await usuarioService.AlterarSenha(new AlterarSenhaModel
                    {
                        SenhaAntiga = TxtSenha.Text.Trim(),
                        SenhaNova = TxtNovaSenha.Text.Trim()
                    });
                      
                    if (senhaRetorno)
                    {
                        UserDialogs.Instance.HideLoading();
                        await Navigation.PopToRootAsync();

                        // Waits briefly after hiding the loading dialog and navigating, so the
                        // toast is shown after those steps.
                        await Task.Delay(100);

                        UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("SenhaAlterada"), 2000);

                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();

                        await Task.Delay(100);

                        UserDialogs.Instance.ShowError(FormatHelper.GetString("Erro_AlterarSenha"), 2000);
                    }
                }
            }
            catch (Exception ex)
            {
                // The service call can throw while the loading indicator from ShowLoading is still
                // visible, so it is hidden here before the error is reported.
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "Alterar senha", ex, true);
            }
        }
    }
}
