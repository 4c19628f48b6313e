/*
 * Defines an expression node that computes a float result from a shared Context.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    public interface IExpression
    {
        float Evaluate(Context context);
    }
}
