/*
 * Shows an attachment before sending and hands video events and the back button to
 * EnviarAnexoViewModel. Once the video finishes loading it is paused. When it is paused or
 * stopped, its thumbnail is saved as an image file and shown in place of the video.
 */
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Views.ViewModels;
using DLToolkit.PageFactory;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.DependencyServices;
using System;
using System.IO;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class EnviarAnexoViewPage : KeyboardResizingAwareContentPage, IBasePage<EnviarAnexoViewModel>
    {
        public EnviarAnexoViewPage()
        {
            this.InitializeComponent();

            videoView.LoadComplete = new Command(() =>
            {
                videoView.OnPause();
            });


            videoView.PauseOrStop = new Command(async () =>
            {
                var model = this.GetPageModel();

                // The thumbnail is written to a file first. Its Path feeds the image service, and
                // its Content bytes back a new MemoryStream each time the ImageSource is read.
                var file = await Xamarin.Forms.DependencyService.Get<IPathService>().SaveFile(videoView.Thumbnail, TipoArquivo.Imagem);

                model.Image = Xamarin.Forms.DependencyService.Get<IImageService>().OpenImage(file.Path, 0, 0);
                model.ImageSource = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(file.Content));
                model.ShowVideo = false;
                model.ShowImage = true;
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (this.GetPageModel().CancelarCommand.CanExecute(null))
                    this.GetPageModel().CancelarCommand.Execute(null);
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBackButtonPressed", ex, false);
            }
            // Returning true consumes the hardware back press, so the page leaves only if
            // CancelarCommand does so.
            return true;
        }
    }
}
