/*
 * Holds the settings for a web service that is reached through an OAuth2 client credential grant:
 * two endpoints, an auth scope, a client id and a secret, each a plain read/write string, plus a
 * type GUID. Callers create an instance, fill in the properties and pass it on as an
 * IWebServiceConfiguration. Nothing here checks or combines the values, so a property that was
 * never set reads as null.
 */
namespace BaseServices.Services
{
    using System;

    /// <summary>
    /// The oa uth2 cleint credential web service configuration.
    /// </summary>
    public class Oauth2ClientCredentialWebServiceConfiguration : IWebServiceConfiguration
    {
        /// <summary>
        /// Set only in the constructor and exposed through the read-only Type property, so it
        /// cannot change after the object is built.
        /// </summary>
        private Guid type;
        private string tokenEndpoint;
        private string tokenGenerationEndpoint;
        private string authScope;
        private string clientId;
        /// <summary>
        /// Kept as a plain string, and the getter returns exactly what the setter was given.
        /// </summary>
        private string clientSecret;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Oauth2ClientCredentialWebServiceConfiguration()
        {
            // The GUID is parsed from a string table entry when the object is created. Guid's
            // string constructor throws if that text is not in a valid GUID format, so a bad entry
            // stops any instance from being built.
            this.type = new Guid(StringTable.Get(9446U));
        }

        /// <summary>
        /// Gets or sets the token endpoint.
        /// </summary>
        public string TokenEndpoint
        {
            // Every accessor is marked NoInlining, so each property read or write is a real method
            // call. Apart from that, each accessor only reads or writes its backing field.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.tokenEndpoint;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set
            {
                this.tokenEndpoint = value;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public Guid Type
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Gets or sets the token generation endpoint.
        /// </summary>
        public string TokenGenerationEndpoint
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.tokenGenerationEndpoint;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set
            {
                this.tokenGenerationEndpoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the auth scope.
        /// </summary>
        public string AuthScope
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.authScope;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set
            {
                this.authScope = value;
            }
        }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        public string ClientId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.clientId;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set
            {
                this.clientId = value;
            }
        }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        public string ClientSecret
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.clientSecret;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set
            {
                this.clientSecret = value;
            }
        }
    }
}
