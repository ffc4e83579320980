/*
 * Fills a list cell with whether a user liked or disliked a publication, when they did it, and
 * that user's photo. When the binding context is set, OnPropertyChanged calls PopularCell.
 * PopularCell resets the image, picks the text and date from Gostei or NaoGostei, and hands off to
 * CarregarFoto. CarregarFoto gets the photo's download from the IDownloadHelper service. A
 * finished download is shown at once; otherwise the cell listens to the download's progress and
 * shows the file when it finishes. progressAtual and handlerAtual hold this cell's single progress
 * subscription, so a reused cell can unhook it before subscribing again.
 */
using System;

using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class PublicacaoGosteiCell : NoSelectedViewCell
    {
        /// <summary>
        /// The progress object this cell currently listens to, paired with handlerAtual so the
        /// exact delegate added can later be removed.
        /// </summary>
        private Progress<DownloadBytesProgress> progressAtual;
        private EventHandler<DownloadBytesProgress> handlerAtual;

        public PublicacaoGosteiCell()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);
                // Only a BindingContext change refills the cell; any other property change just
                // goes to the base implementation.
                if (!string.IsNullOrEmpty(propertyName) && propertyName == "BindingContext")
                {
                    PopularCell();                 
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnPropertyChanged", ex);
            }
        }

        private void PopularCell()
        {
            try
            {               
                // The image is reset first because cells are reused. Without this, the previous
                // row's photo would stay visible while the new one loads, or when the new item has
                // no photo.
                this.ImgFoto.Source = ImageSource.FromFile("SemFoto_original");

                PublicacaoUsuarioModel item = BindingContext as PublicacaoUsuarioModel;

                // Gostei is checked first, so it wins when both are set. If neither has a value,
                // data stays DateTime.MinValue and LblTexto keeps whatever text it already had.
                DateTime data = DateTime.MinValue;
                if (item.Gostei != null)
                {
                    data = item.Gostei.Value;
                    LblTexto.Text = FormatHelper.GetString("Gostou");
                }
                else if (item.NaoGostei != null)
                {
                    data = item.NaoGostei.Value;
                    LblTexto.Text = FormatHelper.GetString("NaoGostou");
                }
                             
                LblData.Text = FormatHelper.FormatarDataLonga(data);

                CarregarFoto(item);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularCell", ex);
            }
        }

        private void CarregarFoto(PublicacaoUsuarioModel item)
        {
            try
            {
                ImageSource imagemSource;

                // The old subscription is dropped before anything else, including the early return
                // for an empty Foto. Otherwise a download started for an earlier item could still
                // update this reused cell.
                if (progressAtual != null)
                {
                    progressAtual.ProgressChanged -= handlerAtual;
                    progressAtual = null;
                }

                if (string.IsNullOrEmpty(item.Foto))
                    return;          
                                                   
                // Libera memória para download
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                // The name in item.Foto is appended to a fixed remote prefix. The returned
                // download object supplies the Status, Uri, FileName and ProgressReporter used
                // below.
                var download = DependencyService.Get<IDownloadHelper>().GetDownload("http://s3.amazonaws.com/yatapp/small/" + item.Foto);

                if (download.Status == StatusDownload.Finalizado)
                {
                    // The image source is set inside Device.BeginInvokeOnMainThread, so the update
                    // is posted to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            imagemSource = ImageSource.FromFile(download.Uri.AbsolutePath);
                            if (imagemSource != null)
                                this.ImgFoto.Source = imagemSource;
                            else
                            {
                                // Se por algum motivo não foi possível localizar a imagem, apaga do storage e faz novo download
                                download.DeleteImage(download.FileName);
                                // Once the stored file is deleted, CarregarFoto runs again for the
                                // same item and asks the helper for the download anew.
                                CarregarFoto(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "CarregarFoto", ex);
                        }
                    });
                }
                else
                {
                    // Only a Progress<DownloadBytesProgress> reporter can be hooked. For any other
                    // reporter, progressAtual becomes null and no handler is attached, although
                    // the download is still started below if it is not running.
                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    progressAtual = progress;
                    if (progress != null)
                        progress.ProgressChanged += handlerAtual = (object sender, DownloadBytesProgress args) =>
                        {
                            if (args.IsFinished)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        // This callback runs later. If the cell has been rebound
                                        // to another item in the meantime, the finished image
                                        // belongs to a different row and is ignored.
                                        if (BindingContext != item)
                                            return;
                                        imagemSource = ImageSource.FromFile(download.Uri.AbsolutePath);
                                        if (imagemSource != null)
                                            this.ImgFoto.Source = imagemSource;

                                            // Se por algum motivo não foi possível localizar a imagem, apaga do storage e faz novo download
                                            if (this.ImgFoto.Source == null)
                                                download.DeleteImage(download.FileName);

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorHelper.TratarErro(this, "CarregarFoto", ex);
                                    }
                                });
                            }
                        };

                    // The download is started only when it is not already under way, so a running
                    // download is not restarted.
                    if (download.Status != StatusDownload.EmAndamento)
                        download.IniciarDownload();                         
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex);
            }
        }
    }
}
