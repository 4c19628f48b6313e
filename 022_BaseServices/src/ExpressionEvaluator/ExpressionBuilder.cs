namespace BaseServices.ExpressionEvaluator
{
    /// <summary>Parses an expression text once; the result evaluates it against a context's values.</summary>
    public class ExpressionBuilder
    {
        public Expression Parse(string text) => new Expression(text);
    }

    public class Expression
    {
        private readonly string _text;

        public Expression(string text) => _text = text;

        public double Evaluate(Context context) => ExpresionEvaluator.EvaluateExpression(context, _text);
    }
}
