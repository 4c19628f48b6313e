/*
 * Holds one progress report from the segment transfer: the step reached, whether it succeeded, the
 * total size to send and how much has been sent. The constructor sets all four values, and the
 * internal setters let only this assembly change them later.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;


namespace BaseServices.Services.ECUFlashing.DataServices
{
    public class TransferSegmentsResultDataOM : ITransferSegmentsResultDataOM
    {
        #region Construction
        /// <summary>
        /// Nothing checks that the amount sent stays within the total; both sizes are stored as
        /// given.
        /// </summary>
        public TransferSegmentsResultDataOM(TransferSegmentsSteps step, bool status,
            double totalDataSizeToTransfer, 
            double transfferedSoFar)
        {
            Step = step;
            Status = status;
            TotalDataSizeToTransfer = totalDataSizeToTransfer;
            TransfferedSoFar = transfferedSoFar;
        }
        
        #endregion
        

        #region Properties
        public TransferSegmentsSteps Step { get; internal set; }
        public bool Status { get; internal set; }
        public double TotalDataSizeToTransfer { get; internal set; }
        public double TransfferedSoFar { get; internal set; }
        #endregion
        
    }
}
