using System;
using System.Collections.Generic;
using System.Globalization;
using BaseServices.ExpressionEvaluator.Expressions;
using Common;

namespace BaseServices.ExpressionEvaluator
{
    /// <summary>
    /// Evaluates a parameter expression such as "DID_A * 0.5 + 2" against the values in a context.
    /// The text is split into tokens and parsed by precedence (|| && == != comparisons in + - * /,
    /// then [] and ->); the nodes come from ExpressionFactory.
    /// </summary>
    public static class ExpresionEvaluator
    {
        private static readonly string[][] BinaryLevels =
        {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", ">", "<=", ">=" },
            new[] { "in" }, new[] { "+", "-" }, new[] { "*", "/" }
        };

        public static double EvaluateExpression(Context context, string expression)
        {
            var tokens = Tokenize(expression);
            int position = 0;
            IExpression tree = ParseLevel(tokens, ref position, 0);
            if (position != tokens.Count)
            {
                throw new FormatException("Unexpected '" + tokens[position] + "' in expression: " + expression);
            }
            return tree.Evaluate(context);
        }

        private static List<string> Tokenize(string expression)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                string two = i + 1 < expression.Length ? expression.Substring(i, 2) : null;
                if (two is "&&" or "||" or "==" or "!=" or ">=" or "<=" or "->")
                {
                    tokens.Add(two);
                    i += 2;
                }
                else if ("+-*/<>()[]".IndexOf(c) >= 0)
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < expression.Length && !char.IsWhiteSpace(expression[i]) && "+-*/<>()[]=!&|".IndexOf(expression[i]) < 0)
                    {
                        i++;
                    }
                    // A lone & | = or ! is a token of its own (the parser then rejects it), so the loop moves on.
                    i = i == start ? i + 1 : i;
                    tokens.Add(expression.Substring(start, i - start));
                }
            }
            return tokens;
        }

        private static IExpression ParseLevel(List<string> tokens, ref int position, int level)
        {
            if (level == BinaryLevels.Length)
            {
                return ParsePostfix(tokens, ref position);
            }
            IExpression left = ParseLevel(tokens, ref position, level + 1);
            while (position < tokens.Count && Array.IndexOf(BinaryLevels[level], tokens[position]) >= 0)
            {
                string op = tokens[position++];
                IExpression right = op == "in"
                    ? Operand(Next(tokens, ref position), LiteralType.ArrayLiteral)
                    : ParseLevel(tokens, ref position, level + 1);
                left = ExpressionFactory.Instance.BuildExpression(op, left, right);
            }
            return left;
        }

        private static IExpression ParsePostfix(List<string> tokens, ref int position)
        {
            if (position < tokens.Count && tokens[position] == "(")
            {
                position++;
                IExpression inner = ParseLevel(tokens, ref position, 0);
                Expect(tokens, ref position, ")");
                return inner;
            }
            if (position < tokens.Count && tokens[position] == "-")
            {
                position++;
                return ExpressionFactory.Instance.BuildExpression("-", Operand("0", LiteralType.DefaultLiteral), ParsePostfix(tokens, ref position));
            }
            string name = Next(tokens, ref position);
            if (position < tokens.Count && tokens[position] == "[")
            {
                position++;
                IExpression index = ParseLevel(tokens, ref position, 0);
                Expect(tokens, ref position, "]");
                return ExpressionFactory.Instance.BuildExpression("[]", Operand(name, LiteralType.ArrayLiteral), index);
            }
            if (position < tokens.Count && tokens[position] == "->")
            {
                position++;
                IExpression member = Operand(Next(tokens, ref position), LiteralType.DefaultLiteral);
                return ExpressionFactory.Instance.BuildExpression("->", Operand(name, LiteralType.StructureLiteral), member);
            }
            return Operand(name, LiteralType.DefaultLiteral);
        }

        private static IExpression Operand(string token, LiteralType literalType)
        {
            bool isNumber = float.TryParse(token, NumberStyles.Float, CultureInfo.CurrentCulture, out float number);
            // A number stands for its value; the factory reads a token with a separator as a name.
            return isNumber && literalType == LiteralType.DefaultLiteral ? new Literal(number) : ExpressionFactory.Instance.BuildExpression(token, null, null, !isNumber, literalType);
        }

        private static string Next(List<string> tokens, ref int position)
        {
            if (position >= tokens.Count)
            {
                throw new FormatException("Expression ends where an operand is expected");
            }
            return tokens[position++];
        }

        private static void Expect(List<string> tokens, ref int position, string token)
        {
            if (Next(tokens, ref position) != token)
            {
                throw new FormatException("'" + token + "' expected in expression");
            }
        }
    }
}
