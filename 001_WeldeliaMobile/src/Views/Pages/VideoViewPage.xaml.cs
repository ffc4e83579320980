using System;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Shows, full screen, the video attachment whose id is the Codigo of the PageItem given as
    /// BindingContext.
    /// </summary>
    public partial class VideoViewPage : ContentPage
    {
        public VideoViewPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            try
            {
                var item = BindingContext as PageItem;
                if (item == null)
                    return;

                var anexo = new AnexoMobileService(App.UnitOfWork).ObterAnexo(Convert.ToInt64(item.Codigo));
                Video.VideoPath = anexo?.Path;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex);
            }
        }

        private async void VoltarClicked(object sender, EventArgs e)
        {
            // The page is always pushed modally by its callers.
            await Navigation.PopModalAsync();
        }
    }
}
