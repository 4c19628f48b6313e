/*
 * Three property states with explicit values; zero is Unknown, the default.
 */
namespace Applications.Core
{
    public enum PropertyState
    {
        Unknown = 0,
        Synchronized = 1,
        Transient = 2
    }
}
