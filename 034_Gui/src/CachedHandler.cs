/// <summary>
/// A handler that MethodCache keeps for one method id; a static one is kept per declaring type.
/// </summary>
internal sealed class CachedHandler
{
    public bool IsStatic;
}
