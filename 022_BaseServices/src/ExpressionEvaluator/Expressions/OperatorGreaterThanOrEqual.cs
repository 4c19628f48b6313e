/*
 * Yields 1 when the left operand's value is at least the right's and 0 otherwise, for use by the
 * logical operators.
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class OperatorGreaterThanOrEqual : IExpression
    {
        private readonly IExpression _leftOperand;
        private readonly IExpression _rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorGreaterThanOrEqual(IExpression leftOperand, IExpression rightOperand)
        {
            _leftOperand = leftOperand;
            _rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The left side is evaluated first; 5 >= 5 gives 1, while a comparison involving NaN
            // gives 0.
            return _leftOperand.Evaluate(context) >= _rightOperand.Evaluate(context) ? 1 : 0;
        }
    }
}
