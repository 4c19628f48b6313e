/*
 * Pairs a rule id with a status and message, settable only inside this assembly.
 */
namespace Common.Models
{
    internal class RuleStatusEntry
    {
        public string RuleId { get; internal set; }
        public RuleStatus Status { get; internal set; }
        public string Message { get; internal set; }
    }
}
