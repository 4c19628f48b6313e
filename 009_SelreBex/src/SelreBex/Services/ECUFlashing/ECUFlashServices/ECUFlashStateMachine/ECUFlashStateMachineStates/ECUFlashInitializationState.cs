/*
 * Sets up a flash session as one state of the flashing state machine. When executed, it reports
 * the state as initiated and runs the base state's action on a worker thread. It then checks the
 * communication service: if it is connected, the data service is initialized and the state reports
 * completion at 100 of 100; otherwise the connection error code goes to the base class's error
 * transition. The constructor stores the service and config that the connection check reads later,
 * and each method brackets its work with debug log entries.
 */
namespace SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Applications.Core;
    using BaseServices.Services;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using Common;
    using Common.Models;
    using CommServices.Services.Comms;
    using DiagnosticFrameworkStateMachine;

    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        /// <summary>
        /// Set once in the constructor from the string table and passed as the class label in every
        /// log message this state writes.
        /// </summary>
        private string _className;
        private readonly ICommService _commService;
        /// <summary>
        /// Supplies the tool instance, ID and app version that OpenConnection hands to a UDS
        /// communication service.
        /// </summary>
        private readonly ECUFlashConnectionConfig _flashConnectionConfig;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashInitializationState(IDataService dataService, ICommService commService, ECUFlashConnectionConfig ecuFlashConnectionConfig, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _className = LocalizationHost.StringTable.pQo4rcSIDK(7670);
            // The class label and this method's message info come from the same table entry.
            string encryptedMsgInfo = LocalizationHost.StringTable.pQo4rcSIDK(7670);
            // The argument list is built only when DEBUG logging is enabled, so no allocations
            // happen for it otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Common.Models.Argument> args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument
                {
                    Name = LocalizationHost.StringTable.pQo4rcSIDK(5664),
                    Value = dataService,
                    Type = LocalizationHost.StringTable.pQo4rcSIDK(5690)
                });
                args.Add(new Common.Models.Argument
                {
                    Name = LocalizationHost.StringTable.pQo4rcSIDK(7728),
                    Value = commService,
                    Type = LocalizationHost.StringTable.pQo4rcSIDK(7754)
                });
                args.Add(new Common.Models.Argument
                {
                    Name = LocalizationHost.StringTable.pQo4rcSIDK(7042),
                    Value = ecuFlashConnectionConfig,
                    Type = LocalizationHost.StringTable.pQo4rcSIDK(7094)
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LocalizationHost.StringTable.pQo4rcSIDK(286), _className, encryptedMsgInfo, args, null, null), LogLevel.DEBUG);
            }
            // OpenConnection reads both fields, so ExecuteAction relies on the constructor having
            // stored them.
            _commService = commService;
            _flashConnectionConfig = ecuFlashConnectionConfig;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LocalizationHost.StringTable.pQo4rcSIDK(306), _className, encryptedMsgInfo, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Returns true only when the service reports IsConnected and the data service initializes
        /// without throwing. It returns false if the service is disconnected or if any step inside
        /// the try throws; such an exception is logged and not rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool OpenConnection()
        {
            string encryptedMsgInfo = LocalizationHost.StringTable.pQo4rcSIDK(7782);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LocalizationHost.StringTable.pQo4rcSIDK(286), _className, encryptedMsgInfo, null, null, null), LogLevel.DEBUG);
            bool bRetVal = false;
            // Both progress events in this method report INPROGRESS at 0 of 100, before and after
            // the connection check.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 0.0, 100.0, null));
            try
            {
                // The as-cast yields null for services that are not UDS services, so those skip
                // tool details and go straight to the connection check.
                IUDSCommService udsCommService = _commService as IUDSCommService;
                if (udsCommService != null)
                {
                    udsCommService.SetToolDetails(_flashConnectionConfig.ToolInstance, _flashConnectionConfig.ToolID, _flashConnectionConfig.ToolAppVersion);
                }
                if (_commService.IsConnected)
                {
                    // Casting null to the dictionary type picks the Initialize overload that takes
                    // a Dictionary<string, ICommService>.
                    _dataService.Initialize((Dictionary<string, ICommService>)null);
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }
            catch
            {
                // bRetVal can only become true after Initialize returns, so the value logged here
                // is always false.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.EXCEPTION, LocalizationHost.StringTable.pQo4rcSIDK(7814), _className, encryptedMsgInfo, null, new ReturnValue
                {
                    Value = bRetVal,
                    Type = LocalizationHost.StringTable.pQo4rcSIDK(1176)
                }, null), LogLevel.EXCEPTION);
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 0.0, 100.0, null));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LocalizationHost.StringTable.pQo4rcSIDK(286), _className, encryptedMsgInfo, null, new ReturnValue
            {
                Value = bRetVal,
                Type = LocalizationHost.StringTable.pQo4rcSIDK(1176)
            }, null), LogLevel.DEBUG);
            return bRetVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // Any exception from base.ExecuteAction or the connection check escapes this method,
            // because only OpenConnection catches exceptions.
            string encryptedMsgInfo = LocalizationHost.StringTable.pQo4rcSIDK(10070);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Common.Models.Argument> list = new List<Common.Models.Argument>();
                list.Add(new Common.Models.Argument
                {
                    Name = LocalizationHost.StringTable.pQo4rcSIDK(10100),
                    Value = inputActionData,
                    Type = LocalizationHost.StringTable.pQo4rcSIDK(10044)
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LocalizationHost.StringTable.pQo4rcSIDK(286), _className, encryptedMsgInfo, list, null, null), LogLevel.DEBUG);
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INITIATED, 0.0, 100.0, null));
            // Result blocks the worker thread until the base action finishes, and the await keeps
            // the connection check from starting before then.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // The code stays NO_ERROR unless OpenConnection fails, so the branch below picks
            // between exactly these two outcomes.
            FlashServiceErrorCodes flashServiceErrorCodes = FlashServiceErrorCodes.NO_ERROR;
            if (this.OpenConnection())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 0.0, 100.0, null));
            }
            else
            {
                flashServiceErrorCodes = FlashServiceErrorCodes.ECU_FLASH_CONNECTION_ERROR;
            }
            if (flashServiceErrorCodes == FlashServiceErrorCodes.NO_ERROR)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.COMPLETED, 100.0, 100.0, null));
            }
            else
            {
                // On failure no COMPLETED event is raised here; the base class receives
                // ECU_FLASH_CONNECTION_ERROR and handles the move to the complete state.
                OnErrorTransitToCompleteState(flashServiceErrorCodes);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LocalizationHost.StringTable.pQo4rcSIDK(306), _className, encryptedMsgInfo, null, new ReturnValue
            {
                Value = _outputActionData,
                Type = LocalizationHost.StringTable.pQo4rcSIDK(10044)
            }, null), LogLevel.DEBUG);
            // This method never assigns _outputActionData, so it returns whatever the base action
            // or the error transition left in it.
            return _outputActionData;
        }
    }
}
