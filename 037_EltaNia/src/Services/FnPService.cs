/*
 * Builds a tree of feature and parameter elements from the FnP metadata and the device values read
 * for it, tracks the values a user edits, and writes those edits back. BuildTree has to run first:
 * it loads the metadata into _fnpMetadata, reads the listed parameters into availableElements,
 * builds elements recursively, merges root entries that share a parameter ID, sorts them and adds
 * them to FeaturesAndParameters. Each element's ValueValidating handler validates the entered
 * text, converts it to a typed value and records it in Adjustments, keyed by parameter ID.
 * WriteAdjustments sends Adjustments in one write, reports failures, prompts a key cycle, then
 * drops applied entries, refreshes their elements and fills PostWriteResults with values that read
 * back differently. Tooltips for locked or rejected elements come from translation keys through a
 * fixed chain of checks in GetTooltip.
 */
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.FNP;
using EltaNia.Models.Metadata;
using Applications.Core;
using BaseServices.Models;
using CommServices.Services.Comms;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Models;
using MetadataServices.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BaseServices.Services;
using MetadataServices.Metadata;

namespace EltaNia.Services
{
    /// <summary>
    /// Implements the Feature and parameter Service functionality
    /// </summary>
    public class FnPService : FeatureService, IFnPService
    {
        #region Variables
    
        /// <summary>
        /// Service Name
        /// </summary>
        private string ServiceName { set; get; }

        /// <summary>
        /// Read FnP
        /// </summary>
        private IFnPTree featuresAndParameters;

        /// <summary>
        /// Adjustments
        /// </summary>
        protected Dictionary<string, object> Adjustments
        {
            get
            {
                return this.adjustments;
            }
            set
            {
                // Replacement goes through the inherited SetPropertyValue with the backing field
                // passed by reference, while the constructor and Shutdown work on the backing
                // field directly and so do not go through this setter.
                this.SetPropertyValue(ref this.adjustments, value);
            }
        }

        /// <summary>
        /// FnPMetadata
        /// </summary>
        protected FnPMetadata _fnpMetadata;

        /// <summary>
        /// Backing store for Adjustments: keys are parameter IDs (DIDs) and values are the
        /// converted values produced by GetValueToSet, for example a double for numeric types or
        /// the integer key for enums. HandleValueChange adds, replaces and removes entries,
        /// WriteAdjustments sends the whole dictionary in one call, UpdateFnPElementsPostWrite
        /// removes the applied keys, and ReReadCommand and Shutdown clear it.
        /// </summary>
        private Dictionary<string, object> adjustments;

        /// <summary>
        /// String Validation Regex e.g.[^a-zA-Z0-9\_/s] (Include Space and Underscore)
        /// </summary>
        protected readonly string ValidationRegxForStringDataType;

        /// <summary>
        /// Numeric Validation Regex
        /// </summary>
        protected readonly string ValidationRegxForNumericDataType;

        /// <summary>
        /// Store available elements
        /// </summary>
        private IParameterGroup availableElements;

        /// <summary>
        /// Store post write results
        /// </summary>
        private readonly List<PostWriteResult> postWriteResults;

        #endregion

        #region Properties

        /// <summary>
        /// Read FnP Tree
        /// </summary>
        public IFnPTree FeaturesAndParameters
        {
            get
            {
                return this.featuresAndParameters;
            }
            set
            {
                // BuildTree replaces the tree through this setter, and FindFnPElement reads the
                // backing field, so both work on the same instance once the setter has run.
                this.SetPropertyValue(ref this.featuresAndParameters, value);
            }
        }

        /// <summary>
        /// Store post write results
        /// </summary>
        public List<PostWriteResult> PostWriteResults
        {
            get
            {
                // There is no setter; the list created in the constructor is the only instance,
                // and UpdatePostWriteDifferences clears and refills it after each write.
                return this.postWriteResults;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constuctor
        /// </summary>
        public FnPService(BaseServices.Services.IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(dataService, metadataService)
        {
            // Assigned to the backing field rather than through the Adjustments property, so
            // construction does not call SetPropertyValue before the base class state is in use.
            adjustments = new Dictionary<string, object>();
            // These two patterns are handed to each element by CreateFnPElement: elements whose
            // parameter is STRING get the string pattern and every other data type gets the
            // numeric one.
            ValidationRegxForStringDataType = KeyConstants.ValidationRegxForStringDataTypeConstant;
            ValidationRegxForNumericDataType = KeyConstants.ValidationRegxForNumericDataTypeConstant;
            postWriteResults = new List<PostWriteResult>();
            ServiceName = EltaNiaConstants.FnPServiceName;
            // _featureType selects which FnPMetadata BuildTree asks the system metadata for;
            // derived services can change it before BuildTree runs.
            _featureType = EltaNiaConstants.DefaultFeatureType;
            // Starts with an empty tree so FeaturesAndParameters and FindFnPElement can be used
            // before BuildTree; BuildTree replaces this instance on every call.
            FeaturesAndParameters = new FnPTree();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads FnPTree
        /// </summary>
        /// <returns></returns>
        public IFnPTree BuildTree()
        {
            // methodName feeds every log line of the method; most methods below follow the same
            // pattern of an entry log built only when DEBUG logging is enabled and an exit log
            // written without that check.
            string methodName = "BuildTree";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
            }

            // The tree is replaced with a new empty instance through TryInvokeActiveDispatcher,
            // the same wrapper used for each Add below, so repeated calls discard earlier elements
            // instead of appending to them.
            TryInvokeActiveDispatcher(() => { FeaturesAndParameters = new FnPTree(); });

            // Get FnP Metadata
            _fnpMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<FnPMetadata>(_featureType);

            // Check for FnPMetadata
            if (_fnpMetadata == null || _fnpMetadata.Elements.Count == 0)
            {
                // Missing metadata, or metadata with no elements, stops the build with error
                // 201420802 after logging; the request to replace the tree with an empty one has
                // already been issued above, so no elements from an earlier build are added back.
                DiagnosticException exception = new DiagnosticException
                {
                    ErrorCode = 201420802,
                    ErrorDesc = EltaNiaConstants.ErrorFnPMatadataNotFound
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, exception), LogLevel.ERROR);
                throw exception;
            }

            //Read all available parameter list using FnP metadata
            availableElements = ApplyProductSpecificFilters(GetAvailableElements());

            //Buld FnPTree
            var fnpTree = BuildFnPTree(availableElements);

            //Merge duplicate buckets and sort the FnP Elements
            fnpTree = UpdateFnPTreeForDuplicateBuckets(fnpTree);
            // Duplicates are merged before sorting so each root parameter ID appears once in the
            // list being ordered; SortFnPElements returns a new list and leaves fnpTree itself in
            // merge order.
            var elements = SortFnPElements(fnpTree);

            //Loop through all rootelements and Add tree element to IFnPTree
            foreach (var element in elements)
            {
                // Only the direct children of each root are sorted by display name; deeper levels
                // keep the order in which the metadata listed them or in which duplicate buckets
                // merged them.
                SortChildElements(element);
                // Each root is added through the dispatcher wrapper one by one, after its children
                // have been sorted, so the tree receives elements in their final order.
                TryInvokeActiveDispatcher(() => { FeaturesAndParameters.Add(element); });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPTree).Name, Value = FeaturesAndParameters }), LogLevel.DEBUG);
            // The returned tree is the same instance now held by FeaturesAndParameters, not a
            // copy.
            return FeaturesAndParameters;
        }

        /// <summary>
        /// Method to update post write results
        /// </summary>
        /// <param name="failedParams">List of failed parameters</param>
        public void UpdatePostWriteDifferences(List<string> failedParams)
        {
            string methodName = "UpdatePostWriteDifferences";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
            }

            // The results list is emptied before any check, so results from an earlier write do
            // not linger even when Adjustments is null, failedParams is null or the loop throws.
            PostWriteResults.Clear();

