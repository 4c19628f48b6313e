/*
 * Tests membership: it evaluates the left operand to one float and checks whether that float
 * appears in the list produced by the right-hand array operand, yielding 1 when found and 0
 * otherwise.
 */
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using Common.ExpressionEvaluator.Expressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator.Expressions
{
    class OperatorIn : IExpression
    {
        private readonly IExpression _leftOperand;
        private readonly IExpression _rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorIn(IExpression leftOperand, IExpression rightOperand)
        {
            _leftOperand = leftOperand;
            _rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The right operand must be an ArrayLiteral; any other node type gives null here and
            // the call throws.
            List<float> values = (_rightOperand as ArrayLiteral).EvaluateArray(context);
            float isPresent = 0;
            float toFind = _leftOperand.Evaluate(context);
            // The scan stops at the first exact float match, so 3 in [1, 3, 5] gives 1 after two
            // items; an empty list gives 0.
            foreach(var item in values)
            {
                if (item == toFind)
                {
                    isPresent = 1;
                    break;
                }
            }
            return isPresent;
        }
    }
}
