/*
 * Pairs a Status with a BlockingRule string, both freely settable.
 */
namespace Common.Models
{
    public class ReadWriteStatus
    {
        public Status Status { get; set; }
        public string BlockingRule { get; set; }
    }
}
