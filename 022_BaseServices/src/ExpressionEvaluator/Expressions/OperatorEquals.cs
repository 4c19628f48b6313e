/*
 * Compares two operand values and yields 1 for equal, 0 otherwise, so the result can feed the
 * logical operators.
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class OperatorEquals : IExpression
    {
        private readonly IExpression _leftOperand;
        private readonly IExpression _rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorEquals(IExpression leftOperand, IExpression rightOperand)
        {
            _leftOperand = leftOperand;
            _rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // Equality is exact float comparison, so a NaN on either side always yields 0.
            return _leftOperand.Evaluate(context) == _rightOperand.Evaluate(context) ? 1 : 0;
        }
    }
}
