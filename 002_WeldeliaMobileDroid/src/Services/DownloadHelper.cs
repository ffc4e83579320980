/*
 * Downloads media files into per-type folders under the app data directory and reports their
 * progress. GetDownload hands out instances from a static list shared by every instance, matched
 * by local file name (and by repository for the bucket variant); a new instance is first set up by
 * Construir. Construir works out the local name, sorts the file into photo, video, audio or
 * document by extension, and sets Uri and Status to complete when the file is already on disk.
 * IniciarDownload then fetches UrlDownload over HTTP with WebClient, or fetches the object from an
 * S3 bucket when the instance was built with a repository. Both paths re-check the file with the
 * matching Check method when they finish, set Status, and send a final progress report; a failed
 * transfer deletes the partial file. Construir must run before IniciarDownload, because the target
 * folder, the object key and the reporter all come from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Android.Graphics;
using Android.Util;
using Java.Net;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.Droid.Services
{
    public class DownloadHelper : IDownloadHelper
    {
        public static readonly int BufferSize = 4096;

        /// <summary>
        /// Static, so every DownloadHelper sees the same registry. Adds and removes take a lock on
        /// the list; the FirstOrDefault lookups in GetDownload read it without one.
        /// </summary>
        private static List<IDownloadHelper> _downloads = new List<IDownloadHelper>();

        /// <summary>
        /// Set only by the repository overload of Construir. Its lowercase name becomes the first
        /// segment of the bucket object key.
        /// </summary>
        public TipoRepositorio TipoRepositorio { get; set; }

        /// <summary>
        /// Picks the branch in IniciarDownload: true sends it to the bucket transfer, false to the
        /// plain HTTP download of UrlDownload.
        /// </summary>
        public bool Autenticado { get; set; }

        public string UrlDownload { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Created anew by each unauthenticated IniciarDownload call and never set on the bucket
        /// path, so CancelarDownload has nothing to cancel there.
        /// </summary>
        public WebClient Client { get; private set; }

        public StatusDownload Status { get; set; }

        public TipoArquivo TipoArquivo { get; private set; }

        /// <summary>
        /// Non-null only after a Check method has found the file in its type folder. Images must
        /// also decode, so callers can treat a non-null Uri as a usable local file.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Created by Construir only when the file is not already on disk. An instance that starts
        /// out complete keeps no reporter unless the caller assigns one.
        /// </summary>
        public IProgress<DownloadBytesProgress> ProgressReporter { get; set; }

        /// <summary>
        /// Sets up a plain HTTP download. Without fileName, the local name is taken from the URL
        /// and the URL is used as is. With fileName, noMerge decides whether the URL is a base to
        /// append the name to.
        /// </summary>
        public void Construir(string url, string fileName = null, bool noMerge = false)
        {
            try
            {
                if (fileName == null)
                {
                    // Known storage prefixes are removed; the medium and large ones leave a marker
                    // instead so sizes of the same image don't collide. For example, a URL under
                    // the medium prefix with remainder abc/1.jpg becomes medium_abc/1.jpg here.
                    fileName = url
                        .Replace("http://s3.amazonaws.com/yatapp/small/", string.Empty)
                        .Replace("http://s3.amazonaws.com/yatapp/medium/", "medium_")
                        .Replace("http://s3.amazonaws.com/yatapp/large/", "large_")
                        .Replace("http://img.youtube.com/vi/", string.Empty)
                        .Replace("http://s3.amazonaws.com/yatapp/videos/", string.Empty)
                        .Replace("http://s3.amazonaws.com/yatapp/audio/", string.Empty)
                        .Replace("http://s3.amazonaws.com/yatapp/doc/", string.Empty);
                    // Flattens what remains into one file name, so medium_abc/1.jpg becomes
                    // medium_abc_1.jpg. Without this the local path would point into subfolders
                    // that Mkdirs never creates.
                    fileName = fileName.Replace("/", "_");
                    UrlDownload = url;
                }
                else
                {
                    // With noMerge false, url is a base and fileName is appended (base plus
                    // "a.pdf" fetches base + "a.pdf"). With noMerge true, url is fetched as given
                    // and fileName only names the local copy.
                    UrlDownload = noMerge ? url : $"{url}{fileName}";
                }
                FileName = fileName;
                Autenticado = false;
                // The lowercased extension picks the type, which decides the folder and the Check
                // method. A file with any other extension, or with none, is a document. Here .mov
                // counts as a document, while the repository overload treats it as video.
                switch (new FileInfo(fileName).Extension.ToLower())
                {
                    case ".jpg":
                    case ".png":
                    case ".gif":
                        TipoArquivo = TipoArquivo.Foto;
                        Uri = CheckImagem(fileName);
                        break;

                    case ".mpeg":
                    case ".mp4":
                    case ".3gp":
                        TipoArquivo = TipoArquivo.Video;
                        Uri = CheckVideo(fileName);
                        break;

                    case ".mp3":
                    case ".wav":
                    case ".raw":
                    case ".ac3":
                        TipoArquivo = TipoArquivo.Audio;
                        Uri = CheckAudio(fileName);
                        break;

                    default:
                        TipoArquivo = TipoArquivo.Documento;
                        Uri = CheckDoc(fileName);
                        break;
                }
                // A file already on disk marks the instance complete at once, so the caller can
                // skip IniciarDownload. Otherwise a reporter is made ready for the transfer.
                if (Uri != null)
                {
                    Status = StatusDownload.Completo;
                }
                else
                {
                    ProgressReporter = new Progress<DownloadBytesProgress>();
                }
            }
            catch (System.Exception ex)
            {
                // Errors, such as a name that FileInfo rejects, are passed to ErrorHelper. Fields
                // assigned before the failure keep their values.
                ErrorHelper.TratarErro(this, "Construir", ex);
            }
        }

        /// <summary>
        /// Sets up a download of a bucket object. FileName is both the local file name and the last
        /// segment of the object key. Only CheckImagem and DeleteImage flatten slashes in it, so
        /// the other types keep the name as given.
        /// </summary>
        public void Construir(string fileName, TipoRepositorio tipo)
        {
            try
            {
                FileName = fileName;
                TipoRepositorio = tipo;
                Autenticado = true;
                switch (new FileInfo(fileName).Extension.ToLower())
                {
                    case ".jpg":
                    case ".png":
                    case ".gif":
                        TipoArquivo = TipoArquivo.Foto;
                        Uri = CheckImagem(fileName);
                        break;

                    case ".mov":
                    case ".mpeg":
                    case ".mp4":
                    case ".3gp":
                        TipoArquivo = TipoArquivo.Video;
                        Uri = CheckVideo(fileName);
                        break;

                    case ".mp3":
                    case ".wav":
                    case ".raw":
                    case ".ac3":
                        TipoArquivo = TipoArquivo.Audio;
                        Uri = CheckAudio(fileName);
                        break;

                    default:
                        TipoArquivo = TipoArquivo.Documento;
                        Uri = CheckDoc(fileName);
                        break;
                }
                if (Uri != null)
                {
                    Status = StatusDownload.Completo;
                }
                else
                {
                    ProgressReporter = new Progress<DownloadBytesProgress>();
                }
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "Construir", ex);
            }
        }

        /// <summary>
        /// Status goes to EmDownload before any request starts, so a caller polling Status sees the
        /// change at once.
        /// </summary>
        public void IniciarDownload()
        {
            try
            {
                if (Autenticado)
                {
                    // Runs async void, so this returns before the bucket transfer completes. Its
                    // outcome appears only through Status, Uri and the reporter.
                    IniciarDownloadAutenticado();
                }
                else
                {
                    Status = StatusDownload.EmDownload;
                    // A new client per call. Calling again replaces Client, and CancelarDownload
                    // then reaches only the newest transfer.
                    Client = new WebClient();
                    Client.DownloadProgressChanged +=
                        (sender, args) =>
                        {
                            try
                            {
                                ProgressReporter?.Report(
                                    new DownloadBytesProgress(
                                        FileName,
                                        args.BytesReceived,
                                        args.TotalBytesToReceive));
                            }
                            catch (System.Exception exception)
                            {
                                ErrorHelper.TratarErro(this, "IniciarDownload", exception);
                                Status = StatusDownload.Erro;
                            }
                        };
                    // Runs when the transfer ends. On cancellation or error the partial file is
                    // deleted first; otherwise a later Construir's Check call would mistake it for
                    // a finished download and mark it complete.
                    Client.DownloadFileCompleted += (sender, args) =>
                    {
                        if (args.Cancelled || args.Error != null)
                        {
                            Status = StatusDownload.Erro;
                            switch (TipoArquivo)
                            {
                                case TipoArquivo.Foto:
                                    DeleteImage(FileName);
                                    break;

                                case TipoArquivo.Video:
                                    DeleteVideo(FileName);
                                    break;

                                case TipoArquivo.Audio:
                                    DeleteAudio(FileName);
                                    break;

                                case TipoArquivo.Documento:
                                    DeleteDoc(FileName);
                                    break;
                            }

                            // A cancelled download sends a final report built with false, the
                            // counterpart of the true report sent on success, so listeners can
                            // stop waiting.
                            if (args.Cancelled)
                            {
                                Log.Debug("WELDELIA - Download", "Download Cancelado", FileName);
                                var download = new DownloadBytesProgress(FileName, false);
                                ProgressReporter.Report(download);
                            }

                            // Errors are only logged here; Status is already Erro and no final
                            // progress report is sent for them.
                            if (args.Error != null)
                            {
                                var stackTrace = new System.Diagnostics.StackFrame(0, true);
                                Log.Debug(
                                    "WELDELIA - Download",
                                    $"'{args.Error.Message}' em {stackTrace.GetMethod().Name}, programado");
                            }
                        }
                        else
                        {
                            // Success is confirmed by checking the file on disk, not by the event
                            // alone. For an image that fails to decode, CheckImagem deletes the
                            // file and Uri stays null, so Status stays EmDownload and no final
                            // report is sent.
                            switch (TipoArquivo)
                            {
                                case TipoArquivo.Foto:
                                    Uri = CheckImagem(FileName);
                                    break;

                                case TipoArquivo.Video:
                                    Uri = CheckVideo(FileName);
                                    break;

                                case TipoArquivo.Audio:
                                    Uri = CheckAudio(FileName);
                                    break;

                                case TipoArquivo.Documento:
                                    Uri = CheckDoc(FileName);
                                    break;
                            }
                            if (Uri != null)
                            {
                                Status = StatusDownload.Completo;
                                var download = new DownloadBytesProgress(FileName, true);
                                ProgressReporter.Report(download);
                            }
                        }
                    };

                    // These folders must match the ones the Check and Delete methods use, or a
                    // finished file would never be found and Uri would stay null.
                    string path = string.Empty;
                    switch (TipoArquivo)
                    {
                        case TipoArquivo.Foto:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Imagens/";
                            break;

                        case TipoArquivo.Video:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Videos/";
                            break;

                        case TipoArquivo.Audio:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Audios/";
                            break;

                        case TipoArquivo.Documento:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Docs/";
                            break;
                    }

                    // Mkdirs also creates any missing parent folders, so the first download of a
                    // type can write into the new directory.
                    var file = new Java.IO.File(path);

                    if (!file.Exists())
                    {
                        file.Mkdirs();
                    }

                    // Not awaited. The continuation only marks faulted or cancelled tasks as Erro;
                    // cleanup and the final report are done by the DownloadFileCompleted handler
                    // above.
                    Client.DownloadFileTaskAsync(UrlDownload, path + FileName)
                        .ContinueWith(
                            task =>
                                {
                                    if (task.IsFaulted || task.IsCanceled)
                                    {
                                        Status = StatusDownload.Erro;
                                    }
                                });
                }
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "IniciarDownload", ex);
            }
        }

        /// <summary>
        /// Fetches a bucket object with credentials read from the stored configuration on each
        /// call. Being async void, it cannot be awaited, and its own catch handles failures before
        /// the first await or in setup.
        /// </summary>
        public async void IniciarDownloadAutenticado()
        {
            try
            {
                Status = StatusDownload.EmDownload;
                // The await calls sit inside the using, so the configuration service is disposed
                // only after the transfer and its continuation finish.
                using (var servico = new ConfiguracaoMobileService(UnitOfWork.Current))
                {
                    var config = await servico.Obter();
                    var s3Client = new AmazonS3Client(
                        new BasicAWSCredentials(
                            config.S3Key,
                            config.S3Secret),
                        RegionEndpoint.USEast1);
                    var bucket = "yatapp";
                    // The transfer utility gets ten concurrent requests and a 16777216-byte
                    // threshold, which is 16 × 1024 × 1024 bytes, or 16 MiB.
                    var tUtility = new TransferUtility(
                        s3Client,
                        new TransferUtilityConfig
                        {
                            ConcurrentServiceRequests = 10,
                            MinSizeBeforePartUpload = 16777216
                        });

                    var path = string.Empty;
                    switch (this.TipoArquivo)
                    {
                        case TipoArquivo.Foto:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Imagens/";
                            break;

                        case TipoArquivo.Video:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Videos/";
                            break;

                        case TipoArquivo.Audio:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Audios/";
                            break;

                        case TipoArquivo.Documento:
                            path =
                                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Docs/";
                            break;
                    }

                    var file = new Java.IO.File(path);

                    if (!file.Exists())
                    {
                        file.Mkdirs();
                    }

                    // Key example: a repository value named Fotos with FileName a.jpg gives key
                    // fotos/a.jpg, saved locally as the Imagens folder path plus a.jpg.
                    var downloadRequest =
                        new TransferUtilityDownloadRequest
                        {
                            BucketName = bucket,
                            Key = $"{TipoRepositorio.ToString().ToLower()}/{FileName}",
                            FilePath = $"{path}{FileName}"
                        };
                    // Bucket progress is turned into the same DownloadBytesProgress type as the
                    // HTTP path, so listeners need not know which path ran.
                    downloadRequest.WriteObjectProgressEvent +=
                        (sender, args) =>
                        ProgressReporter.Report(
                            new DownloadBytesProgress(
                                FileName,
                                args.TransferredBytes,
                                args.TotalBytes));
                    // The continuation inspects the task itself, so a faulted or cancelled
                    // transfer sets Erro and deletes the partial file here instead of rethrowing
                    // into the catch below.
                    await tUtility.DownloadAsync(downloadRequest, CancellationToken.None)
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted || task.IsCanceled)
                            {
                                Status = StatusDownload.Erro;
                                switch (TipoArquivo)
                                {
                                    case TipoArquivo.Foto:
                                        DeleteImage(FileName);
                                        break;

                                    case TipoArquivo.Video:
                                        DeleteVideo(FileName);
                                        break;

                                    case TipoArquivo.Audio:
                                        DeleteAudio(FileName);
                                        break;

                                    case TipoArquivo.Documento:
                                        DeleteDoc(FileName);
                                        break;
                                }

                                // Only cancellation sends a final report built with false; a
                                // faulted transfer only sets Status to Erro.
                                if (task.IsCanceled)
                                {
                                    var download = new DownloadBytesProgress(
                                        FileName,
                                        false);
                                    ProgressReporter?.Report(download);
                                }
                            }
                            else if (task.IsCompleted)
                            {
                                // As on the HTTP path, completion is confirmed by checking the
                                // file on disk. Status becomes Completo and the true report is
                                // sent only when that check returns a Uri.
                                switch (TipoArquivo)
                                {
                                    case TipoArquivo.Foto:
                                        Uri = CheckImagem(FileName);
                                        break;

                                    case TipoArquivo.Video:
                                        Uri = CheckVideo(FileName);
                                        break;

                                    case TipoArquivo.Audio:
                                        Uri = CheckAudio(FileName);
                                        break;

                                    case TipoArquivo.Documento:
                                        Uri = CheckDoc(FileName);
                                        break;
                                }
                                if (Uri != null)
                                {
                                    Status = StatusDownload.Completo;
                                    var download = new DownloadBytesProgress(FileName, true);
                                    ProgressReporter?.Report(download);
                                }
                            }
                        });
                }
            }
            catch (System.Exception ex)
            {
                // This catch logs with the type instead of the instance, unlike the other
                // handlers.
                ErrorHelper.TratarErro(typeof(DownloadHelper), "IniciarDownload", ex);
            }
        }

        /// <summary>
        /// Only the HTTP path can be cancelled. WebClient then raises DownloadFileCompleted with
        /// Cancelled set, which deletes the partial file and sends the false report.
        /// </summary>
        public void CancelarDownload()
        {
            try
            {
                if (Client != null)
                    Client.CancelAsync();
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "CancelarDownload", ex);
            }
        }

        /// <summary>
        /// Checks whether the remote source answers with a positive content length; see UrlExists.
        /// </summary>
        public bool CkeckUrl()
        {
            return UrlExists(UrlDownload);
        }

        /// <summary>
        /// Works out the name exactly as Construir does, so the lookup key equals the FileName a
        /// new instance would get. If the two rules drift apart, each call would create a new
        /// duplicate instead of reusing one.
        /// </summary>
        public IDownloadHelper GetDownload(string url, string fileName = null, bool noMerge = false)
        {
            string nome;
            if (fileName == null)
            {
                nome = url
                    .Replace("http://s3.amazonaws.com/yatapp/small/", string.Empty)
                    .Replace("http://s3.amazonaws.com/yatapp/medium/", "medium_")
                    .Replace("http://s3.amazonaws.com/yatapp/large/", "large_")
                    .Replace("http://img.youtube.com/vi/", string.Empty)
                    .Replace("http://s3.amazonaws.com/yatapp/videos/", string.Empty)
                    .Replace("http://s3.amazonaws.com/yatapp/audio/", string.Empty)
                    .Replace("http://s3.amazonaws.com/yatapp/doc/", string.Empty);
                nome = nome.Replace("/", "_");
            }
            else
            {
                nome = fileName;
            }
            // Matches on FileName alone, so two different URLs with the same explicit fileName
            // share one instance, whatever their noMerge or type.
            IDownloadHelper download =
                _downloads.FirstOrDefault(p => p.FileName == nome);
            if (download == null)
            {
                download = new DownloadHelper();
                download.Construir(
                    url, fileName, noMerge);
                lock (_downloads)
                {
                    _downloads.Add(download);
                }
            }

            return download;
        }

        public IDownloadHelper GetDownload(string filename, TipoRepositorio tipo)
        {
            // Matches on both name and repository, so the same name in two repositories gives two
            // separate downloads.
            IDownloadHelper download =
                _downloads.FirstOrDefault(p => p.FileName == filename && p.TipoRepositorio == tipo);
            if (download == null)
            {
                download = new DownloadHelper();
                download.Construir(
                    filename, tipo);
                lock (_downloads)
                {
                    _downloads.Add(download);
                }
            }

            return download;
        }

        /// <summary>
        /// Entries leave the shared list only through this method; finished or failed downloads
        /// stay cached until it is called.
        /// </summary>
        public void RemoveDownload(IDownloadHelper download)
        {
            lock (_downloads)
            {
                if (_downloads.Contains(download))
                {
                    _downloads.Remove(download);
                }
            }
        }

        /// <summary>
        /// Reads from a Uri's AbsolutePath, which suits the file Uris that the Check methods
        /// return. Returns null after logging when reading fails, for example for a missing file or
        /// a null Uri.
        /// </summary>
        public byte[] GetFileBytes(Uri uri)
        {
            try
            {
                return System.IO.File.ReadAllBytes(uri.AbsolutePath);
            }
            catch (System.Exception exc)
            {
                ErrorHelper.TratarErro(this, "GetFileBytes", exc);
                return null;
            }
        }

        /// <summary>
        /// Looks in the app data root itself, not in a type folder, after the same slash
        /// flattening. Returns null when the file is missing or reading fails.
        /// </summary>
        public byte[] GetFileBytes(string nome)
        {
            try
            {
                nome = nome.Replace("/", "_");
                var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/";
                if (System.IO.File.Exists(path + nome))
                {
                    return System.IO.File.ReadAllBytes(path + nome);
                }
                else
                    return null;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "GetFileBytes", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns a Uri for the file only when it exists in the video folder; the name is used
        /// without slash flattening.
        /// </summary>
        public Uri CheckVideo(string nomeVideo)
        {
            var path =
                $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Videos/";
            var videoUri = new Uri(path + nomeVideo);
            if (System.IO.File.Exists(path + nomeVideo))
            {
                return videoUri;
            }
            else
                return null;
        }

        public void DeleteVideo(string nomeVideo)
        {
            try
            {
                var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Videos/";
                if (System.IO.File.Exists(path + nomeVideo))
                {
                    System.IO.File.Delete(path + nomeVideo);
                }
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "DeleteVideo", ex);
            }
        }

        /// <summary>
        /// Existence alone isn't enough for images: the file is decoded to catch a truncated or
        /// corrupt download. An undecodable file yields a null bitmap, so Recycle throws, and the
        /// catch deletes the file and returns null.
        /// </summary>
        public Uri CheckImagem(string nomeImagem)
        {
            // Flattens slashes the same way Construir does, so a name still holding a slash maps
            // to the same file on disk.
            nomeImagem = nomeImagem.Replace("/", "_");
            var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Imagens/";
            var imagemUri = new Uri(path + nomeImagem);
            if (System.IO.File.Exists(path + nomeImagem))
            {
                try
                {
                    var bmp = BitmapFactory.DecodeFile(path + nomeImagem);
                    // Frees the bitmap's pixel memory at once, since only whether the file decodes
                    // matters here.
                    bmp.Recycle();
                    bmp.Dispose();
                    return imagemUri;
                }
                catch
                {
                    this.DeleteImage(nomeImagem);
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Flattens slashes like CheckImagem, so deletion targets the same file that the check
        /// looked at.
        /// </summary>
        public void DeleteImage(string nomeImagem)
        {
            try
            {
                nomeImagem = nomeImagem.Replace("/", "_");
                var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Imagens/";
                if (System.IO.File.Exists(path + nomeImagem))
                {
                    System.IO.File.Delete(path + nomeImagem);
                }
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "DeleteImage", ex);
            }
        }

        /// <summary>
        /// Same rule as CheckVideo, applied to the document folder.
        /// </summary>
        public Uri CheckDoc(string nomeDoc)
        {
            var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Docs/";
            var videoUri = new Uri(path + nomeDoc);
            if (System.IO.File.Exists(path + nomeDoc))
            {
                return videoUri;
            }
            else
                return null;
        }

        public void DeleteDoc(string nomeDoc)
        {
            try
            {
                var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Docs/";
                if (System.IO.File.Exists(path + nomeDoc))
                {
                    System.IO.File.Delete(path + nomeDoc);
                }
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "DeleteDoc", ex);
            }
        }

        /// <summary>
        /// Same rule as CheckVideo, applied to the audio folder.
        /// </summary>
        public Uri CheckAudio(string nomeAudio)
        {
            var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Audios/";
            var audioUri = new Uri(path + nomeAudio);
            if (System.IO.File.Exists(path + nomeAudio))
            {
                return audioUri;
            }
            else
                return null;
        }

        public void DeleteAudio(string nomeAudio)
        {
            try
            {
                var path = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}/Audios/";
                if (System.IO.File.Exists(path + nomeAudio))
                {
                    System.IO.File.Delete(path + nomeAudio);
                }
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "DeleteAudio", ex);
            }
        }

        /// <summary>
        /// Opens a connection with a 1000 ms connect timeout and reads the reported content length.
        /// A length of zero, an unknown length (reported as -1), or any exception all give false.
        /// </summary>
        public bool UrlExists(string url)
        {
            try
            {
                var urlC = new URL(url).OpenConnection();
                urlC.ConnectTimeout = 1000;
                urlC.Connect();
                var exist = urlC.ContentLength;
                urlC.Dispose();
                return exist > 0;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Obtem o ID do video do youtube a partir do link do video
        /// </summary>
        /// <param name="url">link do video do Youtube</param>
        /// <returns>id do video do youtube</returns>
        public string GetYoutubeID(string url)
        {
            // Group 1 is the ID. After a v= or v/ it takes what follows; otherwise it takes the
            // last path segment. A watch link with v=XyZ_1 gives XyZ_1, and a short link ending in
            // /abc123 gives abc123. The match stops at the first character outside letters,
            // digits, hyphen and underscore, such as & or ?.
            var regExp =
                new Regex(
                    @"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)");
            var match = regExp.Match(url);
            return !match.Success ? null : match.Groups[1].Value;
        }
    }
}
