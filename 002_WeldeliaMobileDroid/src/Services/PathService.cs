/*
 * Stores and reads the app's files on Android. Every file lives in a folder under the application
 * data directory chosen by its TipoArquivo, and saved files are named by the MD5 of their content
 * plus an extension tied to the type, so saving the same bytes twice writes the same file. The
 * GetName overloads make those names, Caminho builds and creates the folder path, and the typed
 * read and save methods resolve through it; the rest hand a path to Android intents or wrap
 * FileInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// The app's files, in the folders DownloadHelper also uses (Imagens, Videos, Audios, Docs
    /// under the application data folder), and the names files get there.
    /// </summary>
    public class PathService : IPathService
    {
        /// <summary>
        /// Documento and Anexo share Docs; every type not listed, the JPEG variants included, goes
        /// to Imagens.
        /// </summary>
        private static string Pasta(TipoArquivo tipo)
        {
            switch (tipo)
            {
                case TipoArquivo.Video:
                    return "Videos";
                case TipoArquivo.Audio:
                    return "Audios";
                case TipoArquivo.Documento:
                case TipoArquivo.Anexo:
                    return "Docs";
                default:
                    return "Imagens";
            }
        }

        /// <summary>
        /// The thumbnail variants add a suffix before .jpg; Documento, Anexo and any unlisted type
        /// get no extension.
        /// </summary>
        private static string Extensao(TipoArquivo tipo)
        {
            switch (tipo)
            {
                case TipoArquivo.Imagem:
                case TipoArquivo.Jpg:
                    return ".jpg";
                case TipoArquivo.JpgThumb:
                    return "_thumb.jpg";
                case TipoArquivo.JpgThumbToken:
                    return "_thumbtoken.jpg";
                case TipoArquivo.JpgThumbVideo:
                    return "_thumbvideo.jpg";
                case TipoArquivo.Video:
                    return ".mp4";
                case TipoArquivo.Audio:
                    return ".mp3";
                default:
                    return string.Empty;
            }
        }

        /// <summary>The file name at the end of the address.</summary>
        public static string GetName(string url, TipoArquivo tipo)
        {
            // For an absolute address only the path is used, so a query string is dropped and a
            // path ending in /files/foto.png gives foto.png; anything else is taken as a path as
            // it stands.
            var nome = Path.GetFileName(new System.Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new System.Uri(url).AbsolutePath : url);
            // An address ending in a slash yields no name, so a random GUID of 32 hex digits plus
            // the type's extension is used instead, such as the GUID followed by .mp4 for a video.
            return string.IsNullOrEmpty(nome) ? Guid.NewGuid().ToString("N") + Extensao(tipo) : nome;
        }

        /// <summary>A name made from the content, so the same bytes always get the same name.</summary>
        public static string GetName(Stream stream, TipoArquivo tipo)
        {
            // Hashing reads from the current position to the end; a seekable stream is put back
            // where it was, while an unseekable one is left consumed.
            var posicao = stream.CanSeek ? stream.Position : 0;
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(stream);
                if (stream.CanSeek)
                    stream.Position = posicao;
                // Lowercase hex of the 16-byte hash, 32 characters, followed by the type's
                // extension, for example the hash then _thumb.jpg for JpgThumb.
                return Convert.ToHexString(hash).ToLowerInvariant() + Extensao(tipo);
            }
        }

        public static string GetName(byte[] bytes, TipoArquivo tipo)
        {
            return GetName(new MemoryStream(bytes), tipo);
        }

        public string GetPathApp()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        private string Caminho(TipoArquivo tipo, string nome)
        {
            var pasta = Path.Combine(GetPathApp(), Pasta(tipo));
            // Because the folder is created on every call, reads for a type whose folder does not
            // exist yet also create it.
            Directory.CreateDirectory(pasta);
            return Path.Combine(pasta, nome);
        }

        public void OpenFileExternally(string path)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void ShareFile(string path, string fileName = null)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("*/*");
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public FileInfoModel GetFileInfo(string path, bool loadContent = false)
        {
            // For a missing file, Size is 0, both dates are null and no content is read.
            var info = new FileInfo(path);
            return new FileInfoModel
            {
                Path = info.FullName,
                Name = info.Name,
                Exists = info.Exists,
                Size = info.Exists ? info.Length : 0,
                Content = loadContent && info.Exists ? File.ReadAllBytes(path) : null,
                DateCreate = info.Exists ? info.CreationTimeUtc : (DateTime?)null,
                DateMofify = info.Exists ? info.LastWriteTimeUtc : (DateTime?)null
            };
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public Stream OpenFileToStream(string path)
        {
            return File.OpenRead(path);
        }

        public Stream OpenFileToStream(TipoArquivo tipo, string nome)
        {
            return OpenFileToStream(Caminho(tipo, nome));
        }

        public byte[] OpenFileToBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public byte[] OpenFileToBytes(TipoArquivo tipo, string nome)
        {
            return OpenFileToBytes(Caminho(tipo, nome));
        }

        /// <summary>Saves under a name made from the content; the extension given wins over the type's.</summary>
        public async Task<FileInfoModel> SaveFile(byte[] conteudo, TipoArquivo tipo, string extencao = null)
        {
            // A given extension replaces the type's, and only the last extension is stripped: for
            // JpgThumb and pdf, hash_thumb.jpg becomes hash_thumb.pdf.
            var nome = GetName(conteudo, tipo);
            if (!string.IsNullOrEmpty(extencao))
                nome = Path.GetFileNameWithoutExtension(nome) + (extencao.StartsWith(".") ? extencao : "." + extencao);
            var caminho = Caminho(tipo, nome);
            await File.WriteAllBytesAsync(caminho, conteudo);
            var info = GetFileInfo(caminho);
            // The bytes already in hand are returned as Content instead of being read back from
            // disk.
            info.Content = conteudo;
            return info;
        }

        public async Task<FileInfoModel> SaveFile(Stream conteudo, TipoArquivo tipo, string extencao = null)
        {
            using (var memoria = new MemoryStream())
            {
                await conteudo.CopyToAsync(memoria);
                // The whole stream is buffered so the name is hashed from the same bytes that are
                // written.
                return await SaveFile(memoria.ToArray(), tipo, extencao);
            }
        }

        public void DeleteFile(string path)
        {
            // A missing file is not treated as an error.
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>A copy of the clip with the .mp4 extension; the phone records MP4 already.</summary>
        public async Task<FileInfoModel> ConvertoMovToMp4(string sourceFilePath)
        {
            // Copies the bytes into the Videos folder under a content-derived name ending in .mp4;
            // the source file is left where it is.
            return await SaveFile(File.ReadAllBytes(sourceFilePath), TipoArquivo.Video, ".mp4");
        }
    }
}
