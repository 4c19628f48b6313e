/*
 * Subtracts the value of the right child expression from the left one, giving a plain float
 * difference rather than a 0/1 truth value.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    internal class OperatorMinus : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorMinus(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The left operand is evaluated first; e.g. 5 minus 7.5 gives -2.5, and a result
            // beyond float range becomes infinity instead of throwing.
            return this.leftOperand.Evaluate(context) - this.rightOperand.Evaluate(context);
        }
    }
}
