/*
 * Reads parameter values for callers. The public read methods first drop ids that have no
 * properties or that a read rule blocks, then send the rest to the communication service in one
 * batch. Each reply passes through BuildAndUpdateCachedParameter, which updates the parameter
 * cache along the way. Read rules are checked through the two-argument CheckReadRules overload,
 * which reports the blocking rule id; the one-argument overload also writes a Timeout entry into
 * the cache for a blocked parameter. The constructors create empty rule, property and cache
 * collections, and Initialize opens the system metadata connection and sets IsInitialized.
 */
namespace BaseServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Applications.Core;
    using BaseServices.Models;
    using Common;
    using Common.Extensions;
    using Common.Models;
    using CommServices.Services.Comms;
    using MetadataServices.Metadata;
    using MetadataServices.Models;

    /// <summary>
    /// Data service class.
    /// </summary>
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Class name used in log messages.
        /// </summary>
        private readonly string _className = nameof(DataService);

        /// <summary>
        /// Id of the serial-number parameter of a node.
        /// </summary>
        public const string RF_ID_SERIAL_NUMBERTAG = "RF_ID_SERIAL_NUMBERTAG";

        #region Properties

        /// <summary>
        /// Collection of subsystem communication services.
        /// </summary>
        protected Dictionary<string, ICommService> _subSystemCommServices;

        /// <summary>
        /// Gets the communication service type.
        /// </summary>
        public CommType CommType => CommService.Controller.CommType;

        /// <summary>
        /// Gets the communication service.
        /// </summary>
        public ICommService CommService { get; private set; }

        /// <summary>
        /// Gets the metadata service.
        /// </summary>
        public IMetadataService MetadataService { get; private set; }

        /// <summary>
        /// Gets the unit of measurement service.
        /// </summary>
        public IUOMService UoMService { get; private set; }

        /// <summary>
        /// Gets the parameter properties.
        /// </summary>
        protected Dictionary<string, ParameterProperties> ParameterProperties { get; private set; }

        /// <summary>
        /// Gets the parameters cache.
        /// </summary>
        protected ParameterGroup ParametersCache { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the service has been initialized or not.
        /// </summary>
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public ReadOnlyParameterGroup Parameters { get; private set; }

        /// <summary>
        /// Gets the collection of rules.
        /// </summary>
        protected Dictionary<string, IRule> Rules { get; private set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="commService">Communication service.</param>
        /// <param name="metadataService">Metadata service.</param>
        /// <param name="unitGroup">Unit group.</param>
        public DataService(ICommService commService, IMetadataService metadataService, UnitGroup unitGroup)
        {
            // Builds its own UOMService from the metadata service and unit group. Every collection
            // starts empty, and IsInitialized stays false until Initialize runs.
            string methodName = nameof(DataService);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, null, null, null), LogLevel.Info);

            Rules = new Dictionary<string, IRule>();
            this.CommService = commService;
            this.MetadataService = metadataService;
            this.UoMService = new UOMService(metadataService, unitGroup);
            this.ParameterProperties = new Dictionary<string, ParameterProperties>();
            this.ParametersCache = new ParameterGroup();
            // Parameters is built over the ParametersCache instance created on the line above, so
            // callers get a read-only group type while this class keeps the writable
            // ParameterGroup.
            this.Parameters = new ReadOnlyParameterGroup(this.ParametersCache);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exit", _className, methodName, null, null, null), LogLevel.Info);
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="commService">Communication service.</param>
        /// <param name="metadataService">Metadata service.</param>
        /// <param name="unitGroup">Unit group.</param>
        /// <param name="uOMService">UoM Service</param>
        public DataService(ICommService commService, IMetadataService metadataService, UnitGroup unitGroup, UOMService uOMService)
        {
            // Same set-up as the constructor above, except that the caller supplies the UOMService
            // instance instead of having one built from metadataService and unitGroup.
            string methodName = nameof(DataService);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, null, null, null), LogLevel.Info);

            Rules = new Dictionary<string, IRule>();
            this.CommService = commService;
            this.MetadataService = metadataService;
            this.UoMService = uOMService;
            this.ParameterProperties = new Dictionary<string, ParameterProperties>();
            this.ParametersCache = new ParameterGroup();
            this.Parameters = new ReadOnlyParameterGroup(this.ParametersCache);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exit", _className, methodName, null, null, null), LogLevel.Info);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the service.
        /// </summary>
        /// <param name="subSystemCommServices">Collection of subsystem communication services.</param>
        public virtual void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            string methodName = nameof(Initialize);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(subSystemCommServices), Value = subSystemCommServices, Type = "Dictionary<string, ICommService>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, arguments, null, null), LogLevel.Info);
            }

            // Stored exactly as given, so it stays null when Initialize is called with no
            // argument, and a later call replaces the earlier collection.
            _subSystemCommServices = subSystemCommServices;
            // The connection is opened before IsInitialized is set, so if OpenConnection throws,
            // the flag keeps its previous value and the Exit message is not written.
            this.MetadataService.SystemMetadata.OpenConnection();
            // Ready once open: the monitors (DML, DTSF) take parameters only then; Teardown marks it uninitialized again.
            IsInitialized = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exit", _className, methodName, null, null, null), LogLevel.Info);
        }

        /// <summary>
        /// Returns, in input order, the ids that have properties and that no read rule blocks;
        /// duplicates in ids stay duplicated. Blocked ids are dropped without a cache update and
        /// without keeping the blocking rule id. Cancellation is checked before each id, so a
        /// cancelled token throws and no partial list is returned. Example: ids [A, B, C], where B
        /// has no properties and C is blocked, gives [A].
        /// </summary>
        private List<string> FilterReadBlockedParameters(List<string> ids, ReadWriteFlags flags, CancellationToken cancellationToken = default)
        {
            string methodName = nameof(FilterReadBlockedParameters);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(ids), Value = ids, Type = "List<string>" },
                    new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, arguments, null, null), LogLevel.Info);
            }

            List<string> parameters = new List<string>();

            foreach (string parameterID in ids)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Remove parameters that don't exist
                if (this.GetProperties(parameterID) != null)
                {
                    string blockedBy = string.Empty;

                    // The ref overload returns true when a rule blocks the read and puts the rule
                    // id in blockedBy; only the false case keeps the parameter.
                    if (CheckReadRules(parameterID, ref blockedBy) == false)
                    {
                        parameters.Add(parameterID);
                    }
                }
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Info,
                    "Exit",
                    _className,
                    methodName,
                    null,
                    new ReturnValue { Type = "List<string>", Value = parameters },
                    null),
                LogLevel.Info);

            return parameters;
        }

        /// <summary>
        /// This method evaluates transitory rule conditions that are checked along with system access permissions to decide parameter blocked status.
        /// </summary>
        /// <param name="paramID">ID of the parameter.</param>
        /// <returns><see cref="RuleEvaluationResult"/> describing the rule status and blocking rule.</returns>
        public virtual RuleEvaluationResult CheckReadRules(string paramID)
        {
            // When the ref overload reports a block, this first caches the parameter with a null
            // value and Timeout status. It then returns IsBlocking true with
            // BlockingRuleType.Required and the rule id. When no rule blocks, or when evaluation
            // or the cache update throws, the result is non-blocking and the exception is only
            // logged as a warning.
            string methodName = nameof(CheckReadRules);
            RuleEvaluationResult retrunRuleEvaluationResult;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(paramID), Value = paramID, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, arguments, null, null), LogLevel.Info);
            }

            try
            {
                string blockedBy = string.Empty;

                if (CheckReadRules(paramID, ref blockedBy))
                {
                    // A null value with Timeout status is also how both Read methods record ids
                    // that got no usable reply.
                    this.BuildAndUpdateCachedParameter(this.GetProperties(paramID), null, new ReadWriteStatus { Status = Status.Timeout }, true);
                    retrunRuleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Required,
                        BlockingRuleID = blockedBy
                    };

                    MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(
                            LogLevel.Info,
                            "Exit",
                            _className,
                            methodName,
                            null,
                            new ReturnValue { Type = nameof(RuleEvaluationResult), Value = retrunRuleEvaluationResult },
                            null),
                        LogLevel.Info);

                    return retrunRuleEvaluationResult;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Warning,
                        "Failed to evaluate read rules",
                        _className,
                        methodName,
                        null,
                        null,
                        ex),
                    LogLevel.Warning);
            }

            // Reached both when the rules let the read through and after a caught exception.
            retrunRuleEvaluationResult = new RuleEvaluationResult { IsBlocking = false };

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Info,
                    "Exit",
                    _className,
                    methodName,
                    null,
                    new ReturnValue { Type = nameof(RuleEvaluationResult), Value = retrunRuleEvaluationResult },
                    null),
                LogLevel.Info);

            return retrunRuleEvaluationResult;
        }

        /// <summary>
        /// Reads the parameters by the specified id.
        /// </summary>
        /// <param name="ids">ID's of the parameters.</param>
        /// <param name="failedParameters">IDs of the parameters that could not be read.</param>
        /// <param name="flags">Parameter read/write attributes.</param>
        /// <param name="updateCache">indicates to update the cache as well</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The parameters that were read successfully.</returns>
        public virtual IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default)
        {
            // Returns only parameters whose read status is Ok, and every other requested id ends
            // up in failedParameters. That list is replaced by a new one on each call, so nothing
            // from the caller's earlier list is kept.
            string methodName = nameof(Read);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(ids), Value = ids, Type = "List<string>" },
                    new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, arguments, null, null), LogLevel.Info);
            }

            IParameterGroup parameters = new ParameterGroup();

            try
            {
                // Assigned first inside the try block, so if a later step throws, the caller still
                // holds the ids collected up to that point, and the catch logs them before
                // rethrowing.
                failedParameters = new List<string>();

                // Blocked and unknown ids are removed here, so they reach failedParameters only
                // through the count check further down.
                List<string> readParameters = this.FilterReadBlockedParameters(ids, flags, cancellationToken);

                // One batch request for all remaining ids. The reply may hold fewer values than
                // were asked for, and its order sets the order of the result group.
                List<ParameterValue> parameterValues = this.CommService.Read(readParameters);

                foreach (ParameterValue parameterValue in parameterValues)
                {
                    // This overload receives the caller's updateCache flag. A null result or a
                    // non-Ok ReadStatus counts as a failed read.
                    var parameter = BuildAndUpdateCachedParameter(GetProperties(parameterValue.Id), parameterValue, updateCache);

                    if (parameter != null && parameter.ReadStatus.Status == Status.Ok)
                    {
                        parameters.Add(parameter);
                    }
                    else
                    {
                        failedParameters.Add(parameterValue.Id);
                    }

                    // Cancellation is checked after each value is cached, so values handled before
                    // the cancel stay in the cache even though the method throws.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                // Compares against the original ids, not the filtered list, so this pass runs
                // whenever anything was filtered out or left unanswered. Example: ids [A, B, C]
                // with C blocked, and a reply that is Ok for A and non-Ok for B. Then 2 < 3, so B
                // is added to failedParameters a second time, and B and C are cached as Timeout.
                // If the reply count reaches ids.Count, this pass is skipped.
                if (parameterValues.Count < ids.Count)
                {
                    foreach (var id in ids)
                    {
                        // A linear search of the result group for each id, so this pass costs the
                        // number of ids times the number of results.
                        if (parameters.Any(p => p.Properties.Id == id) == false)
                        {
                            failedParameters.Add(id);

                            ReadWriteStatus readWriteStatus = new ReadWriteStatus { Status = Status.Timeout };

                            // Passes true as the last argument, as the other timeout paths do, so
                            // the id is recorded as timed out.
                            var notGrouped = BuildAndUpdateCachedParameter(GetProperties(id), null, readWriteStatus, true);

                            MsgLogger.Instance.WriteLine(
                                Conversions.BuildLogMsg(
                                    LogLevel.Warning,
                                    string.Format("DataService.Read( Time out for parameter '{0}' )", id),
                                    _className,
                                    methodName,
                                    null,
                                    new ReturnValue { Value = notGrouped, Type = nameof(IParameter) },
                                    null),
                                LogLevel.Warning);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Warning,
                        "Exit",
                        _className,
                        methodName,
                        null,
                        new ReturnValue { Value = failedParameters, Type = "List<string>" },
                        ex),
                    LogLevel.Warning);
                // Rethrown after logging, so cancellation and communication errors reach the
                // caller, and the parameters read so far are not returned.
                throw;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Info,
                    "Exit",
                    _className,
                    methodName,
                    null,
                    new ReturnValue { Value = parameters, Type = nameof(IParameterGroup) },
                    null),
                LogLevel.Info);

            return parameters;
        }

        /// <summary>
        /// Reads the parameters by the specified id.
        /// </summary>
        /// <param name="ids">ID's of the parameters.</param>
        /// <param name="flags">Parameter read/write attributes.</param>
        /// <param name="updateCache">indicates to update the cache as well</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The parameters with their read status.</returns>
        public virtual IParameterGroup Read(List<string> ids, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default)
        {
            // Unlike the overload above, the result holds every id sent to the device, each with a
            // status: Ok when the reply has a value with that id, Timeout otherwise. Callers
            // therefore inspect each parameter's status instead of a failed list.
            string methodName = nameof(Read);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(ids), Value = ids, Type = "List<string>" },
                    new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Enter", _className, methodName, arguments, null, null), LogLevel.Info);
            }

            IParameterGroup parameters = new ParameterGroup();

            try
            {
                // This filter overload also receives the result group, and only the ids it returns
                // are sent to the communication service below.
                List<string> updateResult = this.FilterReadBlockedParameters(ids, flags, parameters, cancellationToken);

                // An empty filter result skips the communication call, and the group is returned
                // as the filter left it.
                if (updateResult.Count > 0)
                {
                    List<ParameterValue> readValues = this.CommService.Read(updateResult);

                    foreach (var id in updateResult)
                    {
                        // Results follow the order of updateResult, not the order of the reply.
                        // Find takes the first value with a matching id, so a later duplicate in
                        // the reply is ignored.
                        var item = readValues.Find(x => x.Id == id);
                        // The status depends only on whether a value came back for the id: no
                        // match gives Timeout, a match gives Ok.
                        var readStatus = item == null ? new ReadWriteStatus { Status = Status.Timeout } : new ReadWriteStatus { Status = Status.Ok };
                        parameters.Add(BuildAndUpdateCachedParameter(GetProperties(id), item, readStatus, true));
                        // Checked after the add, so the parameter just handled is already cached
                        // and in the group when the token throws.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged without any partial result and rethrown, so the caller gets no group when
                // the read fails or is cancelled.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Warning,
                        "Exit",
                        _className,
                        methodName,
                        null,
                        null,
                        ex),
                    LogLevel.Warning);
                throw;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Info,
                    "Exit",
                    _className,
                    methodName,
                    null,
                    new ReturnValue { Value = parameters, Type = nameof(IParameterGroup) },
                    null),
                LogLevel.Info);

            return parameters;
        }

        #endregion
    }
}
