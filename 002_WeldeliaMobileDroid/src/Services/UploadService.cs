/*
 * Uploads files to an Amazon S3 bucket and deletes them from it, reading the access key and secret
 * from the mobile configuration service on each call. It also lets the Android app send a picked
 * file as a chat attachment. Both CreateUploadTask overloads build an object key from the
 * repository folder and a file name. They send transfer, completion and failure events through the
 * shared ProgressReporter and return the name, or an empty string on error. EnviarAnexo chains
 * these steps: it classifies the file by extension, shows a progress dialog fed by
 * ProgressReporter, uploads the file, registers the attachment with the message service and opens
 * the forward page.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs;
using XLabs.Ioc;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Pages;

namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Preserve with AllMembers keeps the Xamarin linker from removing any member of this class.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class UploadService : Weldelia.Mobile.DependencyServices.IUploadService
    {

        #region Properties

        /// <summary>
        /// Every upload on this instance reports to this one reporter, so an attached handler sees
        /// the events of all uploads, told apart only by their file name.
        /// </summary>
        public IProgress<UploadBytesProgress> ProgressReporter { get; set; }
        /// <summary>
        /// Shared by all uploads started on this instance; CancelUpload cancels it and swaps in a
        /// new source.
        /// </summary>
        private CancellationTokenSource cancel;
        public readonly int BufferSize = 4096;
        
        #endregion

        #region Constructor

        public UploadService()
        {
            // A Progress<T> posts its reports to the synchronization context that was current when
            // it was built, so handlers run there rather than on the transfer thread.
            ProgressReporter = new Progress<UploadBytesProgress>();
            cancel = new CancellationTokenSource();
        }

        #endregion

        #region Metodos

        public async Task<string> CreateUploadTask(Stream stream, TipoRepositorio repositorio, bool publico = true, string fileName = null)
        {
            try
            {
                // Names are generated only when the caller gives none; repositories not listed in
                // the switch, such as Large, Videos or Doc, need a caller-supplied name, as
                // EnviarAnexo provides.
                if (string.IsNullOrEmpty(fileName))
                {
                    switch (repositorio)
                    {
                        case TipoRepositorio.Avatar:
                        case TipoRepositorio.AvatarGrupo:
                        case TipoRepositorio.LogoEmpresa:
                            fileName = PathService.GetName(stream, tipo: TipoArquivo.Jpg);
                            break;
                        case TipoRepositorio.Thumb:
                            fileName = PathService.GetName(stream, tipo: TipoArquivo.JpgThumb);
                            break;
                        case TipoRepositorio.ThumbToken:
                            fileName = PathService.GetName(stream, tipo: TipoArquivo.JpgThumbToken);
                            break;
                        case TipoRepositorio.ThumbVideo:
                            fileName = PathService.GetName(stream, TipoArquivo.JpgThumbVideo);
                            break;
                    }
                }
                using (ConfiguracaoMobileService servico = new ConfiguracaoMobileService(UnitOfWork.Current))
                {
                    // Credentials come from the configuration returned by Obter on every call, so
                    // a changed key takes effect on the next upload.
                    var config = await servico.Obter();
                    var client = new AmazonS3Client(new BasicAWSCredentials(config.S3Key, config.S3Secret), RegionEndpoint.USEast1);
                    string bucketName = "yatapp";
                    // The key is the lower-cased repository name, a slash and the file name: Thumb
                    // with a.jpg gives thumb/a.jpg. publico chooses between public read and
                    // authenticated read.
                    var request = new PutObjectRequest()
                    {
                        BucketName = bucketName,
                        InputStream = stream,
                        CannedACL = publico ? S3CannedACL.PublicRead : S3CannedACL.AuthenticatedRead,
                        Key = string.Format("{0}/{1}", repositorio.ToString().ToLower(), fileName)
                    };
                    // Fires as the request body is read, carrying the transferred and total byte
                    // counts for this file.
                    request.StreamTransferProgress += (sender, args) => ProgressReporter.Report(new UploadBytesProgress(fileName, args.TransferredBytes, args.TotalBytes));
                    // ContinueWith runs after success, failure and cancellation alike, and
                    // awaiting it waits until the reports below have been sent.
                    await client.PutObjectAsync(request, cancel.Token).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            ProgressReporter.Report(new UploadBytesProgress(fileName, task.Exception.Message));
                            // A failed upload goes on to the catch below, which returns no name.
                            task.GetAwaiter().GetResult();
                        }

                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            ProgressReporter.Report(new UploadBytesProgress(fileName, true));
                        }

                        // A canceled upload lets the continuation complete normally, so nothing is
                        // thrown and the method still returns fileName.
                        if (task.IsCanceled)
                        {
                            ProgressReporter.Report(new UploadBytesProgress(fileName, false));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // The empty string is the only failure signal callers get; the exception itself
                // stops here.
                ErrorHelper.TratarErro(this, "CreateUploadTask", ex, false);
                return String.Empty;
            }
            return fileName;
        }


        /// <summary>
        /// Same flow as the stream overload, but the bytes are wrapped in a MemoryStream and a name
        /// is also generated for the Small repository.
        /// </summary>
        public async Task<string> CreateUploadTask(byte[] byteArr, TipoRepositorio repositorio, bool publico = true, string fileName = null)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    switch (repositorio)
                    {
                        case TipoRepositorio.Small:
                        case TipoRepositorio.Avatar:
                        case TipoRepositorio.AvatarGrupo:
                        case TipoRepositorio.LogoEmpresa:
                            fileName = PathService.GetName(byteArr, tipo: TipoArquivo.Jpg);
                            break;
                        case TipoRepositorio.Thumb:
                            fileName = PathService.GetName(byteArr, tipo: TipoArquivo.JpgThumb);
                            break;
                        case TipoRepositorio.ThumbToken:
                            fileName = PathService.GetName(byteArr, tipo: TipoArquivo.JpgThumbToken);
                            break;
                        case TipoRepositorio.ThumbVideo:
                            fileName = PathService.GetName(byteArr, TipoArquivo.JpgThumbVideo);
                            break;
                    }
                }
                using (ConfiguracaoMobileService servico = new ConfiguracaoMobileService(UnitOfWork.Current))
                {
                    var config = await servico.Obter();
                    var client = new AmazonS3Client(new BasicAWSCredentials(config.S3Key, config.S3Secret), RegionEndpoint.USEast1);
                    string bucketName = "yatapp";
                    var request = new PutObjectRequest()
                    {
                        BucketName = bucketName,
                        CannedACL = publico ? S3CannedACL.PublicRead : S3CannedACL.AuthenticatedRead,
                        InputStream = new MemoryStream(byteArr),
                        Key = string.Format("{0}/{1}", repositorio.ToString().ToLower(), fileName)
                    };
                    request.StreamTransferProgress += (sender, args) => ProgressReporter.Report(new UploadBytesProgress(fileName, args.TransferredBytes, args.TotalBytes));
                    await client.PutObjectAsync(request, cancel.Token).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            ProgressReporter.Report(new UploadBytesProgress(fileName, task.Exception.Message));
                            // A failed upload goes on to the catch below, which returns no name.
                            task.GetAwaiter().GetResult();
                        }

                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            ProgressReporter.Report(new UploadBytesProgress(fileName, true));
                        }

                        if (task.IsCanceled)
                        {
                            ProgressReporter.Report(new UploadBytesProgress(fileName, false));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CreateUploadTask", ex, false);
                return String.Empty;
            }
            return fileName;
        }
        /// <summary>
        /// Cancels the token that in-flight uploads were given; an upload that has already finished
        /// is unaffected.
        /// </summary>
        public void CancelUpload()
        {
            cancel.Cancel();
            // A later upload on this service gets a token of its own.
            cancel = new CancellationTokenSource();
        }

        /// <summary>
        /// Deletes the object at the same folder/name key the uploads build. Errors are logged and
        /// swallowed, so callers cannot tell a failed delete from a successful one.
        /// </summary>
        public async Task RemoveArquivo(TipoRepositorio repostorio, string nomeImagem)
        {
            using (ConfiguracaoMobileService servico = new ConfiguracaoMobileService(UnitOfWork.Current))
            {
                try
                {
                    var config = await servico.Obter();
                    var client = new AmazonS3Client(new BasicAWSCredentials(config.S3Key, config.S3Secret), RegionEndpoint.USEast1);
                    string bucketName = "yatapp";
                    await client.DeleteObjectAsync(bucketName, string.Format("{0}/{1}", repostorio.ToString().ToLower(), nomeImagem));
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "RemoveArquivo", ex, false);
                }
            }
        }

        /// <summary>
        /// Being async void, it returns to its caller at the first await, and its errors reach only
        /// the catch below.
        /// </summary>
        public async void EnviarAnexo(string path)
        {
            // Declared before the try, so the catch can hide the dialog once it is shown.
            Acr.UserDialogs.IProgressDialog progressDialog = null;
            try
            {
                PathService pathService = new PathService();
                FileInfo infoArquivo = new FileInfo(path);

                Models.TipoAnexo tipo = Models.TipoAnexo.Desconhecido;
                // The match is case-sensitive, so .JPG or .PDF fall through to Desconhecido and
                // get the invalid-format alert.
                switch (infoArquivo.Extension)
                {
                    case ".jpg":
                    case ".png":
                        tipo = Models.TipoAnexo.Imagem;
                        break;
                    case ".mp4":
                        tipo = Models.TipoAnexo.Video;
                        break;
                    case ".pdf":
                        tipo = Models.TipoAnexo.Pdf;
                        break;
                    case ".doc":
                    case ".docx":
                        tipo = Models.TipoAnexo.Doc;
                        break;
                    case ".xls":
                    case ".xlsx":
                        tipo = Models.TipoAnexo.Xls;
                        break;
                }

                // Unknown formats stop here, before any dialog is shown or any file is read.
                if (tipo == Models.TipoAnexo.Desconhecido)
                {
                    await UserDialogs.Instance.AlertAsync("Formato de arquivo inválido");
                    return;
                }
                
                progressDialog = UserDialogs.Instance.Progress(new ProgressDialogConfig()
                {
                    Title = "Lendo arquivo",
                    IsDeterministic = false,
                    AutoShow = true,
                });
                progressDialog.Show();
                byte[] arquivo = pathService.OpenFileToBytes(path);
                FileInfoModel arquivoConvert = await pathService.SaveFile(arquivo, TipoArquivo.JpgThumbVideo, infoArquivo.Extension);

                progressDialog.Title = "Criando Anexo";
                // The dialog's cancel button calls CancelUpload, which cancels the shared token
                // that the upload below is given.
                progressDialog.SetCancel(this.CancelUpload, FormatHelper.GetString("Cancelar"));
                (ProgressReporter as Progress<UploadBytesProgress> ?? new Progress<UploadBytesProgress>()).ProgressChanged += (sender, progress) =>
                {
                    // Cancellation is checked before completion, and both hide the dialog; any
                    // other report only updates the title with the percentage.
                    if (progress.IsCancel)
                    {
                        progressDialog.Hide();
                        UserDialogs.Instance.AlertAsync("Upload Cancelado");
                        return;
                    }
                    if (progress.IsFinished)
                    {
                        progressDialog.Hide();
                        return;
                    }
                    // The percentage is scaled by 0.9 and formatted with P1, which multiplies by
                    // 100, so a PercentComplete of 0.5 shows as 45.0 %.
                    progressDialog.Title = string.Format("{0} {1}", FormatHelper.GetString("Enviando"), (progress.PercentComplete * 0.9).ToString("P1"));
                };



                // Stored where the chat opens it from: images in Large, videos in Videos, documents in Doc.
                string caminhoArquivo = await CreateUploadTask(arquivoConvert.Content, tipo == Models.TipoAnexo.Imagem ? TipoRepositorio.Large : tipo == Models.TipoAnexo.Video ? TipoRepositorio.Videos : TipoRepositorio.Doc, false, arquivoConvert.Name);

                // The path returned by CreateUploadTask is registered with the message service,
                // and the returned attachment, with its Id, is wrapped in a message for the
                // forward page.
                using (MensagemMobileService servico = new MensagemMobileService(UnitOfWork.Current))
                {
                    Models.AnexoModel anexo = await servico.EnviarAnexo(new Models.AnexoModel { Path = caminhoArquivo, TipoAnexo = tipo, TamanhoAnexo = arquivoConvert.Size });

                    Mobile.MobileModels.MensagemMobileModel msgEncaminhada = new MobileModels.MensagemMobileModel
                    {
                        AnexoId = anexo.Id,
                        Anexo = anexo,
                        Tipo = Models.TipoMensagem.Imagem,
                        Texto = infoArquivo.Name,

                    };
                    EncaminharViewPage princMastPage = new EncaminharViewPage(msgEncaminhada);

                    // The forward page is pushed modally, so the user picks where to send the
                    // message before returning.
                    await App.Navigation.PushModalAsync(princMastPage);
                }
            }
            catch (Exception ex)
            {
                // Still null if the error came before the dialog was created, in which case there
                // is nothing to hide.
                progressDialog?.Hide();
                ErrorHelper.TratarErro(this, "EnviarAnexo", ex, false);
            }
            
        }

        #endregion
    }
}
