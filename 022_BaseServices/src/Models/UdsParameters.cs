/*
 * Pairs a read/write Status code with a blocking-rule string.
 */
namespace BaseServices.Models
{
    public class ReadWriteStatus
    {
        public Status Status { get; set; }

        public string BlockingRule { get; set; }
    }

    public enum Status
    {
        NoError,
        ReadFailed,
        WriteFailed,
        TISBlocked,
        RuleBlocked,
        /// <summary>
        /// Failure shares ReadFailed's value, so the two compare equal.
        /// </summary>
        Failure = ReadFailed
    }
}