            // Any exception inside the loop is logged and swallowed, leaving PostWriteResults with
            // whatever entries were added before the failure.
            try
            {
                // Only DIDs that are not in failedParams are compared with their read-back value;
                // when failedParams is null the inner check is false for every DID, so the list
                // stays empty.
                if (Adjustments != null)
                {
                    //for each the written parameters we should display the post write differences
                    foreach (string did in Adjustments.Keys)
                    {
                        //Check whether the current Did is failed or not
                        if (failedParams != null && !failedParams.Contains(did))
                        {
                            //Get the corresponding paramter for the DID
                            var parameter = availableElements.OfType<IParameter>().FirstOrDefault(e => e.ID == did);

                            //Prepare a list of translation Ids that should not be localized
                            List<string> nonConvertibleList = new List<string>() { EltaNiaConstants.SerialNumberLocalizationID, 
                                                                                  EltaNiaConstants.ClerCodeLocalizationID ,
                                                                                  EltaNiaConstants.CylinderPassCodeLocalizationID,
                                                                                  EltaNiaConstants.FleetIdLocalizationID,
                                                                                  EltaNiaConstants.LocationIdLocalizationID,
                                                                                  EltaNiaConstants.SourceIdLocalizationID,
                                                                                  EltaNiaConstants.SourceIdLocalizationID,
                                                                                  EltaNiaConstants.SourceLocationLocalizationID,
                                                                                  EltaNiaConstants.AssetLocationTimeLocalizationID
                                                                        };

                            // The parameter is looked up in availableElements from the last
                            // BuildTree; a DID with no IParameter there is skipped.
                            // nonConvertibleList holds unit translation IDs whose values are never
                            // reported for the numeric and string types below.
                            if (parameter != null)
                            {
                                //Get the adjustment value for the current parameter
                                var writeValue = Adjustments[did];

                                //Get the Unit Translation Id of the parameter
                                var unitTransaltionId = parameter.Properties.UnitFamily ?? string.Empty;

                                //Convert the written value to the base unit
                                object unitConverted = null;
                                // The written value is converted to base units so it can be
                                // compared with the raw value read back from the parameter;
                                // UnitFamily is passed as the unit translation ID, or an empty
                                // string when it is null.
                                _dataService.UoMService.ConvertToBase(writeValue, parameter.Properties.UnitMnemonic, unitTransaltionId, out unitConverted);

                                // Only the listed types are compared; any other data type, such as
                                // FLOAT32 or CHAR, never produces a post write result.
                                switch (parameter.DataType)
                                {
                                    case ValueDataType.STRING:
                                    case ValueDataType.INT8:
                                    case ValueDataType.INT16:
                                    case ValueDataType.INT32:
                                    case ValueDataType.INT64:
                                    case ValueDataType.UINT8:
                                    case ValueDataType.UINT16:
                                    case ValueDataType.UINT32:
                                    case ValueDataType.UINT64:
                                    case ValueDataType.FLOAT64:
                                        // A row is added when the raw value read back, taken as a
                                        // string, differs from the string form of the base-unit
                                        // value, unless the unit family is in nonConvertibleList.
                                        // For example, if the converted value prints as "5" and
                                        // the raw value reads back as "4", a row shows the written
                                        // value with the displayed read value and unit; a
                                        // read-back "5" adds nothing.
                                        if (!nonConvertibleList.Contains(unitTransaltionId) && (parameter.RawValueAs<string>() != unitConverted.ToString()))
                                        {
                                            PostWriteResults.Add(new PostWriteResult() { Name = parameter.DisplayName, WriteValue = writeValue, ReadValue = parameter.DisplayValue, Unit = parameter.DisplayUnit });
                                        }
                                        break;
                                    case ValueDataType.ENUM:
                                        if (parameter.RawValueAs<string>() != writeValue.ToString())
                                        {
                                            // Enum adjustments hold the enumeration key chosen in
                                            // GetValueToSet, so the key itself is compared with
                                            // the raw value, and on a mismatch it is turned back
                                            // into its display text through PossibleEnumerations
                                            // for the WriteValue column.
                                            PostWriteResults.Add(new PostWriteResult() { Name = parameter.DisplayName, WriteValue = parameter.PossibleEnumerations[(int)writeValue] ?? string.Empty, ReadValue = parameter.DisplayValue, Unit = parameter.DisplayUnit });
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                // Logged at ERROR and not rethrown; callers of this method see no failure apart
                // from a shorter PostWriteResults list.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, excp), LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Get all available parameter list from EC/Memory mapI
        /// </summary>
        /// <returns></returns>
        private IParameterGroup GetAvailableElements()
        {
            string methodName = "GetAvailableElements";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
            }

            try
            {
                // Reads every parameter listed in the FnP metadata in one call with
                // ReadWriteFlags.ForceEcmRead; the returned group is the input for BuildFnPTree
                // and is kept for UpdatePostWriteDifferences and ReReadCommand.
                IParameterGroup availableElements = _dataService.Read(_fnpMetadata.Parameters, ReadWriteFlags.ForceEcmRead);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(IParameterGroup).Name, Value = availableElements }), LogLevel.DEBUG);
                return availableElements;
            }
            catch (System.Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, exception), LogLevel.ERROR);

                // Any read failure is logged and replaced by a DiagnosticException with code
                // 201420801 and the same description as the missing-metadata case in BuildTree, so
                // the original exception appears only in the log.
                throw new DiagnosticException
                {
                    ErrorCode = 201420801,
                    ErrorDesc = EltaNiaConstants.ErrorFnPMatadataNotFound
                };
            }
        }

        /// <summary>
        /// Builds the FnPTree structure
        /// </summary>
        /// <param name="parameterGroup"></param>
        /// <returns></returns>
        private IFnPTree BuildFnPTree(IParameterGroup parameterGroup)
        {
            string methodName = "BuildFnPTree";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="parameterGroup",
                        Value = parameterGroup,
                        Type =typeof(IParameterGroup).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Each top-level metadata element is built recursively with an empty path, which makes
            // it a root; an element whose parameter is absent from the group comes back null and
            // is dropped together with its whole subtree.
            var tree = new FnPTree();
            foreach (FnPElementMetadata element in _fnpMetadata.Elements)
            {
                var fnpElement = BuildTree(element, parameterGroup, "");
                if (fnpElement != null)
                {
                    tree.Add(fnpElement);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(IFnPTree).Name, Value = tree }), LogLevel.DEBUG);
            return tree;
        }

