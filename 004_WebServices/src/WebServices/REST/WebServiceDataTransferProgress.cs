/*
 * Holds a transfer's total data size and the amount moved so far.
 */
namespace WebServices.REST
{
    public class WebServiceDataTransferProgress : IWebServiceDataTransferProgress
    {
        public double TotalUploadDownloadDataSize { get; internal set; }

        public double UploadedDownloadedSoFar { get; internal set; }
    }
}
