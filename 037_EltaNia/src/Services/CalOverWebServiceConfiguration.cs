/*
 * Carries the settings for a web service: two base URLs and a path for saved artifacts. Each is an
 * internal read/write property over a private field that stays null until assigned. Only this
 * assembly can construct the class.
 */
using BaseServices.Services;
using System;

namespace EltaNia.Services
{
    internal class CalOverWebServiceConfiguration : IWebServiceConfiguration
    {
        private Guid guid;
        private string base_URL;        
        private string zenvivan_base_URL;
        private string path_To_Save_Artifacts;

        internal CalOverWebServiceConfiguration()
        {
            // Fixed per class; Type exposes it read-only, so every instance reports this value.
            guid = new Guid("350f0b2d-6fe8-49bf-b129-23bcfb6af7e0");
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
        internal string Zenvivan_Base_URL
        {
            get { return zenvivan_base_URL; }
            set { zenvivan_base_URL = value; }
        }
        internal string PathToSaveArtifacts
        {
            get { return path_To_Save_Artifacts; }
            set { path_To_Save_Artifacts = value; }
        }
    }
}
