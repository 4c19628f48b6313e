/*
 * Kinds of literal: string, structure, default or array, numbered from zero up.
 */
namespace Common
{
    public enum LiteralType
    {
        StringLiteral,

        StructureLiteral,

        DefaultLiteral,

        ArrayLiteral
    }
}
