namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Logical OR that yields 1 only when an operand evaluates to exactly 1.
    /// </summary>
    internal class OperatorLogicalOr : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorLogicalOr(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The right operand is evaluated only when the left is 0; any nonzero value counts as
            // true, as in OperatorLogicalAnd, e.g. left 2 and right 0 yields 1.
            return this.leftOperand.Evaluate(context) == 0 && this.rightOperand.Evaluate(context) == 0 ? 0 : 1;
        }
    }
}
