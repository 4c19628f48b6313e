/*
 * Holds one rule parameter's value in three shapes side by side: a single float, an ordered list
 * of floats and a string-keyed map of floats. The constructor creates an empty list and an empty
 * map, so a fresh instance never holds null collections unless a setter later assigns null. The
 * setters replace the stored reference, so the caller and this object then share the same
 * collection.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions
{
    public class RuleParameterValue
    {
        private Dictionary<string, float> _structureValue;
        private List<float> _multiValue;
        private float _singleValue;

        public float SingleValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _singleValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _singleValue = value;
            }
        }
        public List<float> MultiValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _multiValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _multiValue = value;
            }
        }
        public Dictionary<string, float> StructureValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _structureValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _structureValue = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RuleParameterValue()
        {
            // Both collections start empty, so readers can iterate or look up keys at once without
            // a null check.
            _structureValue = new Dictionary<string, float>();
            _multiValue = new List<float>();
        }
    }
}
