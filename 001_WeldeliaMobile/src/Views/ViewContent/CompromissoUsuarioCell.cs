/*
 * Shows one participant row for a CompromissoUsuarioMobileModel and keeps it in step with that
 * model by listening to the bound item's PropertyChanged. A change to Foto reloads the photo, and
 * a change to Status repaints the status frame and label. A finished download is shown at once;
 * otherwise a fallback image stays until the progress reporter announces the finished file. Only a
 * cell built for an admin gets a remove action, which publishes the bound item under "Remover".
 */
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class CompromissoUsuarioCell : WeldeliaViewCell
    {
        /// <summary>
        /// The model this cell is subscribed to, kept so the handler can be detached on rebinding;
        /// without this a recycled cell would keep reacting to an item it no longer shows.
        /// </summary>
        private CompromissoUsuarioMobileModel _registroAnterior;

        public CompromissoUsuarioCell(bool admin = false)
        {
            Admin = admin;
            InitializeComponent();

            // The menu is built once from the constructor argument, so changing Admin later
            // neither adds nor removes it; the command casts BindingContext when run and sends the
            // item bound at that time.
            if (Admin)
            {
                ContextActions.Add(new MenuItem
                {
                    Text = FormatHelper.GetString("Remover"),
                    IsDestructive = true,
                    Icon = "delete",
                    Command = new Command(() =>
                    {
                        Xamarin.Forms.MessagingCenter.Send((CompromissoUsuarioMobileModel)BindingContext, "Remover");
                    })
                });
            }
        }

        public bool Admin { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_registroAnterior != null)
            {
                _registroAnterior.PropertyChanged -= OnPropertyChanged;
            }

            var item = BindingContext as CompromissoUsuarioMobileModel;
            if (item != null)
            {
                item.PropertyChanged += OnPropertyChanged;
                CarregarFoto(item);
            }

            _registroAnterior = item;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var item = sender as CompromissoUsuarioMobileModel;
            if (item == null) return;

            if (args.PropertyName == "Foto")
            {
                CarregarFoto(item);

            }

            if (args.PropertyName == "Status")
            {
                // Marshalled to the main thread because PropertyChanged runs on whatever thread
                // set the property.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PnlStatus.OutlineColor = item.CorFundo;
                    LblStatus.Text = item.StatusFormatado;
                });

            }
        }

        void CarregarFoto(CompromissoUsuarioMobileModel item)
        {
            if (string.IsNullOrEmpty(item.Foto))
            {
                ImgFoto.Source = ImageSource.FromFile("SemFoto_original");
                return;
            }

            try
            {
                var download = DependencyService.Get<IDownloadHelper>();
                download = download.GetDownload("http://s3.amazonaws.com/exampleapp/small/" + item.Foto);

                if (download.Status == StatusDownload.Finalizado)
                {
                    ImgFoto.Source = ImageSource.FromFile(download.Uri.AbsolutePath);
                }
                else
                {
                    // The fallback image stays until the progress callback below reports the
                    // finished file.
                    ImgFoto.Source = ImageSource.FromFile("SemFoto_original");

                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (progress != null)
                    {
                        progress.ProgressChanged += (s, a) =>
                        {
                            // The download can finish after the cell was rebound to another item;
                            // this check keeps a stale photo out of the reused cell.
                            if (!ReferenceEquals(item, BindingContext))
                                return;

                            if (a.IsFinished)
                            {
                                var imageAux = download.CheckImagem(download.FileName);
                                if (imageAux != null)
                                {
                                    Device.BeginInvokeOnMainThread(() => ImgFoto.Source = ImageSource.FromFile(imageAux.AbsolutePath));
                                }
                            }
                        };
                    }

                    // A download that is already EmAndamento is not restarted; the handler added
                    // above still receives its completion.
                    if (download.Status != StatusDownload.EmAndamento)
                    {
                        download.IniciarDownload();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex);
            }
        }
    }
}
