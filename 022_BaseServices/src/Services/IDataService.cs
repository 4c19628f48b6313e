using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BaseServices.Models;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Models;
using System.Threading;

namespace BaseServices.Services
{
    #region Data Service

    /// <summary>
    /// Reads, writes and runs routines on one controller and keeps a cache of parameter results.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Has the data service been initialized
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initializes the data service, setting any extra context required by the underlying services.
        /// </summary>
        void Initialize(Dictionary<string, ICommService> subSystemCommServices = null);

        /// <summary>
        /// Group that holds all cached data items in the data service.
        /// </summary>
        ReadOnlyParameterGroup Parameters { get; }

        /// <summary>
        /// Bulk Read Operation.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="failedParameters"> failed to read parameters. may or maynot be cached in the parameter list</param>
        /// <param name="flags"></param>
        /// <param name="updateCache">whether cache to be updated or not. Defaults to <c>true</c> </param>
        /// <returns></returns>
        IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Same as the overload above but without reporting which ids failed.
        /// </summary>
        IParameterGroup Read(List<string> ids, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Single parameter Read
        /// </summary>
        /// <param name="id">id of the parameter to be read</param>
        /// <param name="flags"></param>
        /// <param name="updateCache">whether cache to be updated or not. Defaults to <c>true</c> </param>
        /// <returns></returns>
        IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true);

        /// <summary>
        /// Formats displayValue using displayFormat for the given parameter.
        /// </summary>
        string GetDisplayValueFromDisplayFormat(string displayFormat, string displayValue, Parameter parameter);
        
        /// <summary>
        /// Bulk Write Operation.
        /// </summary>
        /// <param name="values"> id and value to be written in a dictionary</param>
        /// <param name="flags"></param>
        /// <returns></returns>
        List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags);

        /// <summary>
        /// Single parameter Write
        /// </summary>
        /// <param name="id">id of the parameter to be written</param>
        /// <param name="value">value to be written</param>
        /// <param name="flags"></param>
        /// <returns></returns>
        string Write(string id, object value, ReadWriteFlags flags);

        /// <summary>
        ///  Arguments is Key ID for the required InputOutputControl function
        /// </summary>
        /// <param name="id"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        string InputOutputControlById(string id, Dictionary<string, object> args);

        /// <summary>
        /// Execute an operation like self-test or calibration
        /// </summary>
        /// <param name="id"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false);

        /// <summary>
        /// Read Rule
        /// </summary>
        /// <param name="paramID"></param>
        /// <returns></returns>
        RuleEvaluationResult CheckReadRules(string paramID);

        /// <summary>
        /// Write Precondition
        /// </summary>
        /// <returns>Returns success if ServiceWritePrecondition Rule is true</returns>
        ErrorCodes CheckWritePreconditions();

        /// <summary>
        /// Write Rule
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        RuleEvaluationResult CanWrite(string id, object value);

        /// <summary>
        /// Checks if the system is in Boot/diagnostic Mode (not in Normal/Application mode)
        /// </summary>
        /// <returns></returns>
        bool IsControllerInBootState();

        /// <summary>
        /// Stores the given parameter value e/g eval of an expression to the 'UnsavedValue' of the internal cached `Parameter`, so that it will be used by the next 'Write' or 'Execute' operation.
        /// Internal caching also provides a more convenient way to perform Read from Controller in 'servicetools.xml' without issuing another 'Read' operation.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unsavedValue"></param>
        void SetUnsavedValue(string id, object unsavedValue);

        /// <summary>
        /// Clears any pending unsaved value for the Parameter from the cached list.
        /// </summary>
        /// <param name="id"></param>
        void ClearUnsavedValue(string id);

        /// <summary>
        /// Get Parameters that need to be monitored when a 'Key-Cycle' action has been executed.       
        /// </summary>
        /// <returns></returns>
        List<string> GetKeyCycleTimeParameterDIDs();

        /// <summary>
        ///  Teardown the data service - controller default state.
        /// </summary>
        void Teardown();

        /// <summary>
        /// Gets the data service communication type.
        /// </summary>
        /// <returns></returns>
        CommType CommType { get; }

        /// <summary>
        /// Does the underlying services need Extended Diagnostic session for reading/writing.
        ///     *Connection service will use this flag to enable Extended session if needed 
        /// </summary>
        /// <returns></returns>
        bool IsExtendedDiagnosticSessionRequired();

        /// <summary>
        /// Converts values between the base unit and the unit group currently selected.
        /// </summary>
        IUOMService UoMService { get; }

        /// <summary>
        /// Returns metadata properties for the parameter id without reading the controller.
        /// </summary>
        ParameterProperties GetProperties(string paramId);

        /// <summary>
        /// Ex variants return per-parameter results instead of a group.
        /// </summary>
        List<IParameterReadResult> ReadEx(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, CancellationToken cancellationToken = default(CancellationToken));
        List<IParameterReadResult> ReadEx(List<string> ids, ReadWriteFlags flags, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Single-id form of ReadEx.
        /// </summary>
        IParameterReadResult ReadEx(string id, ReadWriteFlags flags);
        /// <summary>
        /// Returns one result for each written id.
        /// </summary>
        List<IParameterOperationResult> WriteEx(Dictionary<string, object> values, ReadWriteFlags flags);
        IParameterOperationResult WriteEx(string id, object value, ReadWriteFlags flags);
        /// <summary>
        /// Results are keyed by a uint, so one id can return several responding values.
        /// </summary>
        Dictionary<uint, IParameter> ReadBroadcast(string id, ReadWriteFlags flags, bool updateCache = true);
    }
    #endregion

    #region Ecu Calibration

    public interface IEcuCalibrationDataService
    {
        /// <summary>
        /// Reads calibration parameters asynchronously into id/value strings.
        /// </summary>
        Task<Dictionary<string, string>> ReadECUCalibrationParameters(ReadWriteFlags flags);

        /// <summary>
        /// Checks the parameters read above against compatibility rules.
        /// </summary>
        ECUCalibration.ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters);
    }

    #endregion
}
