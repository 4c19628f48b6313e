using System.Runtime.CompilerServices;

namespace Applications.Core
{
  /// <summary>
  /// Represents an object's service registration within the locator.
  /// </summary>
  public class ServiceRegistrationToken : IServiceRegistrationToken
  {
    //************************************************************************
    /// <summary>
    /// Gets the key of the registered service.
    /// </summary>
    //************************************************************************
    public IServiceKey Key { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Standard constructor
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public ServiceRegistrationToken(IServiceKey serviceKey)
    {
      // The key cannot be reassigned after construction because the setter is private.
      this.Key = serviceKey;
    }
  }
}
