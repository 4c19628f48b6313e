/*
 * Combines two child expressions as a logical AND over floats, treating 0 as false and any other
 * value as true, and returns 1 or 0.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    internal class OperatorLogicalAnd : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorLogicalAnd(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // When the left is 0 the right is never evaluated; e.g. left 0.5 and right -2 yields
            // 1, and NaN counts as true because it never equals 0.
            return this.leftOperand.Evaluate(context) == 0 || this.rightOperand.Evaluate(context) == 0 ? 0 : 1;
        }
    }
}
