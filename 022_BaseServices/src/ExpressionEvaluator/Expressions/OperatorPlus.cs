/*
 * Adds the values of two child expressions and returns the float sum, evaluating each child
 * recursively through its own Evaluate.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Runtime.CompilerServices;

    internal class OperatorPlus : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorPlus(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // E.g. 1.5 plus 2 gives 3.5; small addends can vanish beside large ones, so 16777216
            // plus 1 stays 16777216 in float.
            return this.leftOperand.Evaluate(context) + this.rightOperand.Evaluate(context);
        }
    }
}
