/*
 * Reads the dataplate feature's parameter names from system metadata, reads each through the data
 * service, and returns those that came back with a SUCCESS or NA status as one parameter group.
 * The constructor sets the feature type that ReadDataplate uses to find its parameter list.
 * Exceptions raised during lookup or reading are logged and rethrown as a DiagnosticException that
 * carries the original message.
 */
namespace CyvoDex.Services
{
    using Applications.Core;
    using BaseServices.Models;
    using BaseServices.Services;
    using Common;
    using Common.Exceptions;
    using Common.Models;
    using MetadataServices.Metadata;
    using EltaNia.Services;
    using System;
    using System.Runtime.CompilerServices;
    using static BaseServices.Models.ReadWriteFlags;
    using EltaNia.Models.Metadata;

    public partial class MSCMDataplateService : DataplateService
    {
        private string MODULE;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MSCMDataplateService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            MODULE = "MSCMDataplateService";
            // This value selects which feature metadata ReadDataplate enumerates.
            _featureType = FeatureType.Dataplate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup ReadDataplate()
        {
            string FUNC = nameof(ReadDataplate);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Request", MODULE, FUNC, null, null, null), LogLevel.Trace);
            IParameterGroup ParamGrp = new ParameterGroup();
            try
            {
                //XmlMetadata features and parameters
                foreach (string param in _metadataService.SystemMetadata.GetFeatureMetadata<DataplateMetadata>(_featureType).Parameters)
                {
                    var readParam = _dataService.Read(param, Cached, true);
                    // Null results and any other status are skipped, so the group may hold fewer
                    // parameters than the metadata lists, or none.
                    if (readParam != null && (readParam.ReadStatus.Status == Status.SUCCESS || readParam.ReadStatus.Status == Status.NA))
                    {
                        ParamGrp.Add(readParam);

                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is logged here because the DiagnosticException thrown
                // next carries only its message, with error code 0.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error", MODULE, FUNC, null, null, ex), LogLevel.Error);
                //Note:other exception will throw, Script need to capture 
                throw new DiagnosticException() { ErrorCode = 0, ErrorDesc = ex.Message };
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Response", MODULE, FUNC, null,
                new ReturnValue() { Value = ParamGrp, Type = nameof(ParamGrp) }, null), LogLevel.Trace);
            return ParamGrp;
        }
    }
}
