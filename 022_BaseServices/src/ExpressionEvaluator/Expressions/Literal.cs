/*
 * Serves as a leaf of the expression tree in one of two forms: a fixed float, or a parameter name
 * whose value is looked up in the evaluation context. The numeric constructor leaves the name
 * empty, and Evaluate uses that empty name to choose the constant.
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using System;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class Literal : IExpression
    {
        private readonly string _parameterName;
        private readonly float _floatLiteral;

        /// <summary>
        /// Read by OperatorArrow to use this node's name as a structure key.
        /// </summary>
        public string ParameterName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _parameterName;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Literal(string identifier)
        {
            _parameterName = String.Empty;
            _parameterName = identifier;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Literal(float value)
        {
            // The empty name is what marks this instance as a constant when Evaluate runs.
            _parameterName = String.Empty;
            _floatLiteral = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // A non-empty name means a context lookup; the stored float is ignored in that case.
            if(_parameterName.Length > 0)
            {
                return context.GetValue(_parameterName);
            }
            else
            {
                return _floatLiteral;
            }
        }
    }
}
