/*
 * Holds named parameter values for expression evaluation in a dictionary keyed by string ID.
 * Callers can read each entry as a single float, a float list or a name-to-float map. A lookup of
 * an unknown ID returns a fallback (-1, or a new empty collection) instead of throwing.
 */
using System.Collections.Generic;
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;

namespace BaseServices.ExpressionEvaluator
{
    public class Context
    {
        private readonly Dictionary<string, RuleParameterValue> ParameterValues;

        public Context()
        {
            ParameterValues = new Dictionary<string, RuleParameterValue>();
        }
        public int ParamterCount()
        {
            return ParameterValues.Count;
        }

        public void AddParameter(string parameterID, RuleParameterValue value)
        {
            // Dictionary.Add throws when the ID is already present, so each ID can be added only
            // once per context.
            ParameterValues.Add(parameterID, value);
        }

        public float GetValue(string parameterID)
        {
            if (ParameterValues.ContainsKey(parameterID))
                return ParameterValues[parameterID].SingleValue;

            // A missing ID yields -1, which reads the same as a stored value of -1.
            return -1;
        }
        public List<float> GetArrayValue(string parameterID)
        {
            if (ParameterValues.ContainsKey(parameterID))
                return ParameterValues[parameterID].MultiValue;

            return new List<float>();
        }

        public Dictionary<string, float> GetMuxValue(string parameterID)
        {
            if (ParameterValues.ContainsKey(parameterID))
                return ParameterValues[parameterID].StructureValue;

            return new Dictionary<string, float>();
        }
    }
}
