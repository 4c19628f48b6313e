/*
 * Describes one progress report from a segment transfer: the current step, a success flag, and the
 * total data size against how much has been transferred.
 */
namespace BaseServices.Services.ECUFlashing.DataServices
{
    /// <summary>
    /// The first five steps take 0 to 4 implicitly, so the explicit values resume at 5. Aliases
    /// such as Downloading share RequestDownload's value of 1.
    /// </summary>
    public enum TransferSegmentsSteps
    {
        EraseMemory,
        RequestDownload,
        TransferData,
        RequestTransferExit,
        CRCCheck,
        // Steps of the family transfers that none of the above stands for.
        Start = 5, PreDownload = 6, ModuleSettings = 7, DataCheck = 8, TransferStateSuccessful = 9, InvalidElfFile = 10,
        ClearingSPRAMifrefused = 11, EnablingNormalCommunicationMessages = 12, EnablingSuppressPositiveResponse = 13, Unknown = 14, transferDataBlockRequestFailed = 15, transferDataInProgress = 16,
        transferExitRequestFailed = 17,
        // Other names the parts use for the values above.
        Downloading = RequestDownload, TransferRequest = RequestDownload, RequestingDownload = RequestDownload, DataTransfer = TransferData, Transferring = TransferData,
        TransferringData = TransferData, TransferExit = RequestTransferExit,
    };

    public interface ITransferSegmentsResultDataOM
    {
        TransferSegmentsSteps Step { get; }
        bool Status { get; }
        double TotalDataSizeToTransfer { get; }
        /// <summary>
        /// Divide this by TotalDataSizeToTransfer for progress; for example, 250 of 1000 is 25%.
        /// </summary>
        double TransfferedSoFar { get; }
    }
}
