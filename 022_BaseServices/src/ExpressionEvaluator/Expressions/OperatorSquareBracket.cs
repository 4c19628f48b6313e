/*
 * Reads one element of an array expression at the position given by an index expression, returning
 * that element or 0 when the rounded index falls outside the array.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Common.ExpressionEvaluator.Expressions;

    internal class OperatorSquareBracket : IExpression
    {
        private readonly IExpression leftOperand;

        private readonly IExpression rightOperand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperatorSquareBracket(IExpression leftOperand, IExpression rightOperand)
        {
            this.leftOperand = leftOperand;
            this.rightOperand = rightOperand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // The left operand must be an ArrayLiteral and the right a Literal; any other type
            // makes the as-cast yield null and the call throw.
            List<float> array = (this.leftOperand as ArrayLiteral).EvaluateArray(context);

            float index = (this.rightOperand as Literal).Evaluate(context);

            // Verify the rounded Index lies within the Array
            if (index >= -0.5f && index < array.Count && Convert.ToInt32(index) < array.Count)
            {
                // Convert.ToInt32 rounds to nearest with ties to even, so 1.5 reads element 2 and
                // -0.5 reads element 0; the checks above keep the rounded value between 0 and
                // Count-1.
                index = array[Convert.ToInt32(index)];
            }
            else
            {
                // Out-of-range or NaN indices give 0 instead of throwing; e.g. with three
                // elements, 2.6 passes the first bound but rounds to 3 and lands here.
                index = 0;
            }

            return index;
        }
    }
}
