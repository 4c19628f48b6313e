using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Exception thrown when the ECU's BuildUid doesn't match the BuildUid of the
    /// RPG file provided.
    /// </summary>
    public class BuildUidMismatchException : Exception
    {
        public readonly string ActualSwIdTxt;
        public readonly string RpgFilePath;

        /// <summary>
        /// Both values are kept as fields so a caller can report the mismatch without parsing the
        /// message text.
        /// </summary>
        public BuildUidMismatchException(string actualSwIdTxt, string rpgFullPath)
            : base(string.Format("Could not connect to module running {0} with RPG file '{1}'", actualSwIdTxt, rpgFullPath))
        {
            // The module's software ID and the RPG path are stored exactly as given, with no null
            // check.
            ActualSwIdTxt = actualSwIdTxt;
            RpgFilePath = rpgFullPath;

        }
    }
}
