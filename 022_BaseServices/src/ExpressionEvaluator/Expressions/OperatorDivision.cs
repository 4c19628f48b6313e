/*
 * Divides the left operand's value by the right's, returning 0 instead of infinity or NaN when the
 * divisor is zero.
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class OperatorDivision : IExpression
    {
        private readonly IExpression _leftOperand;
        private readonly IExpression _rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorDivision(IExpression leftOperand, IExpression rightOperand)
        {
            _leftOperand = leftOperand;
            _rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The right operand is evaluated once for this check and again for the division, so 6
            // / 0 gives 0 and 6 / 3 gives 2.
            if (_rightOperand.Evaluate(context) != 0)
            {
                return _leftOperand.Evaluate(context) / _rightOperand.Evaluate(context);
            }
            return 0;
        }
    }
}
