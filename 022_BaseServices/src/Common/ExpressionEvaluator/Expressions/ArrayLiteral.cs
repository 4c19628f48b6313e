/*
 * Expression node that refers to an array parameter by name. Array evaluation looks the name up in
 * the Context, while scalar evaluation yields zero.
 */
using BaseServices.ExpressionEvaluator;
using BaseServices.ExpressionEvaluator.Expressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Common.ExpressionEvaluator.Expressions { 
    internal class ArrayLiteral : 
        IExpression
    {
        private readonly string parameterName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArrayLiteral(string identifier)
        {
            parameterName = identifier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context) => 0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<float> EvaluateArray(Context context) => context.GetArrayValue(parameterName);

        public string ParameterName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => parameterName;
        }
    }
}
