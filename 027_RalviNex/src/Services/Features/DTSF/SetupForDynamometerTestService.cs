/*
 * Reads the supported and already-blocked device IDs through the data service and shows one
 * checkbox row per supported device. It then turns the user's selection into a single
 * DT_CMD_BLOCKDEVICE command. PopulateGridInput refills the supported list and the rows, and
 * merges stored blocked IDs into m_BlockedDevicesList. BuildGridInputItems hooks each row to
 * GridItem_PropertyChanged, which keeps that list in step with row checks. PerformAction then
 * handles OK, CANCEL, CHECKALL and NONEALL against those shared lists, so the grid must be built
 * before the check actions have rows to change. Exceptions and operation failures set a status
 * mnemonic through UpdateTestStatus.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalviNex.Services.Features.DTSF
{
    public class SetupForDynamometerTestService : OTISDTSFService
    {
        /// <summary>
        /// The three strings label log records as entry, exit or exception records for
        /// Conversions.BuildLogMsg.
        /// </summary>
        private const string METHOD_ENTER_EVENT = "Entry", METHOD_EXIT_EVENT = "Exit", METHOD_EXCEPTION_EVENT = "Exception";
        /// <summary>
        /// These resolve to the GridItem property names "Name", "Value" and "Checked".
        /// BuildGridInputItems binds grid columns to them, and GridItem_PropertyChanged compares
        /// change notifications against the last one.
        /// </summary>
        private const string ColumnName1 = nameof(GridItem.Name), ColumnValue = nameof(GridItem.Value), ColumnCheckBox = nameof(GridItem.Checked);
        /// <summary>
        /// PerformAction matches these exactly against DTSFInput.Action; any other action string
        /// falls through to the base class.
        /// </summary>
        private const string ActionKey_OK = "OK", ActionKey_Cancel = "CANCEL", ActionKey_CheckAll = "CHECKALL", ActionKey_NoneAll = "NONEALL";
        #region protected member data

        /// <summary>
        /// Fallback status mnemonic, used when an action throws and when HandleOperationFailure
        /// finds no mnemonic for an error code.
        /// </summary>
        protected const string OperatinStatusMnemonic_Unknown = "DT_OPERATIONSTATUS_UNKNOWN_V2";

        /// <summary>
        /// Device IDs read from DT_PARAM_SUPPORTED_DEVICES, in read order. One grid row is built
        /// per entry, so a duplicate ID read in gives a duplicate row.
        /// </summary>
        private List<int> m_SupportDevicesList = null;
        /// <summary>
        /// Device IDs currently chosen for blocking, kept free of duplicates by each Add in this
        /// class. It is seeded from DT_PARAM_BLOCKED_DEVICES, then follows row check changes, and
        /// PopulateGridInput does not clear it.
        /// </summary>
        private List<int> m_BlockedDevicesList = null;

        /// <summary>
        /// Rows handed to the grid input; the CHECKALL and NONEALL actions act on this list.
        /// </summary>
        private List<GridItem> m_gridItems = null;

        #endregion

        #region private member data

        private string _className = nameof(SetupForDynamometerTestService);

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of SetupForDynamometerTestService
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="dataService"></param>
        /// <param name="metadataService"></param>
        public SetupForDynamometerTestService(string featureId, IDataService dataService, IMetadataService metadataService)
          : base(featureId, dataService, metadataService)
        {
            _className = nameof(SetupForDynamometerTestService);
            // The lists are created here so the Clear, Add, Contains and foreach calls in the
            // methods below do not meet null.
            m_SupportDevicesList = new List<int>();
            m_BlockedDevicesList = new List<int>();
            m_gridItems = new List<GridItem>();
        }
        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Builds the grid input through the base class and, only when that result is a
        /// DTSFGRidInput, fills it with device rows.
        /// </summary>
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string _methodName = nameof(PopulateGridInput);

            // The entry record and its argument list are built only when DEBUG logging is on; exit
            // records are passed straight to WriteLine with their level.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>() { new Argument() { Name = nameof(inputMetadata), Value = inputMetadata, Type = nameof(DTSFInputMetadata) } };

                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }
            DTSFGRidInput retVal = base.PopulateGridInput(inputMetadata) as DTSFGRidInput;

            if (retVal != null)
            {
                // Supported IDs and rows are cleared so each build starts fresh. Both device lists
                // must be filled before BuildGridInputItems, which reads them to create rows and
                // set their initial checks.
                m_SupportDevicesList.Clear();
                m_gridItems.Clear();
                PopulateSupportedDevicesList();
                PopulateBlockedDevicesList();

                BuildGridInputItems(retVal);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, new ReturnValue() { Type = nameof(DTSFInput), Value = retVal }, null), LogLevel.DEBUG);
                return retVal;
            }
            else
            {
                // When the base result is not a grid input, the base method is called a second
                // time and that result is returned unchanged, with no device lists read.
                DTSFInput driverVal = base.PopulateGridInput(inputMetadata);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, new ReturnValue() { Type = nameof(DTSFInput), Value = driverVal }, null), LogLevel.DEBUG);
                return driverVal;
            }
        }

        /// <summary>
        /// Wraps the base section population in entry and exit logging and adds nothing else.
        /// </summary>
        protected override void PopulateSection(DTSFSectionMetadata sectionMetadata)
        {
            string _methodName = nameof(PopulateSection);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>();
                debugInput.Add(new Argument() { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) });
                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }

            base.PopulateSection(sectionMetadata);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }
        /// <summary>
        /// Overrides DTSFService.PopulateInput method.
        /// PopulateInput sets DTSFInput object.
        /// </summary>
        /// <param name="inputMetadata">Input metadata object</param>
        /// <param name="sectionMetadata">Section metadata object</param>
        /// <returns>DTSFInput object.</returns>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            string _methodName = nameof(PopulateInput);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>() { new Argument() { Name = nameof(inputMetadata), Value = inputMetadata, Type = nameof(DTSFInputMetadata) },
                                                                    new Argument() { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }};

                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }


            var retVal = base.PopulateInput(inputMetadata, sectionMetadata);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, new ReturnValue() { Type = nameof(DTSFInput), Value = retVal }, null), LogLevel.DEBUG);
            return retVal;
        }

        /// <summary>
        /// Dispatches on input.Action and always returns a DTSFResult. Success stays true unless
        /// the base call reports otherwise or something throws.
        /// </summary>
        public override DTSFResult PerformAction(DTSFInput input)
        {
            string _methodName = nameof(PerformAction);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>();
                debugInput.Add(new Argument() { Name = nameof(input), Value = input, Type = nameof(DTSFInput) });

                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }

            var retVal = new DTSFResult() { Success = true };
            try
            {
                // A null input throws here inside the try, so it ends in the catch with a failed
                // result instead of propagating.
                switch (input.Action)
                {
                    // Cancel leaves the rows and the blocked list as they are, writes nothing and
                    // reports success.
                    case ActionKey_Cancel:
                        break;
                    case ActionKey_NoneAll:
                        // UpdateAll changes only the rows' Checked values. m_BlockedDevicesList
                        // follows only through GridItem_PropertyChanged when a row reports a
                        // Checked change.
                        UpdateAll();
                        break;
                    case ActionKey_CheckAll:
                        UpdateAll(true);
                        break;
                    case ActionKey_OK:
                        // Sends whatever m_BlockedDevicesList holds at this moment; if the list is
                        // empty, all four slots go out as 0.
                        WriteBlockedDevice();
                        break;
                    default:
                        retVal = base.PerformAction(input);
                        break;
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, new ReturnValue() { Type = nameof(DTSFResult), Value = retVal }, null), LogLevel.DEBUG);
                return retVal;
            }
            catch (Exception e)
            {
                // Any exception from the actions or the base call becomes a failed result. The
                // status is set to the unknown mnemonic and the exception is logged at ERROR level
                // instead of being rethrown.
                retVal = new DTSFResult() { Success = false };
                UpdateTestStatus(OperatinStatusMnemonic_Unknown);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, METHOD_EXCEPTION_EVENT, _className, _methodName, null, null, e), LogLevel.ERROR);
                return retVal;
            }
        }
        /// <summary>
        /// Overrides DTSFService.HandleOperationFailure method
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <returns>DTSFResult object</returns>
        protected override DTSFResult HandleOperationFailure(int errorCode)
        {
            var mnemonic = OperatinStatusMnemonic_Unknown;
            // Takes the first OperationStatus section and, within it, the first entry whose Key
            // equals errorCode. If either is missing, the unknown mnemonic stays, so errorCode 3
            // with no entry keyed 3 gives DT_OPERATIONSTATUS_UNKNOWN_V2 and ErrorDesc "3".
            var sectionData = this._metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.OperationStatus);
            if (sectionData != null)
            {
                var statusInfo = sectionData.StatusInfo.Find(e => e.Key == errorCode);
                if (statusInfo != null)
                {
                    mnemonic = statusInfo.Mnemonic;
                }
            }
            //Update test status
            UpdateTestStatus(mnemonic);

            // ErrorDesc carries the numeric code as text, not the mnemonic.
            return new DTSFResult() { Success = false, ErrorDesc = errorCode.ToString() };
        }
        #endregion Protected Methods
        #region Private Methods

        /// <summary>
        /// Sends the blocked selection as one DT_CMD_BLOCKDEVICE command with four fixed parameter
        /// slots.
        /// </summary>
        private void WriteBlockedDevice()
        {
            string _methodName = nameof(WriteBlockedDevice);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);

            Dictionary<string, object> args = new Dictionary<string, object>();
            // All four slots start at 0, so unused slots are still sent with a value.
            args.Add("DT_PARAM_BLOCKDEVICE_01", 0);
            args.Add("DT_PARAM_BLOCKDEVICE_02", 0);
            args.Add("DT_PARAM_BLOCKDEVICE_03", 0);
            args.Add("DT_PARAM_BLOCKDEVICE_04", 0);
            int index = 0;
            // IDs fill the slots in list order, and any fifth or later ID falls to the default
            // case and is dropped. For example, [7, 3] gives 01=7, 02=3, 03=0, 04=0.
            foreach (var id in m_BlockedDevicesList)
            {
                switch (index)
                {
                    case 0:
                        args["DT_PARAM_BLOCKDEVICE_01"] = id;
                        break;
                    case 1:
                        args["DT_PARAM_BLOCKDEVICE_02"] = id;
                        break;
                    case 2:
                        args["DT_PARAM_BLOCKDEVICE_03"] = id;
                        break;
                    case 3:
                        args["DT_PARAM_BLOCKDEVICE_04"] = id;
                        break;
                    default:
                        break;
                }
                index++;
            }
            this._dataService.Execute("DT_CMD_BLOCKDEVICE", args);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Sets each row's Checked to blockedAll: false by default for NONEALL, true for CHECKALL.
        /// With no rows built yet it does nothing.
        /// </summary>
        private void UpdateAll(bool blockedAll = false)
        {
            string _methodName = nameof(UpdateAll);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>();
                debugInput.Add(new Argument() { Name = nameof(blockedAll), Value = blockedAll, Type = "bool" });

                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }
            foreach (var item in m_gridItems)
            {
                item.Checked = blockedAll;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Creates one row per supported device, binds matching grid columns to GridItem properties
        /// and hands the rows to input.
        /// </summary>
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            string _methodName = nameof(BuildGridInputItems);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>();
                debugInput.Add(new Argument() { Name = nameof(input), Value = input, Type = nameof(DTSFGRidInput) });

                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }
            foreach (int deviceId in m_SupportDevicesList )
            {
                GridItem row = new GridItem();
                row.Id = deviceId.ToString();
                // The initial check comes from the stored blocked list, and Value shows the
                // translated yes or no for that initial state.
                row.Checked = m_BlockedDevicesList.Contains(deviceId);
                // The display name is looked up by a key ending in the device ID; ID 5 uses
                // DT_SETUP_BLOCK_DEVICE_NAME_5.
                row.Name = _metadataService.TranslationMetadata.Get("DT_SETUP_BLOCK_DEVICE_NAME_"+deviceId.ToString());
                row.Value = row.Checked ? _metadataService.TranslationMetadata.Get("TRANS_YES") : _metadataService.TranslationMetadata.Get("TRANS_NO");
                // The handler is attached after Checked and Value are set, so these initial
                // assignments never reach GridItem_PropertyChanged or alter m_BlockedDevicesList.
                row.PropertyChanged += GridItem_PropertyChanged;

                // m_gridItems is emptied before the grid is built, so a second build does not
                // repeat the earlier rows.
                m_gridItems.Add(row);
            }
            // Columns are matched by comparing their Name with translated header text. A column
            // that matches none of the three keeps its existing binding, and continue stops at the
            // first match.
            foreach (var column in input.Columns)
            {
                if (column.Name == _metadataService.TranslationMetadata.Get("TRANS_DT_SETUP_BLOCK_DEVICE_NAME"))
                {
                    column.BindingPropertyName = ColumnName1;
                    continue;
                }

                if (column.Name == _metadataService.TranslationMetadata.Get("TRANS_DT_SETUP_BLOCK_DEVICE_VALUE"))
                {
                    column.BindingPropertyName = ColumnValue;
                    continue;
                }

                if (column.Name == _metadataService.TranslationMetadata.Get(("TRANS_DT_SETUP_BLOCK_DEVICE_ICON")))
                {
                    column.BindingPropertyName = ColumnCheckBox;
                    continue;
                }
            }
            input.Items = m_gridItems;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }
        /// <summary>
        /// Keeps m_BlockedDevicesList in step with a row's check box and acts only on Checked
        /// notifications from a GridItem sender.
        /// </summary>
        private void GridItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string _methodName = nameof(GridItem_PropertyChanged);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> debugInput = new List<Argument>() { new Argument() { Name = nameof(e), Value = e, Type = nameof(System.ComponentModel.PropertyChangedEventArgs) } };
                string debugMsg = Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, debugInput, null, null);
                MsgLogger.Instance.WriteLine(debugMsg, LogLevel.DEBUG);
            }
            GridItem gridItem = sender as GridItem;

            if (gridItem != null)
            {
                if (e.PropertyName.Equals(ColumnCheckBox))
                {
                    // The row Id is the device ID text written by BuildGridInputItems, so
                    // Int32.Parse recovers it. Checking row "5" adds 5 once and unchecking removes
                    // it; a repeated notification with the same state changes nothing.
                    if (gridItem.Checked && !m_BlockedDevicesList.Contains(Int32.Parse(gridItem.Id)))
                    {
                        m_BlockedDevicesList.Add(Int32.Parse(gridItem.Id));
                    }else if (!gridItem.Checked && m_BlockedDevicesList.Contains(Int32.Parse(gridItem.Id)))
                    {
                        m_BlockedDevicesList.Remove(Int32.Parse(gridItem.Id));
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }


        /// <summary>
        /// Populates list of already blocked devices
        /// </summary>
        private void PopulateBlockedDevicesList()
        {
            string _methodName = nameof(PopulateBlockedDevicesList);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);

            // The list changes only when the read succeeds and the type is a nullable int array;
            // otherwise it keeps what it held, including IDs from earlier builds.
            IParameter parameter = _dataService.Read("DT_PARAM_BLOCKED_DEVICES", ReadWriteFlags.DTSF_FLAG, true);

            if (parameter != null && parameter.ReadStatus.Status == Status.SUCCESS &&
                parameter.DataType == ValueDataType.VT_NULLABLE_INT_ARRAY)
            {
                Parameter deviceParameter = parameter as Parameter;

                if (deviceParameter != null && deviceParameter.RawValue.Elements != null)
                {
                    foreach (ParameterValue item in deviceParameter.RawValue.Elements)
                    {
                        // Only IDs not already present are added, so repeated grid builds and IDs
                        // already added by check changes are not duplicated.
                        if (!m_BlockedDevicesList.Contains(item.ValueAs<int>()))
                            m_BlockedDevicesList.Add(item.ValueAs<int>());
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Populates list of current supported devices
        /// </summary>
        private void PopulateSupportedDevicesList()
        {
            string _methodName = nameof(PopulateSupportedDevicesList);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_ENTER_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);

            // Unlike the blocked read, this one expects an unsigned int array. Any other type, a
            // failed read or missing elements leaves the list empty after the clear in
            // PopulateGridInput, so the grid gets no rows.
            IParameter parameter = _dataService.Read("DT_PARAM_SUPPORTED_DEVICES", ReadWriteFlags.DTSF_FLAG, true);

            if (parameter != null && parameter.ReadStatus.Status == Status.SUCCESS &&
                parameter.DataType == ValueDataType.VT_NULLABLE_UINT_ARRAY)
            {
                Parameter deviceParameter = parameter as Parameter;

                if (deviceParameter != null)
                {
                    if (deviceParameter.RawValue?.Elements != null)
                    {
                        foreach (ParameterValue item in deviceParameter.RawValue.Elements)
                        {
                            // Each element is appended in read order without a duplicate check,
                            // converted by ValueAs<int>.
                            m_SupportDevicesList.Add(item.ValueAs<int>());
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, METHOD_EXIT_EVENT, _className, _methodName, null, null, null), LogLevel.DEBUG);
        }

        #endregion
    }
}
