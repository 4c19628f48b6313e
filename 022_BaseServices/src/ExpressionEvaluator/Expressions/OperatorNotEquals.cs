/*
 * Tests two child expressions for inequality and returns 1 when their float values differ, 0 when
 * they are exactly equal.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    internal class OperatorNotEquals : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorNotEquals(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The comparison is exact with no tolerance, so values that differ only by rounding
            // count as different, and a NaN operand always yields 1 because NaN equals nothing.
            return this.leftOperand.Evaluate(context) == this.rightOperand.Evaluate(context)
                ? 0
                : 1;
        }
    }
}
