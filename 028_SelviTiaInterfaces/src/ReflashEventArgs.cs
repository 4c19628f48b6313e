using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// This class is used by the ReflashMessage event to report reflash state.
    /// </summary>
    public class ReflashEventArgs : MessageEventArgs
    {
        /// <summary>
        /// The current state of the reflash process
        /// </summary>
        public ReflashState State { get; private set; }

        /// <summary>
        /// The current progress of the state.  This will be reset for each state.
        /// </summary>
        public int ProgressPercent { get; private set; }

        /// <summary>
        /// Init a new instance of this class.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="progress"></param>
        /// <param name="ex"></param>
        public ReflashEventArgs(ReflashState state, int progress, Exception ex)
            : base("ReflashEvent", Severity.INFORMATION)
        {
            // ProgressPercent is stored unchecked; nothing here limits it to 0–100.
            State = state;
            ProgressPercent = progress;

            // With an exception the event is raised to ERROR and shows the exception text; without
            // one it stays INFORMATION with the text "ReflashEvent".
            if (ex != null)
            {
                MessageSeverity = Severity.ERROR;
                Message = ex.Message;
            }

        }

    }
}
