/*
 * Byte-sized codes for SDO transfer steps, pairing each request with its response: requests take
 * the even values 0x00 to 0x0A, and each response is its request plus one, e.g. UploadRequest 0x02
 * and UploadResponse 0x03.
 */
namespace CommServices.Helper
{
    public enum SDOCommandSpecifier : byte
    {
        DownloadRequest = 0x00,
        DownloadResponse = 0x01,
        UploadRequest = 0x02,
        UploadResponse = 0x03,
        UploadSegmentRequest = 0x04,
        UploadSegmentResponse = 0x05,
        DownloadSegmentRequest = 0x06,
        DownloadSegmentResponse = 0x07,
        BlockUploadRequest = 0x08,
        BlockUploadResponse = 0x09,
        BlockDownloadRequest = 0x0A,
        BlockDownloadResponse = 0x0B,

        // Names the other parts use.
        SDOInitiateDownloadRequest = DownloadRequest,
        Initiate_DownloadResponse = DownloadResponse,
        Initiate_UploadResponse = UploadResponse,
        Download_SegmentRequest = DownloadSegmentRequest,
        Download_SegmentResponse = DownloadSegmentResponse,
        /// <summary>
        /// BLO_Zero is 0x0A and BlockTransfer is 0x0B, so they compare equal to the block download
        /// request and response.
        /// </summary>
        BLO_Zero = BlockDownloadRequest,
        BlockTransfer = BlockDownloadResponse
    }
}
