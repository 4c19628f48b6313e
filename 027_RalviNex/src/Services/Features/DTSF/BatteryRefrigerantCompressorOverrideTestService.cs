/*
 * Runs a diagnostic test service through the data service and turns its return code into a
 * DTSFResult, with debug logging on entry and exit. A nonzero code marks the result failed, puts
 * the code in ErrorDesc, and updates the test status with a mnemonic looked up in the command-data
 * section metadata.
 */
using System;

using System.Collections.Generic;

using EltaNia.Models;

using EltaNia.Models.Feature.DTSF;

using EltaNia.Models.Metadata;

using EltaNia.Services.DTSF;

using Applications.Core;

using BaseServices.Models;

using BaseServices.Services;

using Common.Models;

using MetadataServices.Metadata;

using Common;

namespace RalviNex.Services.Features.DTSF
{
public class BatteryRefrigerantCompressorOverrideTestService : OTISDTSFService

{
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public BatteryRefrigerantCompressorOverrideTestService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
    {
        // Set once here; every log message built in StartStopTest carries this class name.
        this._className = StringDecryptor.Decrypt(12476);
    }

    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override DTSFResult StartStopTest(string serviceName, Dictionary<string, object> args = null)
    {
        string text = StringDecryptor.Decrypt(12574);
        int returnCode;
        DTSFResult result;
        // The argument list is built only when debug logging is enabled, so nothing is allocated
        // otherwise.
        if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
        {
            List<Argument> list = new List<Argument>
            {
                new Argument
                {
                    Name = StringDecryptor.Decrypt(12604),
                    Value = serviceName,
                    Type = StringDecryptor.Decrypt(556)
                },
                new Argument
                {
                    Name = StringDecryptor.Decrypt(6706),
                    Value = args,
                    Type = StringDecryptor.Decrypt(4900)
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringDecryptor.Decrypt(152), this._className, text, list, null, null), LogLevel.DEBUG);
        }
        // Only the ReturnCode of the execute result is kept, and zero counts as success.
        returnCode = _dataService.Execute(serviceName, args, false).ReturnCode;
        result = new DTSFResult
        {
            Success = true
        };
        if (returnCode != 0)
        {
            // Stays the unknown mnemonic when there is no command-data section, no parameter id,
            // or no StatusInfo entry with a matching key.
            string StatusMnemonic = OperatinStatusMnemonic_Unknown;
            DTSFSectionMetadata sectionInfo;
            if ((sectionInfo = _metadata.SectionInfo.Find((DTSFSectionMetadata m) => m.Type == DTSFFeatureSectionType.CommandData)) != null && sectionInfo.ParameterId != null)
            {
                IParameter parameter;
                // Uses the section parameter's raw int value as the status key. If Read returns
                // null, the return code is used instead, so a return code of 5 with a null read
                // looks up key 5.
                int statusKey = ((parameter = _dataService.Read(sectionInfo.ParameterId, ReadWriteFlags.AliasNamesOff, true)) != null) ? parameter.RawValueAs<int>() : returnCode;
                StatusInfoMetadata statusInfoMetadata;
                if ((statusInfoMetadata = sectionInfo.StatusInfo.Find((StatusInfoMetadata s) => s.Key == statusKey)) != null)
                {
                    StatusMnemonic = statusInfoMetadata.Mnemonic;
                }
            }
            // The status is updated on every nonzero code, before the failed result replaces the
            // successful one.
            base.UpdateTestStatus(StatusMnemonic);
            result = new DTSFResult
            {
                Success = false,
                ErrorDesc = returnCode.ToString()
            };
        }
        // Unlike the entry log, the exit log is not guarded by CanLogMsg.
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringDecryptor.Decrypt(172), this._className, text, null, new ReturnValue
        {
            Type = StringDecryptor.Decrypt(12630),
            Value = result
        }, null), LogLevel.DEBUG);
        return result;
    }

    private string _className;
}
}
