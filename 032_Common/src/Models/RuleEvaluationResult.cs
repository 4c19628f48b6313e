/*
 * Holds whether an evaluation blocks, plus the blocking rule's kind and id.
 */
namespace Common.Models
{
    public class RuleEvaluationResult
    {
        public bool IsBlocking { get; set; }
        public BlockingRuleType BlockingRuleType { get; set; }
        public string BlockingRuleID { get; set; }
    }
}