        /// <summary>
        /// Method to Sort Fnp tree for parameter groups
        /// </summary>
        /// <param name="fnpTree"></param>
        /// <returns></returns>
        private IList<IFnPElement> SortFnPElements(IFnPTree fnpTree)
        {
            string methodName = "SortFnPElements";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="fnpTree",
                        Value = fnpTree,
                        Type =typeof(IFnPTree).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Key 0 for the parameter whose ID equals KeyConstants.FeatureNameParameter puts it
            // before every other root (key 1), and ties are then ordered by display name. OrderBy
            // is stable, so roots with equal display names keep their merged order. Every root
            // needs a non-null Parameter here.
            var sortedFnpTree = fnpTree.OrderBy(e => (e.Parameter.Properties.Id == KeyConstants.FeatureNameParameter) ? 0 : 1).ThenBy(e => e.Parameter.DisplayName).ToList<IFnPElement>();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(IList<IFnPElement>).Name, Value = sortedFnpTree }), LogLevel.DEBUG);
            return sortedFnpTree;
        }

        /// <summary>
        /// Sorting the child fnp details
        /// </summary>
        /// <param name="fnPElement"></param>
        private void SortChildElements(IFnPElement fnPElement)
        {
            string methodName = "SortChildElements";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="fnPElement",
                        Value = fnPElement,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            if (fnPElement.ChildElements != null)
            {
                // The child list is replaced by a new sorted List rather than sorted in place, so
                // a reference held to the old list keeps the old order.
                fnPElement.ChildElements = fnPElement.ChildElements.OrderBy(e => e.Parameter.DisplayName).ToList();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Writes the adjusted values to ECM
        /// </summary>
        /// <returns></returns>
        public virtual async Task<FnPWriteAdjustmentResult> WriteAdjustments(bool resetFailedItems)
        {
            string methodName = "WriteAdjustments";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="resetFailedItems",
                        Value = resetFailedItems,
                        Type =typeof(bool).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // FailedParameters is created before the try so the caller gets an empty dictionary
            // rather than null on every path, including the exception paths and the early
            // precondition failure.
            var result = new FnPWriteAdjustmentResult();
            result.FailedParameters = new Dictionary<string, object>();

            try
            {
                // CheckWritePreconditions has to report INFO_0_OPERATIONSUCCEEDED before anything
                // is written; for any other code the write is skipped, and only
                // INFO_PASSWORD_REQUIRED_TO_WRITE maps to PasswordRequired while every other code
                // maps to AllFailed.
                var err = _dataService.CheckWritePreconditions();
                if (err == Common.ErrorCodes.INFO_0_OPERATIONSUCCEEDED)
                {
                    List<string> failedparams;
                    //Write the adjustment 
                    const ReadWriteFlags restoreReadWriteFlag = ReadWriteFlags.ResilientWrite;
                    // All pending adjustments go out in a single Write call with ResilientWrite;
                    // the returned list holds the IDs that failed, and its length drives the
                    // status chosen below.
                    failedparams = _dataService.Write(Adjustments, restoreReadWriteFlag);

                    if (failedparams != null && failedparams.Count > 0)
                    {
                        foreach (var paramId in failedparams)
                        {
                            // Each failed ID becomes a translated parameter name in
                            // FailedParameters. IDs without parameter properties are left out, and
                            // an ID whose translated name is already a key is skipped, so the
                            // dictionary can hold fewer entries than failedparams.
                            var paramProperties = _metadataService.SystemMetadata.GetParameterProperties<ParameterProperties>(paramId);
                            if (paramProperties != null)
                            {
                                string paramName = _metadataService.TranslationMetadata.Get(paramProperties.NameMnemonic);
                                // The indexer is used, so every failed ID is expected to be a key
                                // of Adjustments; a null adjusted value is reported as an empty
                                // string.
                                var adjustedValue = Adjustments[paramId] ?? string.Empty;
                                if (!result.FailedParameters.ContainsKey(paramName))
                                {
                                    //if parameter is enum, pass corresponding enum value instead of number
                                    if (paramProperties.DataType == ValueDataType.ENUM)
                                    {
                                        // Enum adjustments hold the enumeration key, so
                                        // GetEnumValue turns, for example, a stored 2 into the
                                        // translated name of enumeration key 2 before it is shown
                                        // as the failed value.
                                        var val = GetEnumValue(adjustedValue.ToString(), paramProperties);
                                        result.FailedParameters.Add(paramName, val);
                                    }
                                    else
                                    {
                                        result.FailedParameters.Add(paramName, adjustedValue);
                                    }
                                }
                            }
                        }
                    }

                    //Determine the result
                    if (failedparams != null && failedparams.Count == 0)
                    {
                        //Success case
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, MethodInfo.Instance, ServiceName, methodName, null, null), LogLevel.WARN);
                        // Status is decided by counts: no failures is Success, as many failures as
                        // adjustments is AllFailed, anything else is PartialFailed. With 3
                        // adjustments, 0 failed gives Success, 3 gives AllFailed and 1 gives
                        // PartialFailed; a null list from Write falls through to PartialFailed.
                        result.Status = WriteAdjustmentStatus.Success;
                    }
                    else if (failedparams != null && failedparams.Count == Adjustments.Count)
                    {
                        //Entire write failed
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, MethodInfo.Instance, ServiceName, methodName, null, null), LogLevel.WARN);
                        result.Status = WriteAdjustmentStatus.AllFailed;
                    }
                    else
                    {
                        //Part of the write failed
                        result.Status = WriteAdjustmentStatus.PartialFailed;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, MethodInfo.Instance, ServiceName, methodName, null, null), LogLevel.WARN);
                    }

                    // The key cycle is prompted when at least one value was written, so the
                    // controller takes it up. A failure in the prompt is recorded in
                    // IsKeyCycleOperationFailed and does not change the write status.
                    if (result.Status != WriteAdjustmentStatus.AllFailed)
                    {
                        try
                        {
                            // The comm service comes from casting the data service to the concrete
                            // DataService; if that cast yields null, the resulting exception is
                            // caught below in the same way as a failure inside the key cycle
                            // dialog.
                            await BaseServices.Services.DialogService.KeyCycleService.Instance.ShowKeyCycle(
                                 (_dataService as DataService).CommService
                                 , 30 /*Set it to 30 seconds to avoid iSimulate timeout*/
                                 , _dataService.GetKeyCycleTimeParameterDIDs()
                                 );
                        }
                        catch (Exception ex)
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, ex), LogLevel.ERROR);
                            result.IsKeyCycleOperationFailed = true;
                        }
                    }

                    //Update the FnP Tree
                    UpdateFnPElementsPostWrite(failedparams, resetFailedItems);
                    // The local list is released only after UpdateFnPElementsPostWrite, called
                    // just above and after the key cycle prompt even when every write failed, has
                    // used it to decide which Adjustments entries to drop and to fill
                    // PostWriteResults.
                    failedparams = null;
                }
                else
                {
                    // Reached without any write; Adjustments, the tree and PostWriteResults are
                    // left as they were, so the same edits can be written again later.
                    result.Status = err == Common.ErrorCodes.INFO_PASSWORD_REQUIRED_TO_WRITE ? WriteAdjustmentStatus.PasswordRequired : WriteAdjustmentStatus.AllFailed;
                }
            }
            catch (DiagnosticException exp)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, exp), LogLevel.ERROR);
                // A DiagnosticException with ErrorCode 17 becomes ServiceNotSupportedAllFailed;
                // with any other code the status keeps the value it had when the exception was
                // thrown, and the elements are not refreshed.
                if (exp.ErrorCode == 17)
                {
                    result.Status = WriteAdjustmentStatus.ServiceNotSupportedAllFailed;
                }
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, exp), LogLevel.ERROR);
                // A general exception only turns Success into AllFailed; a status already set to
                // PartialFailed or AllFailed before the exception is kept as it is.
                if (result != null && result.Status == WriteAdjustmentStatus.Success)
                {
                    result.Status = WriteAdjustmentStatus.AllFailed;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPWriteAdjustmentResult).Name, Value = result }), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Retrieves Fnp feature or Paramter using did from fnp metadata
        /// </summary>
        /// <param name="did"></param>
        /// <returns></returns>
        protected FnPElementMetadata GetFnPElementMetadata(string did)
        {
            string methodName = "GetFnPElementMetadata";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="did",
                        Value = did,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Depth-first search over the metadata rather than the built tree, so DIDs whose
            // element was dropped are still found. Roots are checked in order and each root's
            // subtree is searched before the next root, so the first bucket containing a DID wins.
            // Returns null when nothing matches; _fnpMetadata must already be loaded by BuildTree.
            FnPElementMetadata returnValue = null;

            foreach (FnPElementMetadata fnpElement in _fnpMetadata.Elements)
            {
                if (fnpElement.DID == did)
                {
                    returnValue = fnpElement;
                    break;
                }
                else if (fnpElement.ChildElements != null && fnpElement.ChildElements.Count > 0)
                {
                    // The overload below searches only the children of fnpElement, which is why
                    // the element itself was compared first in the branch above.
                    returnValue = GetFnPElementMetadata(fnpElement, did);
                    if (returnValue != null)
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElementMetadata).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }


        /// <summary>
        /// Retrieves Fnp feature or Paramter using did from the child element
        /// </summary>
        /// <param name="fnpItemArg"></param>
        /// <param name="FnPItemdid"></param>
        /// <returns></returns>
        protected FnPElementMetadata GetFnPElementMetadata(FnPElementMetadata fnpItemArg, string FnPItemdid)
        {
            string methodName = "GetFnPElementMetadata";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="fnpItemArg",
                        Value = fnpItemArg,
                        Type =typeof(FnPElementMetadata).Name
                    },
                    new Argument
                    {
                        Name="FnPItemdid",
                        Value = FnPItemdid,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            FnPElementMetadata returnValue = null;
            // Searches only below fnpItemArg, whose ChildElements must be non-null; both callers
            // check that before calling. The first match in depth-first order is returned.
            foreach (FnPElementMetadata fnpItem in fnpItemArg.ChildElements)
            {
                if (fnpItem.DID == FnPItemdid)
                {
                    returnValue = fnpItem;
                    break;
                }
                else if (fnpItem.ChildElements != null && fnpItem.ChildElements.Count > 0)
                {
                    returnValue = GetFnPElementMetadata(fnpItem, FnPItemdid);
                    if (returnValue != null)
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElementMetadata).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Validate Rules for the supplied values
        /// To be overridden for the product specific rules 
        /// </summary>
        /// <param name="fnpItem"></param>
        /// <param name="proposedValue"></param>
        /// <returns></returns>
        protected virtual RuleEvaluationResult ValidateLimitRules(IFnPElement fnpItem, string proposedValue)
        {
            string methodName = "ValidateLimitRules";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="fnpItem",
                        Value = fnpItem,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="proposedValue",
                        Value = proposedValue,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            RuleEvaluationResult returnValue = new RuleEvaluationResult();
            try
            {
                // Text that does not parse counts as 0, and so do missing or unparsable limits,
                // using the current culture. For example, "150" with MinLimit "0" and MaxLimit
                // "100" is blocking, "abc" parses to 0 and passes that range, and an empty
                // MaxLimit gives max 0 so any positive value blocks.
                var dblValue = 0.0;
                Double.TryParse(proposedValue, out dblValue);
                double min;
                double max;
                double.TryParse(fnpItem.Parameter.MinLimit, out min);
                double.TryParse(fnpItem.Parameter.MaxLimit, out max);

                if (dblValue < min || dblValue > max)
                {
                    // LIMITRULE is matched by CheckForLimitToolTip, but BuildLimitRuleToolTip has
                    // no branch for it, so the tooltip text built for this result is empty.
                    returnValue.IsBlocking = true;
                    returnValue.BlockingRuleType = BlockingRuleType.LIMITRULE;
                }
                else
                {
                    returnValue.IsBlocking = false;
                }
            }
            catch (Exception excp)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, excp), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(RuleEvaluationResult).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Validate Rules for the supplied values
        /// To be overridden for the product specific rules 
        /// </summary>
        /// <param name="fnpItem"></param>
        /// <param name="proposedValue"></param>
        /// <returns></returns>
        protected virtual RuleEvaluationResult ValidateAllowedStringLength(IFnPElement fnpItem, string proposedValue)
        {
            string methodName = "ValidateAllowedStringLength";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="fnpItem",
                        Value = fnpItem,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="proposedValue",
                        Value = proposedValue,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            RuleEvaluationResult returnValue = new RuleEvaluationResult();
            try
            {
                // Note: Here in string type bit length will always be multiple of 8, so we are considering it as bytes
                if (proposedValue.Length > fnpItem.Parameter.Properties.BitLength / 8)
                {
                    returnValue.IsBlocking = true;
                    // ALLOWEDSTRINGLENGTHRULE is a different value from STRINGLENGTHRULE, which is
                    // the type the tooltip checks below look for.
                    returnValue.BlockingRuleType = BlockingRuleType.ALLOWEDSTRINGLENGTHRULE;
                }
            }
            catch (Exception excp)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, excp), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(RuleEvaluationResult).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Recursively searches for the metadata object which has the DID same as the para meter passed in and refreshes the Fnp item in the tree
        /// </summary>
        /// <param name="elementMetadata"></param>
        protected virtual void RefreshFnPItem(FnPElementMetadata elementMetadata)
        {
            string methodName = "RefreshFnPItem";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="elementMetadata",
                        Value = elementMetadata,
                        Type =typeof(FnPElementMetadata).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            if (elementMetadata != null)
            {
                // The element is looked up by DID through FeaturesAndParameters.Get; when it
                // returns null, nothing below is refreshed, including the children listed in the
                // metadata.
                var fnPElement = FeaturesAndParameters.Get(elementMetadata.DID);

                if (fnPElement != null)
                {
                    // UpdateReadWriteStatus may read the parameter again and resets the element's
                    // lock state, visibility and tooltip.
                    UpdateReadWriteStatus((FnPElement)fnPElement);

                    //Handle Psed parameter case
                    if (elementMetadata.DID.StartsWith(KeyConstants.PseudoAbstractParameterPrefix))
                    {
                        // DIDs starting with KeyConstants.PseudoAbstractParameterPrefix get an
                        // extra read with CheckLimits after the status update.
                        _dataService.Read(elementMetadata.DID, ReadWriteFlags.CheckLimits);
                    }

                    //Handle nested fnpItems
                    if (elementMetadata.ChildElements != null && elementMetadata.ChildElements.Count > 0)
                    {
                        foreach (FnPElementMetadata childFnpItem in elementMetadata.ChildElements)
                        {
                            // Recursion follows the metadata children, not the built element's
                            // ChildElements, so metadata children that were never built are looked
                            // up and skipped.
                            RefreshFnPItem(childFnpItem);
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Gets the tooltip based on the passed in data
        /// </summary>
        /// <param name="element"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected virtual string GetTooltip(IFnPElement element, RuleEvaluationResult result)
        {
            string methodName = "GetTooltip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="result",
                        Value = result,
                        Type =typeof(RuleEvaluationResult).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            var returnValue = "";
            try
            {

                // The checks run in a fixed order and the first one that produces text wins:
                // predefined texts for non-adjustable elements and translated rule IDs, then limit
                // rules, then string length. An empty string is returned when none applies or when
                // a check throws.
                if (CheckForPredefinedTooltips(element, result, out returnValue))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue }), LogLevel.DEBUG);
                    return returnValue;
                }

                if (CheckForLimitToolTip(element, result, out returnValue))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue }), LogLevel.DEBUG);
                    return returnValue;
                }

                if (CheckForStringLengthLimitToolTip(element, result, out returnValue))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue }), LogLevel.DEBUG);
                    return returnValue;
                }
            }
            catch (Exception excp)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, excp), LogLevel.ERROR);
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Builds Fnp Tree and gets the parameter value from the input Parameter Group
        /// </summary>
        /// <param name="elementMetadata"></param>
        /// <param name="parameters"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        protected IFnPElement BuildTree(FnPElementMetadata elementMetadata, IParameterGroup parameters, string fullPath)
        {
            string methodName = "BuildTree";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="elementMetadata",
                        Value = elementMetadata,
                        Type =typeof(FnPElementMetadata).Name
                    },
                    new Argument
                    {
                        Name="parameters",
                        Value = parameters,
                        Type =typeof(IParameterGroup).Name
                    },
                    new Argument
                    {
                        Name="fullPath",
                        Value = fullPath,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Returns null when the metadata or the group is null or the DID is not in the group;
            // BuildFnPTree and BuildChildElements drop null results, so such entries disappear
            // along with their subtree.
            if (elementMetadata != null && parameters != null)
            {
                //Get parameter
                IParameter parameter = parameters.Find(elementMetadata.DID);

                if (parameter != null)
                {
                    //Build element
                    FnPElement element = CreateFnPElement(elementMetadata, parameter);

                    //if it is mini security parameter then check if it can be expanded
                    if (element.IsVisible && element.IsFeature && element.Parameter.DataType == ValueDataType.ENUM)
                    {
                        // A visible enum feature whose displayed value equals the translated
                        // unprotected or unprogrammed mini-security state cannot be expanded, and
                        // BuildChildElements then hides its children. RefreshFnPItem(FnPElement)
                        // repeats the same check after edits.
                        if (element.Parameter.DisplayValue == _metadataService.TranslationMetadata.Get(KeyConstants.MiniSecurityStateUnprotectedTranslationKey) ||
                            element.Parameter.DisplayValue == _metadataService.TranslationMetadata.Get(KeyConstants.MiniSecurityStateUnprogrammedTranslationKey))
                        {
                            element.CanExpand = false;
                        }
                    }

                    //update the element full path using fnp metadata
                    UpdateFullPath(element, fullPath);

                    // UpdateReadWriteStatus runs before the children are built and may read the
                    // parameter again, so the FAILED check below uses the status as it stands
                    // after that read.
                    UpdateReadWriteStatus(element);

                    // Children are built only when the parameter read did not fail, so an element
                    // whose read failed appears without ChildElements.
                    if (element.Parameter.ReadStatus.Status != Common.Status.FAILED)
                    {
                        BuildChildElements(element, parameters, elementMetadata);
                    }

                    // The handler is attached after the element is complete so it captures the
                    // finished element, including its FullPath and children.
                    SubscribeEvents(element);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElement).Name, Value = element }), LogLevel.DEBUG);
                    return element;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, null), LogLevel.DEBUG);
            return null;
        }

        /// <summary>
        /// Builds the string for the based on the EC
        /// </summary>
        /// <param name="elementMetadata"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected string BuildECMValue(FnPElementMetadata elementMetadata, IParameter parameter)
        {
            string methodName = "BuildECMValue";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="elementMetadata",
                        Value = elementMetadata,
                        Type =typeof(FnPElementMetadata).Name
                    },
                    new Argument
                    {
                        Name="parameter",
                        Value = parameter,
                        Type =typeof(IParameter).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            var returnValue = "";
            try
            {
                // A failed read shows the translated unsupported-feature or unsupported-parameter
                // text depending on elementMetadata.Feature; otherwise the parameter's display
                // value is used only when the metadata asks for it, and an empty string otherwise.
                // Errors are logged at DEBUG and yield an empty string.
                string unsupported = elementMetadata.Feature ? _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPUnsupportedFeatureTranslationKey) :
                    _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPUnsupportedParameterTranslationKey);
                returnValue = parameter.ReadStatus.Status == Common.Status.FAILED ? unsupported : elementMetadata.DisplayValue ? parameter.DisplayValue : "";
            }
            catch (System.Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, null, exception), LogLevel.DEBUG);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Creates the FnP element
        /// </summary>
        /// <param name="elementMetadata"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected virtual FnPElement CreateFnPElement(FnPElementMetadata elementMetadata, IParameter parameter)
        {
            string methodName = "CreateFnPElement";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="elementMetadata",
                        Value = elementMetadata,
                        Type =typeof(FnPElementMetadata).Name
                    },
                    new Argument
                    {
                        Name="parameter",
                        Value = parameter,
                        Type =typeof(IParameter).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // An element is adjustable only when all of these hold: the read did not fail, the
            // metadata marks it adjustable, the comm type is neither ISIMULATE nor NULL, and it is
            // not an enum without enumerations; an adjustable enum with an empty
            // PossibleEnumerations stays read-only. IsVisible starts true for SUCCESS or FAILED
            // reads and is later overwritten by UpdateReadWriteStatus. ECMValue keeps the text at
            // build time for HandleValueChange.
            var returnValue = new FnPElement
            {
                Parameter = parameter,
                IsFeature = elementMetadata.Feature,
                DisplayECMValue = elementMetadata.DisplayValue,
                ECMValue = BuildECMValue(elementMetadata, parameter),
                Adjustable = parameter.ReadStatus.Status != Common.Status.FAILED && (elementMetadata.Adjustable && this._dataService.CommType != CommType.ISIMULATE && this._dataService.CommType != CommType.NULL && (parameter.DataType != ValueDataType.ENUM || (parameter.PossibleEnumerations != null && parameter.PossibleEnumerations.Count != 0))),
                ValueValidationRegex = parameter.DataType == ValueDataType.STRING ? ValidationRegxForStringDataType : ValidationRegxForNumericDataType,
                IsVisible = parameter == null ? false : parameter.ReadStatus.Status == Common.Status.SUCCESS || parameter.ReadStatus.Status == Common.Status.FAILED,
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElement).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Updates the read/write status of FnP item
        /// </summary>
        /// <param name="element"></param>
        protected virtual void UpdateReadWriteStatus(FnPElement element)
        {
            string methodName = "UpdateReadWriteStatus";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            //Get the read status from ecu
            var result = _dataService.CheckReadRules(element.Parameter.ID);
            // CheckReadRules is consulted first; only when it does not block is the parameter read
            // again, with ReadWriteFlags.ResilientWrite, before write permission is computed from
            // the read status.
            if (!result.IsBlocking)
            {
                _dataService.Read(element.Parameter.ID, ReadWriteFlags.ResilientWrite);
            }

            //Write status is disabled if it is readonly or if there was an error while writing.
            var writePermitted = !result.IsBlocking && (element.Parameter.ReadStatus.Status == Common.Status.SUCCESS || element.Parameter.ReadStatus.Status == Common.Status.FAILED);

            //Tooltip to be populated in case it is UI lockout or readonly scenario or if the element or the parent is not adjustable.
            var isDisabled = !element.Adjustable;
            var toolTip = string.Empty;
            // Only disabled elements get a tooltip here, computed with a null rule result, so
            // GetTooltip can only return one of the predefined non-adjustable texts; adjustable
            // elements get an empty tooltip.
            if (isDisabled)
            {
                toolTip = GetTooltip(element, null);
            }

            // isDisabled becomes IsLocked and writePermitted becomes IsVisible, so an element
            // whose read rules block, or whose read status is neither SUCCESS nor FAILED, is
            // hidden.
            SetReadWriteStatus(element, isDisabled, writePermitted, toolTip);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Updates the read/write status of the element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="isLocked"></param>
        /// <param name="isVisible"></param>
        /// <param name="tooltip"></param>
        protected void SetReadWriteStatus(FnPElement element, bool isLocked, bool isVisible, string tooltip)
        {
            string methodName = "SetReadWriteStatus";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    },
                    new Argument
                    {
                        Name="isLocked",
                        Value = isLocked,
                        Type =typeof(bool).Name
                    },
                    new Argument
                    {
                        Name="isVisible",
                        Value = isVisible,
                        Type =typeof(bool).Name
                    },
                    new Argument
                    {
                        Name="tooltip",
                        Value = tooltip,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // All three properties are overwritten together, so a tooltip set earlier by
            // ValidateEnteredValue is replaced on the next refresh of this element.
            element.IsLocked = isLocked;
            element.IsVisible = isVisible;
            element.ToolTip = tooltip;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Validates the parameter
        /// </summary>
        /// <param name="element"></param>
        /// <param name="proposedValue"></param>
        /// <returns></returns>
        protected RuleEvaluationResult ValidateEnteredValue(FnPElement element, string proposedValue)
        {
            string methodName = "ValidateEnteredValue";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    },
                    new Argument
                    {
                        Name="proposedValue",
                        Value = proposedValue,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            RuleEvaluationResult result = null;

            try
            {
                //Get the rule result
                result = _dataService.CanWrite(element.Parameter.ID, proposedValue);

                // A blocking result from CanWrite gets its tooltip stored on the element and is
                // returned without touching Adjustments. A null or non-blocking result lets the
                // value be converted and recorded. An exception is logged and the result obtained
                // so far is returned, which is null if CanWrite itself threw.
                if (result != null && result.IsBlocking)
                {
                    element.ToolTip = GetTooltip(element, result);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(RuleEvaluationResult).Name, Value = result }), LogLevel.DEBUG);
                    return result;
                }

                //Get the Value to write to ecm
                object value = GetValueToSet(element, proposedValue);

                // Conversion has to happen before HandleValueChange, because Adjustments and the
                // data service's unsaved value store the converted value, not the entered text.
                HandleValueChange(element, proposedValue, value);
            }
            catch (System.Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MethodInfo.Instance, ServiceName, methodName, null, null, exception), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(RuleEvaluationResult).Name, Value = result }), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Converts the entered value to a corresponding valid type to write to the ECM
        /// </summary>
        /// <param name="element"></param>
        /// <param name="proposedValue"></param>
        /// <returns></returns>
        private object GetValueToSet(FnPElement element, string proposedValue)
        {
            string methodName = "GetValueToSet";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    },
                    new Argument
                    {
                        Name="proposedValue",
                        Value = proposedValue,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Starts as the entered text, which is what STRING, CHAR and any unlisted type are
            // written as, and what an ENUM keeps when no enumeration text matches or a FLOAT32
            // keeps when parsing fails.
            object valueToSet = proposedValue;

            switch (element.Parameter.Properties.DataType)
            {
                case ValueDataType.INT8:
                case ValueDataType.INT16:
                case ValueDataType.INT32:
                case ValueDataType.INT64:
                case ValueDataType.UINT8:
                case ValueDataType.UINT16:
                case ValueDataType.UINT32:
                case ValueDataType.UINT64:
                case ValueDataType.FLOAT64:
                    double numericValue = 0;
                    // Only leading and trailing spaces and underscores are trimmed, so "_12.5 "
                    // becomes 12.5. Empty or unparsable text becomes 0, and every integer type is
                    // stored as a double.
                    proposedValue = proposedValue.Trim(new char[] { ' ', '_' });
                    if (!string.IsNullOrEmpty(proposedValue))
                        double.TryParse(proposedValue, out numericValue);
                    valueToSet = numericValue;
                    break;
                case ValueDataType.ENUM:
                    if (element.Parameter.PossibleEnumerations != null)
                    {
                        // Matching the enumeration string to the proper enumeration item
                        foreach (var enumKey in element.Parameter.PossibleEnumerations.Keys)
                        {
                            // The entered text must equal an enumeration's display text; its
                            // integer key is stored instead, and choosing key 0 sets CanExpand
                            // false while any other key sets it true. For example, with 0 mapped
                            // to "Off" and 1 to "On", entering "On" stores 1 and makes the element
                            // expandable.
                            if (element.Parameter.PossibleEnumerations[enumKey].Equals(proposedValue))
                            {
                                valueToSet = enumKey;
                                element.CanExpand = enumKey != 0;
                                break;
                            }
                        }
                    }
                    break;
                case ValueDataType.FLOAT32:
                    float fValue;
                    // FLOAT32 values are stored as float, unlike the double used for the other
                    // numeric types.
                    if (float.TryParse(proposedValue, out fValue))
                    {
                        valueToSet = fValue;
                    }
                    break;
                case ValueDataType.CHAR:
                    break;
                case ValueDataType.STRING:
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(object).Name, Value = valueToSet }), LogLevel.DEBUG);
            return valueToSet;
        }

        /// <summary>
        /// Handles the value change event
        /// </summary>
        /// <param name="element"></param>
        /// <param name="proposedValue"></param>
        /// <param name="valueToSet"></param>
        private void HandleValueChange(FnPElement element, string proposedValue, object valueToSet)
        {
            string methodName = "HandleValueChange";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    },
                    new Argument
                    {
                        Name="proposedValue",
                        Value = proposedValue,
                        Type =typeof(string).Name
                    },
                    new Argument
                    {
                        Name="valueToSet",
                        Value = valueToSet,
                        Type =typeof(object).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Clears any tooltip left by an earlier blocking validation, since this value passed
            // CanWrite.
            element.ToolTip = string.Empty;
            // Save user value that needs to be written without revising raw value
            if (string.IsNullOrWhiteSpace(element.OriginalValue) && !element.Parameter.DisplayValue.Equals(proposedValue))
            {
                // Branches compare against OriginalValue, the display value captured at the first
                // edit. With display "10": entering "12" records 12 and sets OriginalValue to
                // "10"; entering "15" next takes the third branch and replaces it with 15;
                // entering "10" takes the second and drops the entry. Entering the display value
                // with no edit pending changes nothing.
                Adjustments[element.Parameter.ID] = valueToSet;
                element.OriginalValue = element.Parameter.DisplayValue;
                _dataService.SetUnsavedValue(element.Parameter.ID, valueToSet);
            }
            else if (element.OriginalValue != null && element.OriginalValue.Equals(proposedValue))
            {
                // Returning to the value held before editing removes the pending write and clears
                // the unsaved value both in the data service and on the parameter model.
                Adjustments.Remove(element.Parameter.ID);
                element.OriginalValue = null;
                // When user resets back to ECM value, clear unsaved value of the parameter
                _dataService.ClearUnsavedValue(element.Parameter.ID);
                element.Parameter.ClearUnsavedValue();
            }
            else if (element.OriginalValue != null && !element.ECMValue.Equals(proposedValue))
            {
                // OriginalValue is left unchanged here, so later edits are still compared against
                // the value held before the first edit.
                Adjustments[element.Parameter.ID] = valueToSet;
                // Based on index number of Enum list, we will not replace it as it would be a valid change to the ECM
                // User will be expected to write it to the ECM, readback would update the display value accordingly w/ EEL

                _dataService.SetUnsavedValue(element.Parameter.ID, valueToSet);
            }

            // Force a refresh even though the value in ECM didn't change because it is temporary
            // event if reg/.ex don't like the value entered by the user
            RefreshFnPItem(element);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Refreshes all of the FnP impacted parameters
        /// </summary>
        /// <param name="element"></param>
        protected virtual void RefreshImpactedParameters(FnPElement element)
        {
            string methodName = "RefreshImpactedParameters";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            //Refresh all impacted parameters
            var properties = element.Parameter.Properties as ParameterProperties;
            // Each DID in impactedParameters is resolved through the metadata and refreshed; a DID
            // absent from the metadata yields null, which RefreshFnPItem(FnPElementMetadata)
            // ignores. That overload does not call this method, so impacted lists are followed one
            // step only. Only properties of the concrete ParameterProperties type are considered.
            if (properties != null && properties.impactedParameters != null)
            {
                foreach (string did in properties.impactedParameters)
                {
                    RefreshFnPItem(GetFnPElementMetadata(did));
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Builds the readonly tooltip string
        /// </summary>
        /// <returns></returns>
        protected string BuildReadOnlyTooltip(IFnPElement element)
        {
            string methodName = "BuildReadOnlyTooltip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Tooltips built here, in BuildSecurityDomainTooltip and in
            // BuildConnectedToImageTooltip share one layout: the locked header for a feature or a
            // parameter, a line break, then the translated body text.
            var returnValue = new StringBuilder();
            returnValue.Append(GetTooltipHeader(element, TooltipHeaderType.Locked));
            returnValue.Append(Environment.NewLine);
            returnValue.Append(_metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipTextReadOnly));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue.ToString() }), LogLevel.DEBUG);
            return returnValue.ToString();
        }

        /// <summary>
        /// Builds the param read failed tooltip text
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected string BuildParamReadFailedTooltip(IFnPElement element)
        {
            string methodName = "BuildParamReadFailedTooltip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            var returnValue = new StringBuilder();
            // The translated text is a format string; for features its first placeholder is filled
            // with an empty string, for parameters with the element's FullPath built by
            // UpdateFullPath.
            if (element.IsFeature)
            {
                returnValue.Append(string.Format(_metadataService.TranslationMetadata.Get(EltaNiaConstants.ParamReadFailedTooltipFeatureTranslationKey), string.Empty));
            }
            else
            {
                returnValue.Append(string.Format(_metadataService.TranslationMetadata.Get(EltaNiaConstants.ParamReadFailedTooltipParameterTranslationKey), element.FullPath));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue.ToString() }), LogLevel.DEBUG);
            return returnValue.ToString();
        }

        /// <summary>
        /// Builds security domain mismatch tooltip
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected string BuildSecurityDomainTooltip(IFnPElement element)
        {
            string methodName = "BuildSecurityDomainTooltip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Same layout as BuildReadOnlyTooltip, with the domain password text as the body.
            var returnValue = new StringBuilder();
            returnValue.Append(GetTooltipHeader(element, TooltipHeaderType.Locked));
            returnValue.Append(Environment.NewLine);
            returnValue.Append(_metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipTextDomainPassword));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue.ToString() }), LogLevel.DEBUG);
            return returnValue.ToString();
        }

        /// <summary>
        /// Builds the Tooltip header text
        /// </summary>
        /// <param name="element"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        protected string GetTooltipHeader(IFnPElement element, TooltipHeaderType type)
        {
            string methodName = "GetTooltipHeader";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="type",
                        Value = type,
                        Type =typeof(TooltipHeaderType).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            var returnValue = "";
            // Each header type has a feature and a parameter translation; Locked and any unlisted
            // type fall back to the locked header.
            switch (type)
            {
                case TooltipHeaderType.UpperLimit:
                    returnValue = element.IsFeature ? _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderFeatureUpperLimit) : _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderParameterUpperLimit);
                    break;
                case TooltipHeaderType.LowerLimit:
                    returnValue = element.IsFeature ? _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderFeatureLowerLimit) : _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderParameterLowerLimit);
                    break;
                case TooltipHeaderType.LengthLimit:
                    returnValue = element.IsFeature ? _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderFeatureLengthLimit) : _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderParameterLengthLimit);
                    break;
                case TooltipHeaderType.Locked:
                default:
                    returnValue = element.IsFeature ? _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderFeatureLocked) : _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderParameterLocked);
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Method returns the limit rule value to build the tooltip based on the limit blockage type
        /// </summary>
        /// <param name="element"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected virtual string BuildLimitRuleToolTip(IFnPElement element, RuleEvaluationResult result)
        {
            string methodName = "BuildLimitRuleToolTip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="result",
                        Value = result,
                        Type =typeof(RuleEvaluationResult).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            var returnValue = new StringBuilder();
            // The header is followed by the limit itself: MinLimit for LOWERLIMITRULE, MaxLimit
            // for UPPERLIMITRULE, or BitLength / 8 characters for STRINGLENGTHRULE, so BitLength
            // 64 shows 8. Any other rule type logs a warning and returns an empty string. result
            // must be non-null; both callers check that.
            if (result.BlockingRuleType == BlockingRuleType.LOWERLIMITRULE)
            {
                returnValue.Append(GetTooltipHeader(element, TooltipHeaderType.LowerLimit));
                returnValue.Append(Environment.NewLine);
                returnValue.Append(element.Parameter.MinLimit);
            }
            else if (result.BlockingRuleType == BlockingRuleType.UPPERLIMITRULE)
            {
                returnValue.Append(GetTooltipHeader(element, TooltipHeaderType.UpperLimit));
                returnValue.Append(Environment.NewLine);
                returnValue.Append(element.Parameter.MaxLimit);
            }
            else if (result.BlockingRuleType == BlockingRuleType.STRINGLENGTHRULE)
            {
                returnValue.Append(GetTooltipHeader(element, TooltipHeaderType.LengthLimit));
                returnValue.Append(Environment.NewLine);
                returnValue.Append(element.Parameter.Properties.BitLength / 8);
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue.ToString() }), LogLevel.WARN);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue.ToString() }), LogLevel.DEBUG);
            return returnValue.ToString();
        }

        /// <summary>
        /// Updates the FnP tree structure 
        /// If the DID for a parameter exists in multiple metadata buckets they will be merged into one and the duplicates are removed
        /// </summary>
        /// <param name="fnpTree"></param>
        /// <returns></returns>
        protected IFnPTree UpdateFnPTreeForDuplicateBuckets(IFnPTree fnpTree)
        {
            string methodName = "UpdateFnPTreeForDuplicateBuckets";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="fnpTree",
                        Value = fnpTree,
                        Type =typeof(IFnPTree).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Roots are kept in first-seen order; a later root with an ID already present is not
            // added, but its children are merged into the first one. For example, roots A(x), B,
            // A(y) become A(x, y), B.
            var updatedFnpTree = new FnPTree();

            foreach (var fnpElement in fnpTree)
            {
                var elementInUpdatedTree = updatedFnpTree.FirstOrDefault(e => e.Parameter.ID.Equals(fnpElement.Parameter.ID));
                //If not already present then add to updated Tree
                if (elementInUpdatedTree == null)
                {
                    updatedFnpTree.Add(fnpElement);
                }
                else
                {
                    //If fnpElement has child elements then add them to final Tree
                    if (fnpElement.ChildElements != null)
                    {
                        CompareAndAddChildElements(elementInUpdatedTree, fnpElement);
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(IFnPTree).Name, Value = updatedFnpTree }), LogLevel.DEBUG);
            return updatedFnpTree;
        }

        /// <summary>
        /// Checks for the child elements present in the fnpElement if not present already adds the child elements to updated Tree
        /// </summary>
        /// <param name="destElement"></param>
        /// <param name="sourceElement"></param>
        private void CompareAndAddChildElements(IFnPElement destElement, IFnPElement sourceElement)
        {
            string methodName = "CompareAndAddChildElements";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="destElement",
                        Value = destElement,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="sourceElement",
                        Value = sourceElement,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Merges by parameter ID at each level: a child missing from the destination is added
            // as the same object, and a child already present has its own children merged
            // recursively. A destination without a child list gets a new one; that step casts to
            // FnPElement, so destination elements must be of that concrete type.
            foreach (var childElement in sourceElement.ChildElements)
            {
                if (destElement.ChildElements == null)
                {
                    (destElement as FnPElement).ChildElements = new List<IFnPElement>();
                    destElement.ChildElements.Add(childElement);
                }
                else
                {
                    var childElementInUpdatedTree = destElement.ChildElements.FirstOrDefault(e => e.Parameter.ID.Equals(childElement.Parameter.ID));
                    if (childElementInUpdatedTree == null)
                    {
                        destElement.ChildElements.Add(childElement);
                    }
                    else
                    {
                        if (childElement.ChildElements != null)
                        {
                            CompareAndAddChildElements(childElementInUpdatedTree, childElement);
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Subscribes the needed event for the Element
        /// </summary>
        /// <param name="element"></param>
        private void SubscribeEvents(FnPElement element)
        {
            string methodName = "SubscribeEvents";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // The handler captures element and runs ValidateEnteredValue on the text of the
            // proposed value, which also records the adjustment when nothing blocks. When a rule
            // blocks, o.Result is set to a ValidationResult built from element.ToolTip, which
            // ValidateEnteredValue has just filled from GetTooltip.
            element.ValueValidating += (e, o) =>
            {
                var result = ValidateEnteredValue(element, o.ProposedValue.ToString());
                if (result != null && result.IsBlocking)
                {
                    o.Result = new Applications.Core.ValidationResult(null, 0, element.ToolTip, element.ToolTip, null);
                }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Build ChildElements for the fnpElement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameters"></param>
        /// <param name="elementMetadata"></param>
        private void BuildChildElements(FnPElement element, IParameterGroup parameters, FnPElementMetadata elementMetadata)
        {
            string methodName = "BuildChildElements";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    },
                    new Argument
                    {
                        Name="parameters",
                        Value = parameters,
                        Type =typeof(IParameterGroup).Name
                    },
                    new Argument
                    {
                        Name="elementMetadata",
                        Value = elementMetadata,
                        Type =typeof(FnPElementMetadata).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // A new list replaces any previous ChildElements; metadata without children leaves
            // ChildElements unchanged. Children get the parent's FullPath as prefix, so paths
            // accumulate down the tree.
            if (elementMetadata.ChildElements != null && elementMetadata.ChildElements.Count > 0)
            {
                element.ChildElements = new List<IFnPElement>();
                foreach (FnPElementMetadata childElement in elementMetadata.ChildElements)
                {
                    var childFnpElement = BuildTree(childElement, parameters, element.FullPath);
                    if (childFnpElement != null)
                    {
                        element.ChildElements.Add(childFnpElement);
                        // When the parent cannot expand, each child is hidden right after it is
                        // built, overriding the visibility its own UpdateReadWriteStatus set; the
                        // child's own children were already built and keep their visibility.
                        if (!element.CanExpand)
                        {
                            (childFnpElement as FnPElement).IsVisible = element.CanExpand;
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Update the Fullpath
        /// </summary>
        /// <param name="element"></param>
        /// <param name="fullPath"></param>
        private void UpdateFullPath(FnPElement element, string fullPath)
        {
            string methodName = "UpdateFullPath";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    },
                    new Argument
                    {
                        Name="fullPath",
                        Value = fullPath,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            //update the element full path using fnp metadata
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                element.FullPath = element.Parameter.DisplayName;
            }
            else
            {
                element.FullPath = fullPath + EltaNiaConstants.FnPElementFullPathSeperator + element.Parameter.DisplayName;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Updates the fnp elements in the fnp tree post write
        /// </summary>
        /// <param name="failedParams"></param>
        /// <param name="resetFailedItems"></param>
        protected void UpdateFnPElementsPostWrite(List<string> failedParams, bool resetFailedItems)
        {
            string methodName = "UpdateFnPElementsPostWrite";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="failedParams",
                        Value = failedParams,
                        Type =typeof(List<string>).Name
                    },
                    new Argument
                    {
                        Name="resetFailedItems",
                        Value = resetFailedItems,
                        Type =typeof(bool).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            //Update the post write results
            UpdatePostWriteDifferences(failedParams);

            //Add applied did into a temp list
            var appliedDIDs = new List<string>();
            // Post write results are computed before any Adjustments entry is removed, because
            // UpdatePostWriteDifferences walks Adjustments. failedParams is read here, so it must
            // not be null. A DID counts as applied when it did not fail, or when it failed and
            // resetFailedItems is true; with A and B pending, B failed and resetFailedItems false,
            // only A is applied.
            foreach (var did in Adjustments.Keys)
            {
                if (((failedParams.Contains(did)) & resetFailedItems) || (!failedParams.Contains(did)))
                {
                    // Applied keys are collected first and removed in a second loop, because
                    // Adjustments cannot be changed while its Keys are being enumerated.
                    appliedDIDs.Add(did);
                }
            }

            //Loop through all applied dids and remove them from Adjustments 
            foreach (var key in appliedDIDs)
            {
                Adjustments.Remove(key);

                //Find the fnp item from tree
                var fnpItem = FindFnPElement(key);

                if (fnpItem != null)
                {
                    // Unsaved values are cleared only for parameters whose read status is SUCCESS;
                    // for any other status the unsaved value stays in the data service while the
                    // element itself is reset.
                    if (fnpItem.Parameter?.ReadStatus.Status == Common.Status.SUCCESS)
                    {
                        _dataService.ClearUnsavedValue(key);
                    }

                    //Refresh the display param value
                    fnpItem.OriginalValue = null;

                    // With OriginalValue cleared, the next edit starts a fresh comparison in
                    // HandleValueChange against the current display value. The refresh that
                    // follows uses the FnPElement overload, which walks the built children rather
                    // than the metadata.
                    fnpItem.MarkClean();

                    //Refresh the parameter at all nested levels
                    RefreshFnPItem(fnpItem);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Refreshes the passed fnp element and all of its child elements
        /// </summary>
        /// <param name="element"></param>
        private void RefreshFnPItem(FnPElement element)
        {
            string methodName = "RefreshFnPItem";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(FnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            //Refresh fnp element
            if (element.IsVisible && element.IsFeature && element.Parameter.DataType == ValueDataType.ENUM)
            {
                // Unlike the metadata overload, this one re-checks expandability and follows
                // impacted parameters. CanExpand is only lowered here; GetValueToSet raises it
                // again when a nonzero enum key is chosen.
                if (element.Parameter.DisplayValue == _metadataService.TranslationMetadata.Get(KeyConstants.MiniSecurityStateUnprotectedTranslationKey) ||
                    element.Parameter.DisplayValue == _metadataService.TranslationMetadata.Get(KeyConstants.MiniSecurityStateUnprogrammedTranslationKey))
                {
                    element.CanExpand = false;
                }
            }

            // The element's own status is updated before impacted parameters and children, so
            // child refreshes see the parent's CanExpand already settled.
            UpdateReadWriteStatus(element);

            RefreshImpactedParameters(element);

            //Refresh all child elements if any
            if (element.ChildElements != null)
            {
                // Each child is cast to FnPElement and refreshed first; if the parent cannot
                // expand, the child is then hidden, overriding the visibility its own refresh has
                // just set.
                foreach (FnPElement child in element.ChildElements)
                {
                    RefreshFnPItem(child);
                    if (!element.CanExpand)
                    {
                        child.IsVisible = element.CanExpand;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Find FnPElement corrosponding to the key passed
        /// </summary>
        /// <param name="key">Unique DID present in the parameter model is to be used as key to search</param>
        /// <returns></returns>        
        public FnPElement FindFnPElement(string key)
        {
            string methodName = "FindFnPElement";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="key",
                        Value = key,
                        Type =typeof(string).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Depth-first search of the built tree by parameter ID, roots in order, returning the
            // first match. Returns null when no element matches, and also when the match is not an
            // FnPElement. Every element in the tree needs a non-null Parameter.
            foreach (IFnPElement element in featuresAndParameters)
            {
                if (element.Parameter.ID.Equals(key))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElement).Name, Value = element as FnPElement }), LogLevel.DEBUG);
                    return element as FnPElement;
                }
                else
                {
                    if (element.ChildElements != null)
                    {
                        foreach (IFnPElement child in element.ChildElements)
                        {
                            IFnPElement returnValue = FindFnPElement(key, child);
                            if (returnValue != null)
                            {
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElement).Name, Value = returnValue as FnPElement }), LogLevel.DEBUG);
                                return returnValue as FnPElement;
                            }
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
            return null;
        }

        /// <summary>
        /// Recursively searches for the Element object which has the DID same as the parameter passed in
        /// to be called by FindFnPElement for each Element in the tree
        /// </summary>
        /// <param name="key"></param>
        /// <param name="element"></param>
        /// <returns>Returns FnP Element corrosponding to the key passed, else returns null</returns>
        private FnPElement FindFnPElement(string key, IFnPElement element)
        {
            string methodName = "FindFnPElement";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="key",
                        Value = key,
                        Type =typeof(string).Name
                    },
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Unlike the loop over the roots, this overload compares the element itself before
            // descending into its children.
            if (element.Parameter.ID.Equals(key))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElement).Name, Value = element as FnPElement }), LogLevel.DEBUG);
                return element as FnPElement;
            }
            else
            {
                if (element.ChildElements != null)
                {
                    foreach (IFnPElement child in element.ChildElements)
                    {
                        IFnPElement returnValue = FindFnPElement(key, child);
                        if (returnValue != null)
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(FnPElement).Name, Value = returnValue as FnPElement }), LogLevel.DEBUG);
                            return returnValue as FnPElement;
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName), LogLevel.DEBUG);
            return null;
        }

        /// <summary>
        /// Gets a list of FnP elements that should not be shown in the FnP view as the contents are device specific. 
        /// For example, a S60 gateway and a Aftertreatment gateway don't share the same contents in factory data. 
        /// </summary>
        /// <param name="availableElements"></param>
        /// <returns>The filtered parameter group</returns>
        protected virtual BaseServices.Models.IParameterGroup ApplyProductSpecificFilters(BaseServices.Models.IParameterGroup availableElements)
        {
            // The base version returns the group unchanged; an override that removes entries means
            // their metadata elements get no tree element, since BuildTree drops entries whose DID
            // is not found.
            return availableElements;
        }

        /// <summary>
        /// Re-reads the available elements from ECU
        /// </summary>
        public void ReReadCommand()
        {
            TryInvokeActiveDispatcher
                (
                    () =>
                    {
                        // Pending adjustments are cleared through the dispatcher wrapper, as
                        // BuildTree does for the tree; element OriginalValue and the tree itself
                        // are left as they are.
                        if (Adjustments != null && Adjustments.Count > 0)
                            Adjustments.Clear();
                    }
                );

            if (availableElements != null && availableElements.Count > 0)
            {
                foreach (IParameter parameter in availableElements)
                {
                    // Unsaved values are cleared only for parameters read with SUCCESS, using
                    // availableElements from the last BuildTree; nothing is read from the device
                    // here.
                    if (parameter != null && parameter.ReadStatus.Status == Common.Status.SUCCESS)
                    {
                        _dataService.ClearUnsavedValue(parameter.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Overrideable method to aply any custom validation regex
        /// </summary>
        /// <param name="element"></param>
        protected virtual void ApplyCustomValidationRegex(FnPElement element)
        {

        }

        /// <summary>
        /// Checks for set tool tips to be shown if any
        /// </summary>
        /// <param name="element"></param>
        /// <param name="result"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        private bool CheckForPredefinedTooltips(IFnPElement element, RuleEvaluationResult result, out string tooltip)
        {
            string methodName = "CheckForPredefinedTooltips";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="result",
                        Value = result,
                        Type =typeof(RuleEvaluationResult).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            tooltip = string.Empty;
            // Non-adjustable elements always get a text and true, whatever result holds: the image
            // text when the comm type is ISIMULATE, the read-failed text when the read failed,
            // otherwise the read-only text. For adjustable elements, a blocking result with a
            // BlockingRuleID uses that ID as a translation key.
            if (!element.Adjustable)
            {
                if (_dataService.CommType == CommType.ISIMULATE)
                {
                    tooltip = BuildConnectedToImageTooltip(element);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.DEBUG);
                    return true;
                }
                else if (element.Parameter.ReadStatus.Status == Common.Status.FAILED)
                {
                    tooltip = BuildParamReadFailedTooltip(element);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.DEBUG);
                    return true;
                }
                else
                {
                    tooltip = BuildReadOnlyTooltip(element);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.DEBUG);
                    return true;
                }
            }
            else if (result == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = false }), LogLevel.DEBUG);
                return false;
            }
            else if (result.IsBlocking && !string.IsNullOrWhiteSpace(result.BlockingRuleID))
            {
                tooltip = _metadataService.TranslationMetadata.Get(result.BlockingRuleID);
                // A translation equal to the ID itself is treated as untranslated, so false is
                // returned and GetTooltip moves on to the limit checks, which overwrite the out
                // text.
                if (!tooltip.Equals(result.BlockingRuleID))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.DEBUG);
                    return true;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = false }), LogLevel.DEBUG);
            return false;
        }

        /// <summary>
        /// Builds tooltip text as param not connected to image hw
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private string BuildConnectedToImageTooltip(IFnPElement element)
        {
            string methodName = "BuildConnectedToImageTooltip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            // Same layout as BuildReadOnlyTooltip, with the connected-to-image text as the body;
            // it is chosen only when the comm type is ISIMULATE.
            var returnValue = new StringBuilder();
            returnValue.Append(GetTooltipHeader(element, TooltipHeaderType.Locked));
            returnValue.Append(Environment.NewLine);
            returnValue.Append(_metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipTextConnectedToImage));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(string).Name, Value = returnValue.ToString() }), LogLevel.DEBUG);
            return returnValue.ToString();
        }

        /// <summary>
        /// Check whether the tool tip is set for a limit rule
        /// </summary>
        /// <param name="element">Selected FnP element</param>
        /// <param name="result">Rule evaluation result</param>
        /// <param name="toolTip">tooltip text</param>
        /// <returns>true if tooltip data is updated; otherwise false</returns>
        private bool CheckForLimitToolTip(IFnPElement element, RuleEvaluationResult result, out string toolTip)
        {
            string methodName = "CheckForLimitToolTip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="result",
                        Value = result,
                        Type =typeof(RuleEvaluationResult).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            toolTip = string.Empty;
            // Matches the three limit types and STRINGLENGTHRULE, without looking at IsBlocking; a
            // null result, as passed by UpdateReadWriteStatus, returns false.
            if (result != null && (
                    result.BlockingRuleType == BlockingRuleType.LIMITRULE
                    || result.BlockingRuleType == BlockingRuleType.UPPERLIMITRULE
                    || result.BlockingRuleType == BlockingRuleType.LOWERLIMITRULE
                    || result.BlockingRuleType == BlockingRuleType.STRINGLENGTHRULE
                ))
            {
                toolTip = BuildLimitRuleToolTip(element, result);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.DEBUG);
                return true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = false }), LogLevel.DEBUG);
            return false;
        }

        /// <summary>
        /// Check whether the tool tip is set for string length limit
        /// </summary>
        /// <param name="element">Selected FnP element</param>
        /// <param name="result">Rule evaluation result</param>
        /// <param name="toolTip">tooltip text</param>
        /// <returns>true if tooltip data is updated; otherwise false</returns>
        private bool CheckForStringLengthLimitToolTip(IFnPElement element, RuleEvaluationResult result, out string toolTip)
        {
            string methodName = "CheckForStringLengthLimitToolTip";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument
                    {
                        Name="element",
                        Value = element,
                        Type =typeof(IFnPElement).Name
                    },
                    new Argument
                    {
                        Name="result",
                        Value = result,
                        Type =typeof(RuleEvaluationResult).Name
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, args), LogLevel.DEBUG);
            }

            toolTip = string.Empty;
            // Builds the same text as the limit check for STRINGLENGTHRULE results only.
            if (result != null && result.BlockingRuleType == BlockingRuleType.STRINGLENGTHRULE)
            {
                toolTip = BuildLimitRuleToolTip(element, result);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.DEBUG);
                return true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, MethodInfo.Instance, ServiceName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = false }), LogLevel.DEBUG);
            return false;
        }

        /// <summary>
        /// Get enum value with the index number selected
        /// </summary>
        /// <param name="value"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        protected string GetEnumValue(string value, ParameterProperties properties)
        {
            int val1;
            // Text that does not parse becomes key 0. The key is looked up in
            // properties.Enumerations and its mnemonic translated; when Enumerations is null or
            // has no such key, the translated locked-parameter header is returned instead. For
            // example, "3" with an entry for key 3 returns that entry's translated name.
            int.TryParse(value.ToString(), out val1);

            string returnValue;
            var info = properties.Enumerations?.Find(e => e.Key == val1);
            if (info != null)
            {
                returnValue = _metadataService.TranslationMetadata.Get(info.Mnemonic);
            }
            else
            {
                returnValue = _metadataService.TranslationMetadata.Get(EltaNiaConstants.FnPTooltipHeaderParameterLocked);
            }
            return returnValue;
        }

        /// <summary>
        /// Shutdown the FnP service
        /// </summary>
        public override void Shutdown()
        {
            // Base shutdown runs first, then pending adjustments and the tree are emptied; the
            // backing field is cleared directly, not through the Adjustments property or the
            // dispatcher wrapper.
            base.Shutdown(); 
            adjustments.Clear();
            FeaturesAndParameters?.Clear();    

        }
        #endregion
    }
}
