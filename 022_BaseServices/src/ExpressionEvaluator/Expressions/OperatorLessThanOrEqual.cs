/*
 * Compares two child expressions as floats and returns 1 when the left is less than or equal to
 * the right, else 0, so the result can feed the logical operators.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    internal class OperatorLessThanOrEqual : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorLessThanOrEqual(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // Both sides are always evaluated, left first; e.g. 3 <= 3 yields 1, while a NaN on
            // either side makes the comparison false and yields 0.
            return this.leftOperand.Evaluate(context) <= this.rightOperand.Evaluate(context)
                ? 1
                : 0;
        }
    }
}
