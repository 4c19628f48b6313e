/*
 * Multiplies the values of two child expressions and returns the float product, with no rounding
 * or range checks applied.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    internal class OperatorMultiplication : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorMultiplication(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // E.g. 2.5 times 4 gives 10; a product past float range becomes infinity rather than
            // throwing, and 0 times infinity gives NaN.
            return this.leftOperand.Evaluate(context) * this.rightOperand.Evaluate(context);
        }
    }
}
