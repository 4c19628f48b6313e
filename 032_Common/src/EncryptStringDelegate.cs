/*
 * Signature of a function that turns plain text into an encrypted string.
 */
namespace Common
{
    public delegate string EncryptStringDelegate(string plainText);
}
