/*
 * Holds the settings for a bootloader update as a bindable model: a target string, two flags and
 * the paths of two bootloader files. All five properties write through SetPropertyValue on the
 * ObservableObject base, so each change goes through the base class's handling instead of a plain
 * field store. The constructor assigns through those same setters, sets the three strings to empty
 * so none starts as null, and leaves both flags false.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BraviMex.Models
{
    public class BP74EBLUpdateConfig : Applications.Core.ObservableObject
    {
        // Folders and RAM bootstrap loader files of the bootloader update under the application data folder.
        public const string BOOTLOADER_UPDATE = "BOOTLOADER_UPDATE", MISC = "MISC", RAMBSL1_BIN = "RAMBSL1.bin", RAMBSL2_BIN = "RAMBSL2.bin";

        /// <summary>
        /// Simple constructor. The target and the bootloader file paths start out empty
        /// </summary>
        public BP74EBLUpdateConfig()
        {
            this.target = string.Empty;
            this.XMC4400BLFile = string.Empty;
            this.XMC1404BLFile = string.Empty;
        }

        /// <summary>
        /// The null from default(string) only lasts until the constructor replaces it with an empty
        /// string.
        /// </summary>
        private string target = default(string);
        public string Target
        {
            get { return target; }
            set { this.SetPropertyValue<string>(ref target, value, true); }
        }

        /// <summary>
        /// Not set by the constructor, so it reads false until a caller assigns it.
        /// </summary>
        private bool newModule = default(bool);
        public bool NewModule
        {
            get { return newModule; }
            set { this.SetPropertyValue<bool>(ref newModule, value, true); }
        }

        private bool useExternalAppSource = default(bool);
        public bool UseExternalAppSource
        {
            get { return useExternalAppSource; }
            set { this.SetPropertyValue<bool>(ref useExternalAppSource, value, true); }
        }

        private string xMC4400BLFile = default(string);
        public string XMC4400BLFile
        {
            get { return xMC4400BLFile; }
            set { this.SetPropertyValue<string>(ref xMC4400BLFile, value, true); }
        }

        private string xMC1404BLFile = default(string);
        public string XMC1404BLFile
        {
            get { return xMC1404BLFile; }
            set { this.SetPropertyValue<string>(ref xMC1404BLFile, value, true); }
        }
    }
}
