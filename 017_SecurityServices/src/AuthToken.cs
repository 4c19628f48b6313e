using System;

namespace SecurityServices
{
    /// <summary>
    /// A class that acts as an authentication mechanism to verify
    /// the authenticity of the <see cref="RegistrableAssembly"/>.
    /// </summary>
    public sealed class AuthToken
    {
        public string JWT { get; private set; }
        public Guid RefID { get; private set; }
        public RegistrableAssembly RegistrableInstance { get; private set; }
        internal string Audiance { get; private set; }

        internal AuthToken(string jwt, string audiance, RegistrableAssembly registrableInstance)
        {
            JWT = jwt;
            Audiance = audiance;
            RegistrableInstance = registrableInstance;
            // A new Guid per token, so two tokens with equal JWT text still differ in RefID.
            RefID = Guid.NewGuid();
        }
    }
}
