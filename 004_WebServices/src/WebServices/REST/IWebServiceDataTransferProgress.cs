namespace WebServices.REST
{
    /// <summary>
    /// Both values are counts in bytes; the total may be unknown until headers arrive.
    /// </summary>
    public interface IWebServiceDataTransferProgress
    {
        /// <summary>
        /// Total data size in bytes
        /// </summary>
        double TotalUploadDownloadDataSize { get; }

        /// <summary>
        /// Uploaded / Downloaded total so far
        /// </summary>
        double UploadedDownloadedSoFar { get; }
    }
}
