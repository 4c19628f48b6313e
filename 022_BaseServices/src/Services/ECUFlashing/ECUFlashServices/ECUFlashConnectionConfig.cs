/*
 * Holds the settings given to a flash service when preparing a reflash: tool identification bytes,
 * where the run happens, the package's file names and whether optional parameters are saved and
 * restored.
 */
using Common;
using System.Collections.Generic;

namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    public class ECUFlashConnectionConfig
    {
        public bool SaveAndRestoreOptionalParameters { get; set; }

        public byte[] ToolInstance { get; set; }

        public byte[] ToolID { get; set; }

        public byte[] ToolAppVersion { get; set; }

        public RunLocation CurrentRunLocation { get; set; }

        public List<string> FilesInFlashPackage { get; set; }
    }
}
