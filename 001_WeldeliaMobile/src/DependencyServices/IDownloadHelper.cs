/*
 * Declares a download status enum and a download handle contract. The two factory overloads return
 * handles, and the Construir overloads take the same parameter lists. The Check, Delete and
 * byte-read calls come one per media kind and take a file name or Uri.
 */
using System;

namespace Weldelia.Mobile.DependencyServices
{
    /// <summary>
    /// Each second name shares the number of a first one, so Concluido, Completo and Finished all
    /// equal Finalizado. NaoIniciado is 0, which makes it the value of any unset StatusDownload.
    /// </summary>
    public enum StatusDownload
    {
        NaoIniciado,
        EmAndamento,
        Finalizado,
        Cancelado,
        Erro,
        Default = NaoIniciado,
        Aguardando = NaoIniciado,
        EmDownload = EmAndamento,
        InProgress = EmAndamento,
        Completo = Finalizado,
        Concluido = Finalizado,
        Finished = Finalizado
    }

    #region Download

    public interface IDownloadHelper
    {
        TipoRepositorio TipoRepositorio { get; set; }
        bool Autenticado { get; set; }
        string UrlDownload { get; set; }
        string FileName { get; set; }
        System.Uri Uri { get; set; }
        StatusDownload Status { get; set; }

        /// <summary>
        /// Both overloads match the Construir parameter lists; noMerge defaults to false.
        /// </summary>
        IDownloadHelper GetDownload(string url, string filename = null, bool noMerge = false);
        IDownloadHelper GetDownload(string filename, TipoRepositorio tipo);

        void IniciarDownload();

        void DeleteImage(string nomeImagem);
        void DeleteVideo(string nomeVideo);
        void DeleteAudio(string nomeAudio);
        void DeleteDoc(string nomeDoc);

        byte[]  GetFileBytes(System.Uri uri);
        byte[]  GetFileBytes(string nome);

        Uri CheckImagem(string nomeImagem);
        Uri CheckVideo(string nomeVideo);
        Uri CheckAudio(string nomeAudio);
        Uri CheckDoc(string nomeDoc);

        void Construir(string url, string fileName = null, bool noMerge = false);
        void Construir(string fileName, TipoRepositorio tipo);

        void RemoveDownload(IDownloadHelper download); 

        IProgress<DownloadBytesProgress> ProgressReporter { get; set; }
    }
    #endregion Download
}
