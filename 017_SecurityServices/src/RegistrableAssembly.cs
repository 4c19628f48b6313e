using System;
using System.Collections.Generic;

namespace SecurityServices
{
    /// <example>
    /// <code>
    /// public class Foo : RegistrableAssembly
    /// {
    ///     public void Foo1()
    ///     {
    ///         if (VerifyToken....)
    ///     }
    /// }
    /// </code>
    /// </example>
    public abstract class RegistrableAssembly
    {
        /// <summary>
        /// Keyed by Guid, matching AuthToken.RefID, so each token can be stored once per instance.
        /// </summary>
        protected Dictionary<Guid, AuthToken> ValidatedTokens { get; private set; } = new Dictionary<Guid, AuthToken>();

        public AuthToken Token { get; internal set; }


        /// <summary>
        /// Each derived component decides how to check a token presented to it.
        /// </summary>
        protected abstract bool VerifyRequester(AuthToken authToken);
    }
}
