/*
 * Reads one named member out of a structure value, the expression form "left -> right".
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class OperatorArrow : IExpression
    {
        private readonly IExpression _leftOperand;
        private readonly IExpression _rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorArrow(IExpression leftOperand, IExpression rightOperand)
        {
            _leftOperand = leftOperand;
            _rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The left operand must be a StructureLiteral and the right a Literal whose name is
            // the key; a wrong node type gives null and throws, and a key absent from the
            // structure throws from the dictionary indexer.
            return (_leftOperand as StructureLiteral).GetStructureValue(context)[(_rightOperand as Literal).ParameterName];
        }
    }
}
