/*
 * Holds a base URL and a client identifier behind internal properties that stay null until set.
 * The internal constructor fixes the public Type identifier, which has no setter, so every
 * instance reports the same value.
 */
using BaseServices.Services;
using System;

namespace EltaNia.Services
{
    internal class ZenvivanDigitalWebServiceConfiguration : IWebServiceConfiguration
    {
        private Guid guid;
        private string base_URL;
        private string clientId;
        internal ZenvivanDigitalWebServiceConfiguration()
        {
            guid = new Guid("fdbd64c5-a753-4076-89a9-2352b5a19996");
        }
        public Guid Type
        {
            get { return guid; }
        }
        internal string Base_URL
        {
            get { return base_URL; }
            set { base_URL = value; }
        }
        internal string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }
    }
}
