/*
 * Extends the shared message model with mobile-only state and view-ready values for a chat bubble.
 * These values cover side, margins, colour, title, time text and delivery-status icon, all derived
 * from Tipo, TipoConversa, Id, DataCriacao and UsuarioStatus. A PropertyChanged handler attached
 * in the constructor re-announces those derived values when their sources change. Setting a
 * non-null Anexo first sizes the preview through SetSize and then runs LoadAnexo on a separate
 * task. LoadAnexo fetches the attachment if needed, picks a document icon or drives a download,
 * and fills ImageSource, IsLoading and ShowPlay when the file is ready.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform;
using XLabs.Platform.Device;
using Weldelia.Models;
using Weldelia.Models.Mensagem;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.MobileModels
{
    public class MensagemMobileModel : MensagemModel
    {
        private bool _sincronizado;
        private bool _enviadoPorPush;
        private int _imageWidth;
        private int _imageHeigth;
        private string _imageSource;
        private bool _isLoading;
        private bool _showPlay;

        /// <summary>
        /// Initial values are assigned before the handler below is attached, so these assignments
        /// never reach its switch.
        /// </summary>
        public MensagemMobileModel()
        {
            IsLoading = false;
            ShowPlay = false;
            ImageHeigth = 0;
            ImageWidth = 0;
            ImageSource = null;
            // Computed properties have no setter to raise their own change events, so this handler
            // raises them whenever a property they read changes.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "Id":
                    case "DataCriacao":
                        NotifyPropertyChanged(() => DataFormatada);
                        NotifyPropertyChanged(() => HoraFormatada);
                        break;
                    case "UsuarioStatus":
                        NotifyPropertyChanged(() => HoraFormatada);
                        NotifyPropertyChanged(() => ImageStatus);
                        NotifyPropertyChanged(() => ImageStatusVisible);
                        break;
                    // Sizing runs first and synchronously so the bubble has its dimensions before
                    // LoadAnexo, started as a separate task, sets the image source.
                    case "Anexo":
                        if (Anexo != null)
                        {
                            SetSize();
                            Task.Factory.StartNew(LoadAnexo);
                        }
                        break;
                }
            };
        }

        #region [ Propriedades do Mobile ]

        /// <summary>
        /// Sincronizado and EnviadoPorPush carry no [Ignore] attribute, so unlike the members below
        /// they are mapped to SQLite columns.
        /// </summary>
        public bool Sincronizado
        {
            get { return _sincronizado; }
            set { SetField(ref _sincronizado, value); }
        }

        public bool EnviadoPorPush
        {
            get { return _enviadoPorPush; }
            set { SetField(ref _enviadoPorPush, value); }
        }

        #endregion

        #region [ IgnoreAttribute ]

        /// <summary>
        /// True only when an attachment is present and its Foto reference is non-empty.
        /// </summary>
        [Ignore]
        public bool HasImage
        {
            get { return Anexo != null && !String.IsNullOrEmpty(Anexo.Foto); }
        }

        /// <summary>
        /// Display size of the attachment preview as set by SetSize; both stay 0 when the
        /// attachment lacks stored dimensions.
        /// </summary>
        [Ignore]
        public int ImageWidth
        {
            get { return _imageWidth; }
            set { SetField(ref _imageWidth, value); }
        }
        [Ignore]
        public int ImageHeigth
        {
            get { return _imageHeigth; }
            set { SetField(ref _imageHeigth, value); }
        }
        /// <summary>
        /// Holds either a bundled icon name for documents or the local path of a downloaded file;
        /// null until LoadAnexo sets it.
        /// </summary>
        [Ignore]
        public string ImageSource
        {
            get { return _imageSource; }
            set { SetField(ref _imageSource, value); }
        }
        /// <summary>
        /// True while LoadAnexo waits for a download to finish.
        /// </summary>
        [Ignore]
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetField(ref _isLoading, value); }
        }
        /// <summary>
        /// Becomes true once a finished download belongs to a video or audio attachment.
        /// </summary>
        [Ignore]
        public bool ShowPlay
        {
            get { return _showPlay; }
            set { SetField(ref _showPlay, value); }
        }
        /// <summary>
        /// Sent messages get a 40-unit left margin and received ones a 40-unit right margin, which
        /// together with HorizontalOptions pushes each bubble toward its own side.
        /// </summary>
        [Ignore]
        public int SpaceLeft
        {
            get { return Tipo == TipoMensagem.Enviada ? 40 : 0; }
        }
        [Ignore]
        public int SpaceRight
        {
            get { return Tipo == TipoMensagem.Enviada ? 0 : 40; }
        }
        [Ignore]
        public Color Background
        {
            get
            {
                return Tipo == TipoMensagem.Enviada
                    ? FormatHelper.Style.GetColorTag("Mensagem_Enviada")
                    : FormatHelper.Style.GetColorTag("Mensagem_Recebida");
            }
        }
        [Ignore]
        public LayoutOptions HorizontalOptions
        {
            get { return Tipo == TipoMensagem.Enviada ? LayoutOptions.End : LayoutOptions.Start; }
        }
        [Ignore]
        public bool IsAnexo
        {
            get { return Anexo != null; }
        }
        [Ignore]
        public bool IsTexto
        {
            get { return !String.IsNullOrEmpty(Texto); }
        }
        /// <summary>
        /// One-to-one conversations show no sender name; other conversations show Remetente.
        /// </summary>
        [Ignore]
        public string Titulo
        {
            get { return TipoConversa == TipoConversa.Single ? String.Empty : Remetente; }
        }
        /// <summary>
        /// Hidden for one-to-one conversations and for sent messages, so only received messages in
        /// other conversations show a title.
        /// </summary>
        [Ignore]
        public bool TituloVisible
        {
            get { return TipoConversa == TipoConversa.Single || Tipo == TipoMensagem.Enviada ? false : true; }
        }
        [Ignore]
        public string HoraFormatada
        {
            get
            {
                if (Id < 0)
                    return FormatHelper.GetString("Enviando");
                return DataCriacao == null ? String.Empty : FormatHelper.FormatarHoraSimples(DataCriacao.Value);
            }
        }
        /// <summary>
        /// Received messages never show a delivery icon; sent ones map NaoEntregue, Entregue and
        /// Lida to icon names and any other status to empty.
        /// </summary>
        [Ignore]
        public string ImageStatus
        {
            get
            {
                if (Tipo == TipoMensagem.Recebida)
                    return string.Empty;

                switch (UsuarioStatus)
                {
                    case TipoMensagemStatus.NaoEntregue:
                        return "msg_status_enviada";
                    case TipoMensagemStatus.Entregue:
                        return "msg_status_entregue";
                    case TipoMensagemStatus.Lida:
                        return "msg_status_lida";
                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// Covers exactly the three statuses that ImageStatus maps, so the icon is visible only
        /// when it has a name.
        /// </summary>
        [Ignore]
        public bool ImageStatusVisible
        {
            get
            {
                if (Tipo == TipoMensagem.Recebida)
                    return false;

                switch (UsuarioStatus)
                {
                    case TipoMensagemStatus.Entregue:
                    case TipoMensagemStatus.NaoEntregue:
                    case TipoMensagemStatus.Lida:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #endregion

        #region [ Methods Publics ]

        /// <summary>
        /// Runs as a separate task from the Anexo handler, so the property changes made here are
        /// raised on that task's thread.
        /// </summary>
        public void LoadAnexo()
        {

            // When only AnexoId is known, the attachment is loaded through AnexoMobileService with
            // the app's unit of work before its type is read.
            if (base.Anexo == null)
            {
                base.Anexo = new AnexoMobileService(App.UnitOfWork).ObterAnexo(base.AnexoId);
            }

            // Documents need no download: they get a fixed icon name and return here with
            // IsLoading still false.
            if (Anexo.TipoAnexo == TipoAnexo.Pdf)
            {
                ImageSource = "doc_pdf";
                return;
            }
            if (Anexo.TipoAnexo == TipoAnexo.Excel)
            {
                ImageSource = "doc_xls";
                return;
            }
            if (Anexo.TipoAnexo == TipoAnexo.Word)
            {
                ImageSource = "doc_doc";
                return;
            }

            // From here a download is expected, so the loading state is set before the download is
            // looked up.
            this.IsLoading = true;
            var download = Xamarin.Forms.DependencyService.Get<IDownloadHelper>();
            switch (Anexo.TipoAnexo)
            {
                // Photos, videos and unlisted types request TipoRepositorio.Small; audio calls
                // GetDownload without a repository argument.
                case TipoAnexo.Foto:
                case TipoAnexo.Video:
                    download =
                        Xamarin.Forms.DependencyService.Get<IDownloadHelper>().GetDownload(Anexo.Foto,
                            TipoRepositorio.Small);
                    break;
                case TipoAnexo.Audio:
                    download = Xamarin.Forms.DependencyService.Get<IDownloadHelper>().GetDownload(Anexo.Foto);
                    break;
                case TipoAnexo.Localizacao:
                    break;
                case TipoAnexo.Pdf:
                    break;
                case TipoAnexo.Word:
                    break;
                case TipoAnexo.Excel:
                    break;
                default:
                    download =
                        Xamarin.Forms.DependencyService.Get<IDownloadHelper>().GetDownload(Anexo.Foto,
                            TipoRepositorio.Small);
                    break;
            }

            // An already finished download fills the view at once; otherwise completion is awaited
            // through the progress reporter.
            if (download.Status == StatusDownload.Finalizado)
            {
                ImageSource = download.Uri.AbsolutePath;
                IsLoading = false;
                ShowPlay = Anexo.TipoAnexo == TipoAnexo.Video || Anexo.TipoAnexo == TipoAnexo.Audio;
            }
            else
            {
                ((download.ProgressReporter as Progress<DownloadBytesProgress>) ??
                 new Progress<DownloadBytesProgress>()).ProgressChanged += (sender, progress) =>
                {
                    if (progress.IsFinished)
                    {
                        ImageSource = download.Uri.AbsolutePath;
                        IsLoading = false;
                        ShowPlay = Anexo.TipoAnexo == TipoAnexo.Video || Anexo.TipoAnexo == TipoAnexo.Audio;
                    }
                };
                // A download already in progress is not started again; the handler above still
                // receives its completion.
                if (download.Status != StatusDownload.EmAndamento)
                    download.IniciarDownload();
            }

        }

        /// <summary>
        /// Sets ImageWidth and ImageHeigth for the preview from the attachment's stored dimensions
        /// and the screen width. Its caller has already checked that Anexo is not null.
        /// </summary>
        private void SetSize()
        {
            // Document types get a fixed 48 by 48 icon size whatever their stored dimensions.
            if (base.Anexo.TipoAnexo == TipoAnexo.Pdf || base.Anexo.TipoAnexo == TipoAnexo.Excel ||
                base.Anexo.TipoAnexo == TipoAnexo.Word)
            {
                ImageHeigth = 48;
                ImageWidth = 48;
                return;
            }

            if (base.Anexo.LarguraAnexo != null && base.Anexo.AlturaAnexo != null)
            {

                var display = Resolver.Resolve<IDevice>().Display;

                // Landscape images (height below width) get the screen width minus 50, capped at
                // 256; others, square ones included, get width 150. On platforms other than iOS
                // and Android the size is left unchanged.
                if (Device.OS == TargetPlatform.iOS)
                {
                    if (base.Anexo.AlturaAnexo < base.Anexo.LarguraAnexo)
                    {
                        // For example ScreenWidth 320 gives 270, capped to 256, while 300 gives
                        // 250; the height then comes from CalcularNovaAltura with the stored
                        // height, stored width and this width.
                        var width = App.ScreenWidth - 50;
                        if (width > 256)
                        {
                            width = 256;
                        }
                        ImageWidth = (int)width;
                        ImageHeigth = BitmapHelpers.CalcularNovaAltura(base.Anexo.AlturaAnexo.Value,
                            base.Anexo.LarguraAnexo.Value, width);
                    }
                    else
                    {
                        ImageWidth = 150;
                        ImageHeigth = BitmapHelpers.CalcularNovaAltura(base.Anexo.AlturaAnexo.Value,
                            base.Anexo.LarguraAnexo.Value, 150);
                    }
                }
                else if (Device.OS == TargetPlatform.Android)
                {
                    if (base.Anexo.AlturaAnexo < base.Anexo.LarguraAnexo)
                    {
                        // Here the screen width is divided by the display scale before the margin
                        // is taken: 1080 at scale 3 gives 360 - 50 = 310, capped to 256, while 720
                        // at scale 3 gives 190.
                        var width = (App.ScreenWidth / display.Scale) - 50;
                        if (width > 256)
                        {
                            width = 256;
                        }
                        ImageWidth = (int)width;
                        ImageHeigth = BitmapHelpers.CalcularNovaAltura(base.Anexo.AlturaAnexo.Value,
                            base.Anexo.LarguraAnexo.Value, ImageWidth);
                    }
                    else
                    {
                        ImageWidth = 150;
                        ImageHeigth = BitmapHelpers.CalcularNovaAltura(base.Anexo.AlturaAnexo.Value,
                            base.Anexo.LarguraAnexo.Value, ImageWidth);
                    }
                }


            }
            else
            {
                // Without both stored dimensions the preview size is reset to 0 by 0.
                ImageHeigth = 0;
                ImageWidth = 0;
            }
        }

        #endregion
    }
}
