/*
 * Declares the upload repository enum, an immutable progress snapshot, and an upload contract
 * exposing an IProgress of those snapshots. Each constructor builds one kind of snapshot: byte
 * counts, finished or cancelled, or error.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Weldelia.Mobile.DependencyServices
{
    public enum TipoRepositorio
    {
        Small,
        Medium,
        Large,
        Videos,
        Audio,
        Doc,
        Avatar,
        AvatarGrupo,
        LogoEmpresa,
        Thumb,
        ThumbToken,
        ThumbVideo,
        // Other names for Large and Videos, written after them: an S3 key starts with the name
        // ToString gives ("large/", "videos/"), and for a value with two names that is the first.
        Foto = Large,
        Video = Videos
    }

    public class UploadBytesProgress
    {
        /// <summary>
        /// IsFinished and IsCancel stay false here, so a count equal to the total is still not
        /// marked finished.
        /// </summary>
        public UploadBytesProgress(string fileName, long bytesSent, long totalBytes)
        {
            FileName = fileName;
            BytesSent = bytesSent;
            TotalBytes = totalBytes;
            IsError = false;
            Error = string.Empty;
        }

        /// <summary>
        /// Passing true sets IsFinished and passing false sets IsCancel, never both. The counts are
        /// set to 100 of 100, so PercentComplete reads 1.
        /// </summary>
        public UploadBytesProgress(string fileName, bool finishOrCancel)
        {
            FileName = fileName;
            IsFinished = finishOrCancel;
            IsCancel = !finishOrCancel;
            IsError = false;
            Error = string.Empty;
            BytesSent = 100;
            TotalBytes = 100;
        }

        /// <summary>
        /// Both end flags are false in an error snapshot, and the 100 of 100 counts again give a
        /// PercentComplete of 1.
        /// </summary>
        public UploadBytesProgress(string fileName, string error)
        {
            FileName = fileName;
            IsFinished = false;
            IsCancel = false;
            IsError = true;
            Error = error;
            BytesSent = 100;
            TotalBytes = 100;
        }

        public bool IsError { get; private set; } 
        public string Error { get; private set; }
        public bool IsCancel { get; private set; } 
        public long TotalBytes { get; private set; }
        public long BytesSent { get; private set; }
        /// <summary>
        /// Returns a fraction, not a percent: 50 of 200 bytes gives 0.25. With a TotalBytes of 0
        /// the float division yields NaN or infinity instead of throwing.
        /// </summary>
        public float PercentComplete
        {
            get
            {
                return ((float)BytesSent / (float)TotalBytes);
            }
        }
        public string FileName { get; private set; }
        public bool IsFinished { get; private set; }
    }

    public interface IUploadService
    {
        IProgress<UploadBytesProgress> ProgressReporter { get; set; }        

        Task<string> CreateUploadTask(Stream   stream,   TipoRepositorio repositorio, bool publico = true, string fileName = null);
        Task<string> CreateUploadTask(byte[] byteArr, TipoRepositorio repositorio, bool publico = true, string fileName = null);
        Task RemoveArquivo(TipoRepositorio repostorio, string nome);
        void CancelUpload();
    }
}
