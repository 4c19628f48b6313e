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
        Completed = Finished, //< Name the family flash services use for Finished,
        // Steps the family flash services report that none of the above stands for.
        Abort = 5, NEW = 6,
        // Other names the parts use for the values above.
        Initialize = Started, Starting = Started, STARTED = Started, Start = Started, Initializing = Started,
        STOP_OF_JOB = Started, kStarted = Started, Entered = Started, Pending = Started, FLASHING_STATE_START = Started,
        INITIATED = Started, START_STATE = Started, INPROGRESS = InProgress, Progress = InProgress, ERASE_PROCESS = InProgress,
        IN_PROGRESS = InProgress, MayHaveWarning = InProgress, Running = InProgress, Executing = InProgress, Updated = InProgress,
        kExecuted = InProgress, FLASHING_STATE_INPROGRESS = InProgress, InProgressFirstStageNoProgressBar = InProgress, InProgressStep = InProgress, Ongoing = InProgress,
        PROGRESS = InProgress, RUNNING = InProgress, Executed = InProgress, SUCCESSFUL = Finished, Success = Finished, COMPLETED = Finished,
        COMPLETE = Finished, Done = Finished, FINISHED = Finished, PerSessionCompleted = Finished, kCompleted = Finished,
        End = Finished, Complete = Finished, END_STATE = Finished, FLASHING_STATE_COMPLETE = Finished,
        Succeed = Finished, Successful = Finished,
    }
}
