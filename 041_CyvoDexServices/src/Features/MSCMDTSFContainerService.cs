using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using SelreBex.Services.Features.DTSF;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CyvoDex.Services.Features
{
    /// <summary>
    /// Provides the ability to manage diagnostc services thru the subsystem interfaces.
    /// </summary>
    public class MSCMDTSFContainerService : DTSFContainerService
    {
        #region _fields
        #region private
        private string MethodsClass = "CyvoDex.Services.Features.MSCMDTSFContainerService";
        #endregion private
        #endregion _fields

        /// <summary>
        /// Initializes a new MSCMDTSFContainerService class instance.
        /// </summary>
        /// <param name="featureId">The id of the container service.</param>
        /// <param name="dataService">The current data service.</param>
        /// <param name="metadataService">The current metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MSCMDTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
        }

        /// <summary>
        /// Gets the DTSF service for the subsystem used for this container.
        /// </summary>
        /// <param name="id">The id of the service (the ECU name the service is allowing to modify).</param>
        /// <returns>The DTSFService interface instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDTSFService GetService(string id)
        {
            // Enter trace log event
            string MethodName = "CyvoDex.Services.Features.MSCMDTSFContainerService.GetService";
            // The argument list is built only when the level is enabled, while the exit entries
            // below are always written.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LFEATURE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.Features.MSCMDTSFContainerService", MethodsClass, MethodName, new List<Argument>() { new Argument() { Name = "Core.id", Value = id, Type = "ST" } }, null, null), LogLevel.LFEATURE);
            }
            IDTSFService result = null;

            // Only this exact id gets the override service; any other id, including null, falls
            // through to a plain DTSFService, so the match is case and spelling exact.
            if (id == "SelreBex.Services.Features.DTSF.SolmezaSCMOverride")
            {
                result = new SolmezaSCMOverride(id, this._dataService, this._metadataService);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.Features.MSCMDTSFContainerService", MethodsClass, MethodName, null, new ReturnValue() { Value = result, Type = "BaseServices.Services.Features.DTSF.IMPCM" }, null), LogLevel.LFEATURE);
                return result;
            }

            // Fallback for every other id, so GetService never returns null.
            result = new DTSFService(id, this._dataService, this._metadataService);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.Features.MSCMDTSFContainerService", MethodsClass, MethodName, null, new ReturnValue() { Value = result, Type = "BaseServices.Services.Features.DTSF.IMPCM" }, null), LogLevel.LFEATURE);
            return result;
        }
    }
}
