// What the certificate-injection feature names beside this part's own classes: its hidden-string
// accessor (placeholders from the key, no decoding), its logging names, and the certificate web
// service under the name the feature gives it.
using System;
using System.Threading.Tasks;
using BaseServices.Services;
using Common;
using Common.Models;
using EltaNia.Services;
using MetadataServices.Metadata;

namespace VCCUServices
{
    internal static class ResourceStrings
    {
        internal static class StringTable
        {
            internal static string GetString(int key) => key.ToString();

            internal static string jaF3pdf1Vb(int key) => key.ToString();
        }
    }
}

namespace VCCUServices.Services
{
    public interface IVCCUDataService : IDataService
    {
    }
}

namespace EltaNia.Services.DigitalServices
{
    /// <summary>
    /// The certificate web service (ZenvivanDigitalServices) under the name the VCCU feature gives
    /// it, with the unit's factory reset and the closing of its connection.
    /// </summary>
    public class AcceleraDigitalServices : ZenvivanDigitalServices
    {
        public AcceleraDigitalServices(IDataService dataService, IMetadataService metadataService, WebServiceWrapper webServiceWrapper = null)
            : base(dataService, metadataService, webServiceWrapper) { }

        /// <summary>Hard reset (UDS reset type 1) of the connected unit.</summary>
        public Task<bool> ServiceProgramFactoryReset() => Task.Run(() => (_dataService as UDSDataService)?.ECUReset(1) == true);

        public void J2534Disconnect() => (_dataService as UDSDataService)?.CommService?.CloseConnection();

        public string GetCurrentPort() => (_dataService as UDSDataService)?.CommService?.GetType().Name;
    }
}

namespace VCCUServices.Services.Features.DTSF
{
    partial class CCU_Certification_Injection
    {
        private const string NAMESPACE = "VCCUServices.Services.Features.DTSF";
        private const string logPrefix = "CCU_Certification_Injection.";
        private const string StartingMethod = "Enter", EndOfMethod = "Exit", exception = "Exception: {0}";

        private EltaNia.Services.DigitalServices.AcceleraDigitalServices _deviceInteractionService => digitalServices;

        private static class Constants
        {
            internal const string FEATURE_ID = "featureId";
            internal const string FEATURE_ID_TYPE = "string";
            internal const string METHOD_RETURN_TYPE = "object";
        }

        private static class CommonMetadata
        {
            internal const string StringType = "string";
        }

        private static class ReturnCodes
        {
            internal const int Normal = 0;
        }

        private static class VWIMetaDataKeyDefs
        {
            internal const string CertInjFail = "CertInjFail", InstallDTSFailure = "InstallDTSFailure";
        }

        /// <summary>Downloads the unit's certificates by its SSN, then writes them to its slots.</summary>
        private async Task<EltaNia.Services.DTSF.DTSFResult> SendCertificateProcess()
        {
            var result = await DownloadCertificates();
            return result.Success ? await CertificationGenerationProcess() : result;
        }

        private void Asm(Func<string> text, string method, object result = null)
        {
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, text(), componentName, method, null, result == null ? null : new ReturnValue { Type = "object", Value = result }, null), Applications.Core.LogLevel.Trace);
        }

        private void Asr(Func<string> text, string method) => Asm(text, method);
    }
}
