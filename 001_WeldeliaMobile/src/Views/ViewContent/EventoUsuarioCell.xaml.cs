using System;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Models.Evento;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of an event's confirmed attendees; its BindingContext is an EventoUsuarioModel.
    /// </summary>
    public partial class EventoUsuarioCell : NoSelectedViewCell
    {
        public EventoUsuarioCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = BindingContext as EventoUsuarioModel;
            if (item != null)
                CarregarFoto(item);
        }

        private void CarregarFoto(EventoUsuarioModel item)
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
