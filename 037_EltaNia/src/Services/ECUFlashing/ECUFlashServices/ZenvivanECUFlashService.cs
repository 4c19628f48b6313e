/*
 * Extends the base flash service with an overridable query on optional save and restore support.
 */
using System.Collections.Generic;
using BaseServices.Services.ECUFlashing.ECUFlashServices;

namespace EltaNia.Services.ECUFlashing.ECUFlashServices
{
    public abstract class ZenvivanECUFlashService : ECUFlashService
    {
        protected ZenvivanECUFlashService(IECUFlashServiceContext ecuFlashServiceContext) : base(ecuFlashServiceContext)
        {
        }

        public virtual bool IsOptionalSaveAndRestoreSupported(string calFilePath, Dictionary<string, string> compatibilityCheckParameters = null)
        {
            // Reports unsupported for any path or parameters, including null; a subclass must
            // override this to return true.
            return false;
        }
    }
}
