/*
 * Turns one token plus its two already-built operands into an expression node for the evaluator.
 * Operator tokens are matched first against a fixed table. Any other token becomes a numeric
 * constant, a structure, array or scalar value cut from after a decimal separator, or a parameter
 * name read from the evaluation context. A single shared factory instance is created on first use.
 */
using BaseServices.ExpressionEvaluator.Expressions;
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using Common;
using Common.ExpressionEvaluator.Expressions;
using MetadataServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BaseServices.ExpressionEvaluator
{
    class ExpressionFactory
    {
        /// <summary>
        /// Created lazily by the Instance getter and then reused for every later call.
        /// </summary>
        private static ExpressionFactory _instance = null;
        public static ExpressionFactory Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_instance == null)
                {
                    _instance = new ExpressionFactory();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Maps each operator token to a constructor that receives the left operand first and the
        /// right operand second; the lookup uses the default exact, case-sensitive string
        /// comparison.
        /// </summary>
        private static readonly Dictionary<string, Func<IExpression, IExpression, IExpression>> ExpressionBuilders =
            new Dictionary<string, Func<IExpression, IExpression, IExpression>>()
        {
            { "&&", (e, o) => { return new OperatorLogicalAnd(e, o); } },
            { ">", (e, o) => { return new OperatorGreaterThan(e, o); } },
            { "<", (e, o) => { return new OperatorLessThan(e, o); } },
            { "==", (e, o) => { return new OperatorEquals(e, o); } },
            { "||", (e, o) => { return new OperatorLogicalOr(e, o); } },
            { "-", (e, o) => { return new OperatorMinus(e, o); } },
            { "+", (e, o) => { return new OperatorPlus(e, o); } },
            { "!=", (e, o) => { return new OperatorNotEquals(e, o); } },
            { ">=", (e, o) => {return new OperatorGreaterThanOrEqual(e, o);}},
            { "<=", (e, o) => {return new OperatorLessThanOrEqual(e, o);}},
            { "/", (e, o) => {return new OperatorDivision(e, o); } },
            { "*", (e, o) => {return new OperatorMultiplication(e, o);}},
            { "in", (e,o) => {return new OperatorIn(e, o); }},
            { "[]", (e,o) => {return new OperatorSquareBracket(e, o); }},
            { "->", (e,o) => {return new OperatorArrow(e, o); }},
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IExpression BuildExpression(string identifier, IExpression leftOperand, IExpression rightOperand, bool isDID = false, LiteralType literalType = LiteralType.DefaultLiteral)
        {
            // Operator tokens take priority, so a token such as "in" or "->" is never treated as a
            // literal or parameter name.
            if (ExpressionBuilders.TryGetValue(identifier, out Func<IExpression, IExpression, IExpression> builder))
            {
                return (builder.Invoke(leftOperand, rightOperand));
            }
            // The separator position comes from the configured decimal separator when the
            // identifier contains it; otherwise the period is used, and index stays -1 when
            // neither is found.
            int index;
            if(identifier.Contains(MetadataServices.CARTNumbersDecimalSeparator.Get()))
            {
                index = identifier.IndexOf(MetadataServices.CARTNumbersDecimalSeparator.Get());
            }
            else
            {
                index = identifier.IndexOf(CARTNumbersDecimalSeparator.Period.ToString());
            }
            // A numeric constant needs three things: isDID is false, the text parses as a float,
            // and no separator is present; so "42" gives Literal(42), but with isDID set it falls
            // through to the parameter-name case.
            if(!isDID && float.TryParse(identifier, out float result) && index == -1)
            {
                return new Literal(result);
            }
            else if(index != -1)
            {
                // The separator and the four characters after it are dropped, so a separator at
                // index 3 keeps the text from index 8 on; the identifier must reach that far or
                // Substring throws.
                if (literalType == LiteralType.StructureLiteral)
                {
                    return new StructureLiteral(identifier.Substring(index + 5));
                }
                else if(literalType == LiteralType.ArrayLiteral)
                {
                    return new ArrayLiteral(identifier.Substring(index + 5));
                }
                return new Literal(identifier.Substring(index + 5));
            }
            else if (identifier.Equals("[]"))
            {
                return new ArrayLiteral(identifier);
            }
            else
            {
                // Any remaining token becomes a parameter name whose value is read from the
                // context at evaluation time.
                return new Literal(identifier);
            }
        }
    }
}
