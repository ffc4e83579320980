namespace Weldelia.Mobile.DependencyServices
{
    /// <summary>
    /// Progress snapshot for one download; the states are those of an upload.
    /// </summary>
    public class DownloadBytesProgress : UploadBytesProgress
    {
        public DownloadBytesProgress(string fileName, long bytesReceived, long totalBytes)
            : base(fileName, bytesReceived, totalBytes)
        {
        }

        public DownloadBytesProgress(string fileName, bool finishOrCancel)
            : base(fileName, finishOrCancel)
        {
        }
    }
}
