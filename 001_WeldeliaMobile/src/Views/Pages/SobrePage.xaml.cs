/*
 * Shows an about screen whose buttons open external web pages through the platform, start an email
 * draft to a contact address, or push a StatusPage. Errors in the link and email handlers go to
 * ErrorHelper.TratarErro.
 */
using System;

using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Services.Email;

namespace Weldelia.Mobile.Views.Pages
{
    using Acr.UserDialogs;

    using Weldelia.Mobile.Helpers;

	public partial class SobrePage : ContentPage
	{
	    public SobrePage ()
	    {
	        InitializeComponent ();
	        NavigationPage.SetHasNavigationBar(this, true);
	        NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        private void BntFacebook_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Device.OpenUri hands the address to the platform; a malformed Uri would throw
                // while being built and land in the catch.
                Device.OpenUri(new Uri("https://www.facebook.com/examplecompany/"));
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, nameof(BtnSite_OnClicked), ex);
            }
        }

        private void BtnSite_OnClicked(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri("http://www.company.example/"));
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, nameof(BtnSite_OnClicked), ex);
            }
        }

        private void BtnContato_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Resolves the email service from the XLabs resolver. When CanSend is false the
                // user gets a two-second error toast saying no email is configured, instead of a
                // draft.
                var emailService = Resolver.Resolve<IEmailService>();
                if (emailService.CanSend)
                {
                    emailService.ShowDraft("Eu Indico - Contato", "", true, "contato@company.example");
                }
                else
                {
                    UserDialogs.Instance.ShowError("Você não tem um email configurado.", 2000);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, nameof(BtnSite_OnClicked), ex, true);
            }
        }

        private async void Status_OnClicked(object sender, EventArgs e)
        {
            // Each click pushes a new status page onto this page's own navigation stack.
            await this.Navigation.PushAsync(new StatusPage());        
        }
    }
}
