/*
 * Holds the settings for one web service. These are a base URL and two endpoint strings, each a
 * private field behind an internal get/set property, so only this assembly can read or assign
 * them, and each stays null until set. The public Type identifier is read-only.
 */
using BaseServices.Services;
using System;

namespace EltaNia.Services
{
    public class ADPWebServiceConfiguration : IWebServiceConfiguration
    {
        private Guid guid;
        private string base_URL;
        private string sAS_EndPoint;
        private string oTAParameters_EndPoint;
        public Guid Type
        {
            get { return guid; }
        }
        internal string Base_URL
        {
            get { return base_URL; }
            set { base_URL = value; }
        }
        internal string SASEndPoint
        {
            get { return sAS_EndPoint; }
            set { sAS_EndPoint = value; }
        }
        internal string OTAParametersEndPoint
        {
            get { return oTAParameters_EndPoint; }
            set { oTAParameters_EndPoint = value; }
        }
        public ADPWebServiceConfiguration()
        {
            // Each instance reports this same identifier, since Type has no setter.
            guid = new Guid("4728b54d-9cbf-4658-8caf-4a52a24c7b0b");
        }
    }
}
