/*
 * Shows one attachment's image full screen. On appearing it hides the status bar, allows any
 * orientation and reads an attachment id from a PageItem binding context. It then loads that
 * attachment's record and shows its large image in an ImageScrollView, downloading the file first
 * when needed. During a download a label shows the percentage, and the image replaces the panel's
 * content once it finishes. Tapping shows the Barra element for three seconds, and going back
 * restores the status bar and portrait orientation.
 */
using System;
using System.Threading.Tasks;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Models;
using Xamarin.Forms;
using XLabs.Ioc;
using Plugin.DeviceInfo;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class ImageViewPage : ContentPage
    {
        public ImageViewPage()
        {
            InitializeComponent();
            try
            {

                // This gesture covers the panel before the image arrives, because once loaded the
                // panel's children are replaced by an ImageScrollView whose Tappad command does
                // the same job.
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();

                tapGesture.Tapped += async (sender, args) =>
                {
                    Barra.IsVisible = true;

                    // Each tap starts its own three-second delay, so an earlier tap's delay can
                    // hide the bar before a later tap's three seconds have passed.
                    await Task.Delay(3000);

                    Barra.IsVisible = false;
                };
                PnlPrincipal.GestureRecognizers.Add(tapGesture);
            

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        protected override void OnBindingContextChanged()
        {

            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {                  

            base.OnAppearing();
            try
            {              

                // These settings last until OnBackButtonPressed reverses them.
                DependencyService.Get<IStatusBar>().HideStatusBar();

                DependencyService.Get<IOrientation>().SetAuto();

                // When the binding context is not a PageItem, nothing is loaded. Convert.ToInt64
                // throws on a non-numeric Codigo, and the catch below handles it.
                var item = BindingContext as PageItem;
                if (item != null)
                {
                    PopularTela(Convert.ToInt64(item.Codigo));
                   
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {

            try
            {
                // This undoes the status bar and orientation changes made in OnAppearing before
                // base navigation runs.
                DependencyService.Get<IStatusBar>().ShowStatusBar();
                DependencyService.Get<IOrientation>().SetPortrait();

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBackButtonPressed", ex);
            }

            return base.OnBackButtonPressed();
        }

        private void VoltarClicked(object sender, EventArgs e)
        {
            // The Voltar button goes through the same path as the hardware back button, so the
            // restore steps run either way.
            this.OnBackButtonPressed();
        }

        private async void CarregarFoto(AnexoModel anexo, bool reload = false)
        {
            try
            {

               

                // The Status of the returned download tells whether the large file is already
                // local, running or not started.
                var download = DependencyService.Get<IDownloadHelper>().GetDownload(anexo.Path, TipoRepositorio.Large);
             

                ImageScrollView imageScroll = new ImageScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand                  
                };
                imageScroll.Tappad = new Command(async () =>
                {
                    Barra.IsVisible = true;

                    await Task.Delay(3000);

                    Barra.IsVisible = false;
                });


                // When the file is already downloaded, the image is shown at once and the method
                // returns before any progress handler is attached.
                if (download.Status == StatusDownload.Finalizado)
                {
                    ProgLoad.IsVisible = false;
                    imageScroll.ImageSource = download.Uri.AbsolutePath;
                    PnlPrincipal.Children.Clear();
                    PnlPrincipal.Children.Add(imageScroll);
                                                          

                    await Task.Delay(3000);

                    Barra.IsVisible = false;

                    return;
                }

                // Progress events are handled only when the reporter is a
                // Progress<DownloadBytesProgress>.
                var barProgress = download.ProgressReporter as Progress<DownloadBytesProgress>;

                if (barProgress != null)
                {
                    barProgress.ProgressChanged += async (sender, args) =>
                    {
                        try
                        {
                            // "P0" multiplies by 100 and drops decimals, so a PercentComplete of
                            // 0.42 shows as 42 percent in the current culture's format.
                            if (args.IsFinished)
                            {
                                LblStatus.Text = string.Empty;
                                ProgLoad.IsVisible = false;
                                imageScroll.ImageSource = download.Uri.AbsolutePath;
                                PnlPrincipal.Children.Clear();
                                PnlPrincipal.Children.Add(imageScroll);

                                await Task.Delay(3000);

                                Barra.IsVisible = false;

                       
                                return;
                            }
                            else
                                LblStatus.Text = args.PercentComplete.ToString("P0");
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "CarregarFoto", ex);
                        }
                    };
                }

                // A download already under way is not restarted, but it still gets the handler
                // above, so this page follows its progress.
                if (download.Status != StatusDownload.EmAndamento)
                    download.IniciarDownload();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex);
            }
        }

        private async void PopularTela(long anexoId)
        {
            try
            {
                AnexoModel anexo;

                using (var wsPublicacao = new PublicacaoMobileService(App.UnitOfWork))
                {
                    
                    // The attachment record supplies the Path that CarregarFoto downloads.
                    anexo = new AnexoMobileService(App.UnitOfWork).ObterAnexo(anexoId);

                  
                }

                BackgroundColor = Color.Black;
                // CarregarFoto is async void and is not awaited, so its errors are caught inside
                // it.
                CarregarFoto(anexo);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex);
            }
        }
    }
}
