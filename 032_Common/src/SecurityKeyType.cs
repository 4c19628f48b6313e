/*
 * Kinds of security key algorithm; zero is UNKNOWN, the default.
 */
namespace Common
{
    public enum SecurityKeyType
    {
        UNKNOWN,

        TEA,

        AES128,

        AES256,

        P256
    }
}
