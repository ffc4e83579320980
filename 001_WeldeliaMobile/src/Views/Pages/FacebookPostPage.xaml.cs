/*
 * Page for writing a Facebook post: the text field gets focus each time the page appears, and the
 * share menu shows a loading dialog, with any exception sent to ErrorHelper.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class FacebookPostPage : KeyboardResizingAwareContentPage
    {
        public FacebookPostPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs after base.OnAppearing, so focus is requested every time the page comes back
            // into view, not only the first time.
            TxtTexto.Focus();
        }

        private async void MenuCompartilhar_OnClicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Postando no Facebook");
            }
            catch(Exception exception)
            {
                ErrorHelper.TratarErro(this, "MenuCompartilhar_OnClicked", exception);
            }
        }
    }
}
