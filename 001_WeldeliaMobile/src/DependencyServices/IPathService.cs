/*
 * Declares the file-kind enum and file access by path or by kind plus name. Saving a byte array or
 * a stream returns a FileInfoModel, and so does the awaitable conversion.
 */
using System.IO;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.DependencyServices
{
    /// <summary>
    /// Image and Foto both equal Imagem, which is 0. This differs from TipoRepositorio.Foto, which
    /// is Large (2), so the two Foto names are not interchangeable.
    /// </summary>
    public enum TipoArquivo
    {
        Imagem,
        Video,
        Audio,
        Documento,
        Anexo,
        Jpg,
        JpgThumb,
        JpgThumbToken,
        JpgThumbVideo,
        Image = Imagem,
        Foto = Imagem
    }

    public interface IPathService
    {
        void    OpenFileExternally(string path);
        void    ShareFile(string path, string fileName = null);
        string  GetPathApp();
        /// <summary>
        /// Content loading is off unless loadContent is passed as true.
        /// </summary>
        FileInfoModel GetFileInfo(string path, bool loadContent = false);
        bool    FileExists(string path);

        Stream  OpenFileToStream(string path);
        Stream  OpenFileToStream(TipoArquivo tipo, string nome);

        byte[]  OpenFileToBytes(string path);
        byte[]  OpenFileToBytes(TipoArquivo tipo, string nome);

        /// <summary>
        /// The extencao argument is optional and defaults to null.
        /// </summary>
        Task<FileInfoModel> SaveFile(byte[] conteudo, TipoArquivo tipo, string extencao = null);
        Task<FileInfoModel> SaveFile(Stream conteudo, TipoArquivo tipo, string extencao = null);

        void DeleteFile(string path);

        Task<FileInfoModel> ConvertoMovToMp4(string sourceFilePath);
    }
}
