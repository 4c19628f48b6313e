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
            // The right operand is evaluated only when the left is not exactly 1, e.g. left 2 and
            // right 0 yields 0.
            return this.leftOperand.Evaluate(context) != 1 && this.rightOperand.Evaluate(context) != 1 ? 0 : 1;
        }
    }
}
