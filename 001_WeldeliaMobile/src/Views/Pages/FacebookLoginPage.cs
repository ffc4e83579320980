/*
 * A titled Facebook login page that closes itself by popping the navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weldelia.Mobile.Views.Pages
{
    public class FacebookLoginPage : ContentPage
    {     
        public FacebookLoginPage()
        {
            this.Title = "Login do Facebook";
        }

        public async Task Fechar()
        {
            // Removes whatever page is on top, which is this page only when nothing was pushed
            // after it.
            await (this as VisualElement).Navigation.PopAsync();
        }
    }
}
