using System;
using System.Collections.Generic;
using System.Diagnostics;
using Applications.Core;
using Common;
using Common.Models;

namespace GEN45Services
{
    /// <summary>The logging call forms the services of this part use beside MsgLogger's own.</summary>
    internal static class MsgLoggerForms
    {
        private static string _lastLine;

        /// <summary>One log line, written only when it differs from the line this form wrote last.</summary>
        public static void WriteLineIfChanged(this MsgLogger logger, LogLevel logLevel, string className, string methodName, List<Argument> args = null,
            ReturnValue returnValue = null, string errString = null, Exception exception = null)
        {
            if (!logger.CanLogMsg(logLevel)) return;
            string line = Conversions.BuildLogMsg(logLevel, errString ?? exception?.Message ?? "", className, methodName, args, returnValue, exception);
            if (line == _lastLine) return;
            _lastLine = line;
            logger.WriteLine(line, logLevel);
        }

        public static void WriteLine(this MsgLogger logger, LogLevel logLevel, string msg, string className, string methodName, List<Argument> argList = null,
            ReturnValue returnValue = null, Exception exception = null)
            => logger.WriteLine(Conversions.BuildLogMsg(logLevel, msg, className, methodName, argList, returnValue, exception), logLevel);
    }

    /// <summary>Log message texts of the flash states.</summary>
    internal static class LogTags
    {
        public const string MethodEnter = "MethodEnter", MethodExit = "MethodExit";
    }

    internal static class StringExtensions
    {
        /// <summary>The text without line breaks, so that it cannot start a forged log line.</summary>
        public static string SanitizeValue(this string value) => value?.Replace("\r", "").Replace("\n", "");
    }

    internal static class Utilities
    {
        /// <summary>The name of the class whose method calls this.</summary>
        public static string GetCurrentClassName() => new StackFrame(1).GetMethod()?.DeclaringType?.Name;
    }

    /// <summary>UDS (ISO 14229) service identifiers of the requests and responses.</summary>
    internal enum UDS_SID : byte
    {
        ReadDTCInformation = 0x19,
        ReadDataByLocalIdentifier = 0x22,
        WriteDataByLocalIdentifier = 0x2E,
        PostivieResponse = 0x40,
        NegativeReponse = 0x7F,
    }

    /// <summary>Sub-functions of ReadDTCInformation.</summary>
    internal enum UDS_Sub : byte
    {
        ReportDTCSnapshotRecordByDtcNumber = 0x04,
    }
}

namespace GEN45Services.Services.Comms
{
    /// <summary>Ids of the parameters a freeze frame of the controller carries.</summary>
    internal static class Parameter
    {
        public const string AftProbe1_AE_B1_PlausibilityROS = "AftProbe1_AE_B1_PlausibilityROS";
        public const string AftProbe1_AE_B1_AsicWarningStatusROS = "AftProbe1_AE_B1_AsicWarningStatusROS";
    }
}

namespace Common.Properties
{
    internal static class Resources
    {
        public const string LogMethodEntry = "Entry", LogMethodExit = "Exit";
    }
}

// Imported by the services of this part; none of their types is used.
namespace GEN45Services.Util { }
namespace Common.Util { }
namespace MetadataServices.Util { }
