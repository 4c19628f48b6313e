/// <summary>
/// Empty sealed class with no members, state or behaviour.
/// </summary>
internal sealed class Module1
{
}
