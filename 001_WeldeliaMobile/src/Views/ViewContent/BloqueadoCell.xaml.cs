using System;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of the blocked users list; its BindingContext is a UsuarioBloqueioModel.
    /// </summary>
    public partial class BloqueadoCell : NoSelectedViewCell
    {
        public BloqueadoCell()
        {
            InitializeComponent();

            var remover = new MenuItem
            {
                Text = "Remover",
                Icon = "delete",
                IsDestructive = true
            };
            // Removing is left to the page subscribed to "Apagar", which reads the blocked user
            // from this cell's BindingContext.
            remover.Clicked += (sender, e) => MessagingCenter.Send(this, "Apagar");
            ContextActions.Add(remover);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = BindingContext as UsuarioBloqueioModel;
            if (item != null)
                CarregarFoto(item);
        }

        private void CarregarFoto(UsuarioBloqueioModel item)
        {
            // The placeholder also covers the wait, so a recycled cell never keeps the previous
            // person's photo.
            ImgFoto.Source = ImageSource.FromFile("SemFoto_original");
            if (string.IsNullOrEmpty(item.Foto))
                return;

            try
            {
                var download = DependencyService.Get<IDownloadHelper>().GetDownload(item.Foto, TipoRepositorio.Small);
                if (download.Status == StatusDownload.Finalizado)
                {
                    ImgFoto.Source = ImageSource.FromFile(download.Uri.AbsolutePath);
                    return;
                }

                var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                if (progress != null)
                    progress.ProgressChanged += (s, a) =>
                    {
                        // A download that ends after the cell was rebound is ignored.
                        if (a.IsFinished && item == BindingContext)
                            Device.BeginInvokeOnMainThread(() => ImgFoto.Source = ImageSource.FromFile(download.Uri.AbsolutePath));
                    };

                if (download.Status != StatusDownload.EmAndamento)
                    download.IniciarDownload();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
            }
        }
    }
}
