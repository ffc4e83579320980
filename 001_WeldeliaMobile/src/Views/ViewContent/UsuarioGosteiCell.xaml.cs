/*
 * Fills a list cell from a UsuarioGosteiModel whenever its BindingContext changes. The date goes
 * into a label, and the photo is either a fixed image file or one fetched through the
 * IDownloadHelper dependency service. If the download is already finished, the image is set at
 * once on the main thread; otherwise a progress handler sets it on completion, and the download is
 * started if it is not yet running. Every step catches its own exceptions and passes them to
 * ErrorHelper.TratarErro instead of throwing.
 */
using System;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Weldelia.Models.Usuario;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Views.ViewContent {
    public partial class UsuarioGosteiCell : NoSelectedViewCell {
        public UsuarioGosteiCell() {
            InitializeComponent();
        }

        /// <summary>
        /// Ao alterar o BindingContext, preencher a Cell.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null) {
            try {
                // The base call runs first, so the new BindingContext is already in place when
                // PopularCell reads it.
                base.OnPropertyChanged(propertyName);
                if (!string.IsNullOrEmpty(propertyName) && propertyName == "BindingContext") {
                    PopularCell();
                }
            }
            catch (Exception e) {
                ErrorHelper.TratarErro(this, "OnPropertyChanged", e, false);
            }
        }

        /// <summary>
        /// Carregar informações da Cell.
        /// </summary>
        private void PopularCell() {
            try {
                // Any context that is not a UsuarioGosteiModel, including null, leaves the cell
                // unchanged.
                UsuarioGosteiModel item = BindingContext as UsuarioGosteiModel;
                if (item == null) {
                    return;
                }
                LblTexto.Text = string.Empty;
                LblData.Text = FormatHelper.FormatarDataLonga(item.DataGostei);
                
                if (string.IsNullOrEmpty(item.Foto)) {
                    // A null or empty Foto never reaches CarregarFoto, so no download is requested
                    // for it.
                    ImgFoto.Source = ImageSource.FromFile("SemFoto_original");
                } else {
                    CarregarFoto(item);
                }
    
            }
            catch (Exception e) {
                ErrorHelper.TratarErro(this, "PupulaCell", e, false);
            }
        }

        /// <summary>
        /// Carregar foto do usuário.
        /// </summary>
        private void CarregarFoto(UsuarioGosteiModel item) {
            try {
                ImageSource foto;
                if (string.IsNullOrEmpty(item.Foto)) {
                    return;
                }
                // Forces a blocking collection of every generation each time a photo is requested.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                IDownloadHelper download = DependencyService.Get<IDownloadHelper>();
                download = download.GetDownload("http://media.example/small/" + item.Foto, null, false);
                // A finished download means the file is already at download.Uri, so the image can
                // be set without waiting for progress events.
                if (download.Status == StatusDownload.Finalizado) {
                    Device.BeginInvokeOnMainThread(() => {
                        try {
                            foto = ImageSource.FromFile(download.Uri.AbsolutePath);
                            if (foto != null) {
                                ImgFoto.Source = foto;

                            }
                            else {
                                // When no image source is obtained, the file is deleted and
                                // CarregarFoto runs again for the same item.
                                download.DeleteImage(download.FileName);
                                CarregarFoto(item);
                            }
                        }
                        catch (Exception e) {
                            ErrorHelper.TratarErro(this, "CarregarFoto", e, false);
                        }
                    });
                } else {
                    // If the reporter is not a Progress<DownloadBytesProgress>, no handler is
                    // attached and this path never sets the image.
                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (progress != null) {
                        progress.ProgressChanged += (sender, args) => {
                            if (args.IsFinished) {
                                Device.BeginInvokeOnMainThread(() => {
                                    try {
                                        // Cells are reused while scrolling, so a download that
                                        // finishes after the cell was bound to another item must
                                        // not overwrite that item's photo.
                                        if (!ReferenceEquals(BindingContext, item)) {
                                            return;
                                        }
                                        foto = ImageSource.FromFile(download.Uri.AbsolutePath);
                                        if (foto != null) {
                                            ImgFoto.Source = foto;
                                        }
                                        // A null source after the assignment attempt means the
                                        // file could not be used, so it is removed.
                                        if (ImgFoto.Source == null) {
                                            download.DeleteImage(download.FileName);
                                        }
                                    }
                                    catch (Exception e) {
                                        ErrorHelper.TratarErro(this, "CarregarFoto", e, false);
                                    }
                                });
                            }
                        };
                    }
                    // Avoids starting a download that is already running; the handler attached
                    // above still fires when that download completes.
                    if (download.Status != StatusDownload.EmAndamento) {
                        download.IniciarDownload();
                    }
                }
            }
            catch (Exception e) {
                ErrorHelper.TratarErro(this, "CarregarFoto", e, false);
            }
        }
    }
}
