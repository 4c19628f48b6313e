namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Status of one flash step.
    /// </summary>
    public enum FlashingStateStatus
    {
        Failed, //< Flash Step Failed
        Started, //< Flash Step Started
        InProgress, //< Flash Step progressed xx %
        Skipped, //< Flash Step was skipped (due to running as cwt)
        Finished, //< Flash Complete - all steps finished
    }
}
