/*
 * Registers one instance of this assembly with the security gateway and verifies request tokens
 * through it. The static constructor creates the instance, registers it with the gateway and marks
 * it registered before Instance can return it. Verification then caches each gateway-approved
 * token by its RefID in the base class's ValidatedTokens.
 */
using EltaNia.Security;
using SecurityServices;
using System;

namespace EltaNia;

internal sealed class ZenvivanRegistrableService : RegistrableAssembly
{
    private static ZenvivanRegistrableService instance;

    /// <summary>
    /// Set only after RegisterComponent returns; while it is false, every token is rejected.
    /// </summary>
    private bool isRegistered;

    public static ZenvivanRegistrableService Instance
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get => instance;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private set => instance = value;
    }

    /// <summary>
    /// Value is read at once, so the instance is created and registered when the type is
    /// initialized, before Instance first returns.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static ZenvivanRegistrableService() => instance = new System.Lazy<ZenvivanRegistrableService>(delegate
    {
        ZenvivanRegistrableService registrableService = new ZenvivanRegistrableService();
        SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(registrableService);
        registrableService.isRegistered = true;
        return registrableService;
    }).Value;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private ZenvivanRegistrableService() { }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal bool InternalVerifyRequestor(AuthToken authToken)
    {
        bool verified = false;
        // A null token or an unregistered instance yields false without contacting the gateway.
        if (isRegistered && authToken != null)
        {
            // A cached RefID skips the gateway. Only tokens the gateway accepts are cached, so
            // rejected tokens are checked again on every call.
            if (base.ValidatedTokens.ContainsKey(authToken.RefID))
            {
                verified = true;
            }
            else if (SecurityServicesProvider.Instance.AuthGateway.VerifyToken(authToken))
            {
                base.ValidatedTokens.Add(authToken.RefID, authToken);
                verified = true;
            }
        }
        return verified;
    }

    /// <summary>
    /// The base class's verification hook delegates here, so both entry points share the same
    /// cache.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override bool VerifyRequester(AuthToken authToken) => InternalVerifyRequestor(authToken);
}
