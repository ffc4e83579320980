/*
 * Shows a user's photo in a list cell and keeps it current while the bound UsuarioMobileModel
 * changes. OnBindingContextChanged moves the PropertyChanged subscription from the previous model,
 * held in _registroAnterior, to the new one and loads the photo. Later changes to Foto reload it
 * through OnPropertyChanged. CarregarFoto shows SemFoto_original until a finished download's file
 * can replace it.
 */
using System;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Weldelia.Mobile.Library;
using DLToolkit.PageFactory;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class SelUsuarioCell : WeldeliaViewCell
    {
        /// <summary>
        /// The model this cell last subscribed to, kept so its handler can be removed on rebinding.
        /// Without that, Foto changes on an old row's model would redraw this cell.
        /// </summary>
        private UsuarioMobileModel _registroAnterior;

        public SelUsuarioCell()
        {            
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {                                    
            base.OnBindingContextChanged();

            if (_registroAnterior != null)
                _registroAnterior.PropertyChanged -= OnPropertyChanged;

            var item = BindingContext as UsuarioMobileModel;

            if (item != null)
            {
                item.PropertyChanged += OnPropertyChanged;
                CarregarFoto(item);
            }

            // This is stored even when item is null, so a cell bound to something other than a
            // UsuarioMobileModel holds no subscription to remove next time.
            _registroAnterior = item;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var registro = sender as UsuarioMobileModel;
            if (registro == null)
                return;

            // Only Foto changes matter here; other property names fall through and are ignored.
            switch (args.PropertyName)
            {
                case "Foto":
                    CarregarFoto(registro);
                    break;
            }
        }

        private void CarregarFoto(UsuarioMobileModel item)
        {                                                          
            if (string.IsNullOrEmpty(item.Foto))
            {
                this.ImgFoto.Source = ImageSource.FromFile("SemFoto_original");

                return;
            }

            try
            {
                // The file name in item.Foto is appended to a fixed remote prefix to get the
                // download from the helper service.
                var download = DependencyService.Get<IDownloadHelper>().GetDownload("http://s3.amazonaws.com/yatapp/small/" + item.Foto);

                if (download.Status == StatusDownload.Finalizado)
                {   
                    this.ImgFoto.Source = ImageSource.FromFile(download.Uri.AbsolutePath);                    
                }
                else
                {
                    this.ImgFoto.Source = ImageSource.FromFile("SemFoto_original");

                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (progress != null)
                        progress.ProgressChanged += (s, a) =>
                        {
                            if (item != this.BindingContext)
                                return;

                            if (a.IsFinished)
                            {
                                // When the download finishes, CheckImagem is asked for the stored
                                // file's Uri. A null Uri leaves the image file named
                                // SemFoto_original in place.
                                Uri uri = download.CheckImagem(download.FileName);

                                if (uri != null)
                                {
                                    // The image update is posted to the main thread with
                                    // Device.BeginInvokeOnMainThread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        this.ImgFoto.Source = ImageSource.FromFile(uri.AbsolutePath);
                                    });
                                }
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
