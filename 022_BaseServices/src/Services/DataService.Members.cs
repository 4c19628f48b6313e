using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BaseServices.Models;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace BaseServices.Services
{
    /// <summary>
    /// Log texts and lookups that the pieces of DataService read under their own names.
    /// </summary>
    public partial class DataService
    {
        private const string ARGUMENT_TYPE_BOOLEAN = "bool";
        private const string ARGUMENT_TYPE_DICTIONARY_STRING_OBJECT = "Dictionary<string, object>";
        private const string ARGUMENT_TYPE_IPARAMETER = "IParameter";
        private const string ARGUMENT_TYPE_IPARAMETER_OPERATION_RESULT = "IParameterOperationResult";
        private const string ARGUMENT_TYPE_OBJECT = "object";
        private const string ARGUMENT_TYPE_OPERATIONRESULT = "OperationResult";
        private const string ARGUMENT_TYPE_PARAMETERPROPERTIES = "ParameterProperties";
        private const string ARGUMENT_TYPE_PARAMETERVALUE = "ParameterValue";
        private const string ARGUMENT_TYPE_READWRITEFLAGS = "ReadWriteFlags";
        private const string ARGUMENT_TYPE_ROUTINERESPONSE = "RoutineResponse";
        private const string ARGUMENT_TYPE_STRING = "string";

        private const string LocationMsgString = "Location";

        /// <summary>Translations of the connected system's metadata.</summary>
        private ITranslationMetadataService TranslationMetadata => MetadataService.TranslationMetadata;

        // The display paths of UpdateDisplayValue, held by the builders of the other pieces.
        private void UpdateDisplayValueForSaeEncodedValue(Parameter parameter) => BuildPlainDisplayValue(parameter);

        private void UpdateDisplayValueForUnitMnemonic(Parameter parameter) => BuildAnalogDisplayValue(parameter);

        private void UpdateDisplayValueForEnumArray(Parameter parameter) => BuildArrayDisplayValue(parameter);

        /// <summary>Shows the read code as the controller sent it.</summary>
        private void UpdateDisplayValueForReadCodeFormat(Parameter parameter) => parameter.DisplayValue = parameter.RawValue.Value?.ToString() ?? string.Empty;

        /// <summary>
        /// Reads each id in turn with ReadEx(id, flags) until cancelled; ids whose read did not
        /// end in NoError are added to failedParameters.
        /// </summary>
        public virtual List<IParameterReadResult> ReadEx(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, CancellationToken cancellationToken = default(CancellationToken))
        {
            var results = new List<IParameterReadResult>();
            foreach (string id in ids)
            {
                cancellationToken.ThrowIfCancellationRequested();
                IParameterReadResult result = ReadEx(id, flags);
                results.Add(result);
                if (result == null || result.OperationStatus != Status.NoError)
                {
                    failedParameters?.Add(id);
                }
            }
            return results;
        }

        /// <summary>
        /// Filters as the three-argument form does; the known parameters that a read rule blocks
        /// go into the result group at once, with status RuleBlocked.
        /// </summary>
        private List<string> FilterReadBlockedParameters(List<string> ids, ReadWriteFlags flags, IParameterGroup parameters, CancellationToken cancellationToken = default)
        {
            List<string> readable = FilterReadBlockedParameters(ids, flags, cancellationToken);
            foreach (string id in ids.Except(readable).Where(id => GetProperties(id) != null))
            {
                parameters.Add(BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus { Status = Status.RuleBlocked }, true));
            }
            return readable;
        }

        public virtual List<IParameterReadResult> ReadEx(List<string> ids, ReadWriteFlags flags, CancellationToken cancellationToken = default(CancellationToken))
        {
            var failedParameters = new List<string>();
            return ReadEx(ids, ref failedParameters, flags, cancellationToken);
        }

        /// <summary>
        /// Runs an input-output control of the controller with the arguments keyed by name; systems
        /// whose arguments need their routine's metadata override this.
        /// </summary>
        public virtual string InputOutputControlById(string id, Dictionary<string, object> args)
        {
            var commArgs = (args ?? new Dictionary<string, object>()).ToDictionary(a => a.Key, a => new ParameterValue { Id = a.Key, Value = a.Value });
            return ((CommServices.Services.Comms.CommService)CommService).ExecuteInputOutputControlById(id, commArgs);
        }

        /// <summary>
        /// Whether the controller runs its boot software; the generic service knows no boot marker,
        /// so systems that have one override this.
        /// </summary>
        public virtual bool IsControllerInBootState() => false;

        private static class Process
        {
            internal const string Application = "Application";
        }

        private static class SText
        {
            internal const string Enter = "Enter";
            internal const string Exit = "Exit";
            internal const string AsString = "string";
        }

        private static class Globals
        {
            /// <summary>The method that called this one.</summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static MethodBase GetCurrentMethod() => new StackFrame(1).GetMethod();
        }
    }

    internal static class MethodBaseExtensions
    {
        /// <summary>Name of the method with its declaring type, as "Type.Method".</summary>
        internal static string GetFriendlyName(this MethodBase method) => method.DeclaringType?.Name + "." + method.Name;
    }
}
