/*
 * Holds an identifier that names a structure of named float values, fetched from the context
 * through GetMuxValue; as a plain scalar expression it evaluates to 0.
 */
namespace BaseServices.ExpressionEvaluator.Expressions
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal class StructureLiteral : IExpression
    {
        private readonly string identifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StructureLiteral(string identifier)
        {
            this.identifier = identifier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Evaluate(Context context)
        {
            // A structure has no single numeric value, so callers that need its fields use
            // GetStructureValue.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, float> GetStructureValue(Context context)
        {
            // The lookup by identifier is repeated on every call rather than cached.
            return context.GetMuxValue(this.identifier);
        }
    }
}
