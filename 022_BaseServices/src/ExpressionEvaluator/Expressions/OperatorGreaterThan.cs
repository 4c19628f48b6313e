/*
 * Yields 1 when the left operand's value is strictly greater than the right's and 0 otherwise.
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class OperatorGreaterThan : IExpression
    {
        private readonly IExpression _rightOperand;
        private readonly IExpression _leftOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorGreaterThan(IExpression leftOperand, IExpression rightOperand)
        {
            _leftOperand = leftOperand;
            _rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The left side is evaluated before the right; any comparison involving NaN is false
            // and yields 0, and 5 > 5 also yields 0.
            return _leftOperand.Evaluate(context) > _rightOperand.Evaluate(context) ? 1 : 0;
        }
    }
}
