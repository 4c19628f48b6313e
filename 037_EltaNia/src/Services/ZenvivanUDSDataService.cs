/*
 * Extends the UDS data service with rule checks for reading and writing parameters, a
 * password-domain access model, and a save-configuration routine with its result dialog. Read and
 * write checks run access and TIS tests first, then virtual service-rule hooks that never block
 * here. GetRule loads rules from system metadata by their type string and caches them in Rules.
 * Limit validation picks the strictest low and high limit rule of a parameter; each operand is a
 * constant, another parameter, or a two-parameter expression. Password state lives in shared
 * collections that RefreshSupportedEnabledPasswordOnConnection rebuilds, the lock and unlock
 * methods change, and AccessTo reads.
 */
using EltaNia.Models.Rules;
using EltaNia.Services.Comms;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static Common.Models.Conversions;

namespace EltaNia.Services
{
	public partial class ZenvivanUDSDataService : UDSDataService, IZenvivanUDSDataService
	{
		/// <summary>
		/// Class-name text passed to BuildLogMsg in every log entry this class writes; both
		/// constructors set it to the same value.
		/// </summary>
		private string CN;
		/// <summary>
		/// TIS IDs that IsTISSupported and IsTISSupportedAndEnabled test first; an ID missing here
		/// makes the TIS unsupported whatever its enable parameter or parent says.
		/// </summary>
		protected List<int> _supportedTISIDs;
		protected Dictionary<string, IRule> _rules;
		/// <summary>
		/// Enabled domains not yet unlocked. ChecdDomainLocked treats a domain as open only when it
		/// is enabled and absent from this list. LockSecurityDomain adds to it;
		/// UnLockSecurityDomain and RemoveDisabledPassword remove from it.
		/// </summary>
		protected List<SecurityDomain> _lockedSecurityDomains;
		/// <summary>
		/// Filled by ReadSupportedPassword. RefreshSupportedEnabledPasswordOnConnection locks only
		/// enabled domains that also appear here, and locks nothing when this list is empty.
		/// </summary>
		protected List<SecurityDomain> _supportedPasswordTypesList;
		/// <summary>
		/// Replaced with a new list, not cleared, by ReadEnabledPassword. IsEnabled and
		/// ChecdDomainLocked read it, so a domain missing here is treated as having no password.
		/// </summary>
		protected List<SecurityDomain> _enabledPasswordTypesList;
		/// <summary>
		/// Password last given for each unlocked domain. UnLockSecurityDomain overwrites an
		/// existing entry, and ValidateUnlockedDomainPasswords replays each entry through
		/// ValidatePassword.
		/// </summary>
		protected Dictionary<SecurityDomain, string> _unLockedSecurityDomainsPasswordDictionary;
		protected EltaNia.Models.Helper.ComplexRuleEvaluator _complexRuleEvaluator;

		/// <summary>
		/// Source of rule metadata for GetRule. It stays null when the three-argument constructor
		/// is used, and its setter is private, so only the constructors set it.
		/// </summary>
		public ZenvivanSystemMetadataService SystemMetadataService { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Leaves SystemMetadataService null, so GetRule can return only rules already in Rules;
		/// looking up any other ID throws inside its try and yields null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ZenvivanUDSDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
			: base(service, metadataService, unitGroup)
		{
			CN = "ZenvivanUDSDataService";
			SystemMetadataService = null;
		}

		/// <summary>
		/// Same as the three-argument constructor, but keeps the system metadata service that
		/// GetRule needs to load rules not yet cached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ZenvivanUDSDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup, ZenvivanSystemMetadataService systemMetadataService)
			: base(service, metadataService, unitGroup)
		{
			CN = "ZenvivanUDSDataService";
			SystemMetadataService = systemMetadataService;
		}

		/// <summary>
		/// Runs the product's save-configuration routine up to RetryCount times, sleeping DelayTime
		/// milliseconds after each failure, then shows a success or failure dialog. It returns null
		/// without a dialog when the product configuration lacks the definition; otherwise it
		/// returns the last response. With RetryCount 0 the loop never runs, so the failure dialog
		/// appears and null is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<RoutineResponse> SaveConfigurationData()
		{
			RoutineResponse response = null;
			// The null-conditional access turns missing system metadata into a null config instead
			// of an exception.
			var config = MetadataService.SystemMetadata.GetSystemMetadata<SystemMetadata>(MetadataService.ProductId)?.ProductConfiguration;

			if (config == null || config.SaveConfigurationData == null)
			{
				MsgLogger.Instance.LogMeassage($"{nameof(SaveConfigurationData)}: Missing Save Configuration Data definitions in product configuration, unable to proceed.", LogLevel.Warning);
				return null;
			}

			SaveConfigData configInfo = config.SaveConfigurationData;
			bool isProcessOk = false;

			// The retry loop blocks in Thread.Sleep, so it runs on a pool thread that the caller
			// awaits.
			await Task.Run(() =>
			{
				for (int retries = 0; retries < configInfo.RetryCount; retries++)
				{
					// The routine name is the fixed prefix followed by the configured Id; an Id of
					// 7 gives "ResetLRD7".
					response = Execute($"ResetLRD{config.SaveConfigurationData.Id}", null);

					if (response.IsSuccesful)
					{
						// isProcessOk is set only on success. response keeps the last attempt
						// either way, so after three failed tries it holds the third failure.
						isProcessOk = response.IsSuccesful;
						break;
					}

					// The sleep also follows the last failed attempt, so a full failure spends
					// RetryCount × DelayTime milliseconds waiting on top of the calls themselves.
					Thread.Sleep(configInfo.DelayTime);
				}
			});

			if (isProcessOk)
			{
				// OperationDelayTime becomes the wait before the success dialog's Result is set to
				// Ok. The failure call below keeps the default, which goes unused because the wait
				// runs only on success.
				await DisplaySaveChangesMessage(isProcessOk, MetadataService.TranslationMetadata.Get("SAVE_CONFIG_DATA_SUCCESS_TITLE"), MetadataService.TranslationMetadata.Get("SAVE_CONFIG_DATA_SUCCESS_MSG"), configInfo.OperationDelayTime);
			}
			else
			{
				await DisplaySaveChangesMessage(isProcessOk, MetadataService.TranslationMetadata.Get("SAVE_CONFIG_DATA_FAILED_TITLE"), MetadataService.TranslationMetadata.Get("SAVE_CONFIG_DATA_FAILED_MSG"));
			}

			return response;
		}

		/// <summary>
		/// Shows a dialog built from the context while a pool task runs. On failure the dialog is
		/// an error with an Ok button. On success it is an informational, indeterminate progress
		/// dialog with no buttons, and the task sets the context's Result to Ok once
		/// expectedOperationExecutionDelayMilSec has passed (15000 ms by default). The method
		/// finishes only after that task does.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task DisplaySaveChangesMessage(bool routineResult, string titleMsg, string message, int expectedOperationExecutionDelayMilSec = 15000)
		{
			// Resolves the dialog service from the application's service locator under an empty
			// key.
			var saveConfigDataDialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>("");
			DialogContext configResultMessageDialogCntx;

			if (routineResult == false)
			{
				configResultMessageDialogCntx = new DialogContext(message, MessageType.Error, ResultSelectionOptions.Ok, DialogResult.Ok);
			}
			else
			{
				configResultMessageDialogCntx = new DialogContext(message, MessageType.Information, ResultSelectionOptions.None, DialogResult.None)
				{
					ShowProgress = true,
					IsProgressIndeterminate = true
				};
			}

			configResultMessageDialogCntx.Title = titleMsg;
			var configResultMsgDialog = saveConfigDataDialogService.CreateDialog(configResultMessageDialogCntx);

			// Started before ShowDialog so the delay runs while the dialog is displayed; on the
			// failure path the task returns at once.
			Task internalTask = Task.Run(() =>
			{
				if (routineResult == true)
				{
					Thread.Sleep(expectedOperationExecutionDelayMilSec);

					configResultMessageDialogCntx.Result = DialogResult.Ok;
				}

				return true;
			});

			configResultMsgDialog.ShowDialog();

			// Awaiting after ShowDialog means that, on success, the method does not finish before
			// the delay has elapsed.
			await internalTask;
		}

		/// <summary>
		/// Decides whether paramID may be read. A blocking TIS check wins first, then the service
		/// read rules, whose hook reports the blocking rule ID through a ref string. An exception
		/// is logged, and the parameter is then reported as not blocked, the same as when neither
		/// check blocks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override RuleEvaluationResult CheckReadRules(string paramID)
		{
			string MethodName = "CheckReadRules";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "paramID",
						Value = paramID,
						Type = "string"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			try
			{
				// Check if parameter TIS is supported and enabled.
				if (IsTISReadRulesBlocking(paramID))
				{
					var tisResult = new RuleEvaluationResult
					{
						IsBlocking = true,
						BlockingRuleType = BlockingRuleType.TISReadRule
					};

					MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "RuleEvaluationResult", Value = tisResult }), LogLevel.DbgL4PubMethEntry);
					return tisResult;
				}

				// Starts empty, so a hook that blocks without naming a rule yields an empty
				// BlockingRuleID.
				string blockingRuleID = "";
				if (CheckServiceReadRules(paramID, ref blockingRuleID))
				{
					var serviceResult = new RuleEvaluationResult
					{
						IsBlocking = true,
						BlockingRuleType = BlockingRuleType.ServiceReadRule,
						BlockingRuleID = blockingRuleID
					};

					MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "RuleEvaluationResult", Value = serviceResult }), LogLevel.DbgL4PubMethEntry);
					return serviceResult;
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, FunctionCallType.CallTypeException, CN, MethodName, null, null, ex), LogLevel.Error);
			}

			// Reached when neither check blocks or when one of them threw.
			var result = new RuleEvaluationResult
			{
				IsBlocking = false
			};

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "RuleEvaluationResult", Value = result }), LogLevel.DbgL4PubMethEntry);
			return result;
		}

		/// <summary>
		/// Checks Controller access, then the TIS, then the service write rules, and returns at the
		/// first that blocks. A write-rule block comes back as a ZenvivanRuleEvaluationResult
		/// carrying the rule object from GetRule and the limiting value the hook reported.
		/// Exceptions are logged and give a non-blocking result.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual RuleEvaluationResult CheckWriteRules(string paramID)
		{
			try
			{
				// Without Controller access nothing is writable, so this test comes before any TIS
				// or rule lookup.
				if (!AccessTo(SecurityDomain.Controller))
				{
					return new RuleEvaluationResult
					{
						IsBlocking = true,
						BlockingRuleType = BlockingRuleType.ToolUnlock
					};
				}
				// Check if parameter TIS is supported and enabled.
				if (IsTISReadRulesBlocking(paramID))
				{
					return new RuleEvaluationResult
					{
						IsBlocking = true,
						BlockingRuleType = BlockingRuleType.TISReadRule
					};
				}

				string blockingValue = "";
				string blockingRuleID = "";
				if (CheckServiceWriteRules(paramID, ref blockingRuleID, ref blockingValue))
				{
					// GetRule may return null for an unknown ID or a failed load; the result is
					// then still blocking, with a null BlockingRule.
					var blockingRule = GetRule(blockingRuleID);
					return new ZenvivanRuleEvaluationResult
					{
						IsBlocking = true,
						BlockingRule = blockingRule,
						BlockingRuleType = BlockingRuleType.ServiceReadRule,
						BlockingRuleID = blockingRuleID,
						LimitingValue = blockingValue
					};
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}

			return new RuleEvaluationResult
			{
				IsBlocking = false
			};
		}

		/// <summary>
		/// A TIS passes when its ID is in _supportedTISIDs, its own enable parameter reads
		/// non-zero, and each ancestor passes too. An ancestor with no enable parameter is checked
		/// only for support through IsTISSupported. An ancestor that has one goes through this
		/// method again, so the walk reaches the root.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual bool IsTISSupportedAndEnabled(FTIS ftis)
		{
			if (!_supportedTISIDs.Contains(ftis.ID))
			{
				return false;
			}
			else
			{
				// If this read returns null or does not succeed, the default below stands.
				IParameter enable = Read(ftis.EnableParameter, ReadWriteFlags.Display, true);
				// The default of 1 makes an unreadable enable parameter count as enabled; only a
				// successfully read 0 disables the TIS.
				var enableValue = 1.0;
				if (enable != null && enable.ReadStatus.Status == Status.Success)
				{
					// Uses the unsaved value when there is one, so an edit of the enable parameter
					// to 0 disables the TIS before it is written. Example: controller value 1 with
					// unsaved value 0 gives false.
					enableValue = GetDirtyValue((Parameter)enable).ValueAs<double>();
				}

				if (enableValue != 0)
				{
					if (ftis.Parent == null)
					{
						return true;
					}
					else if (string.IsNullOrWhiteSpace(ftis.Parent.EnableParameter))
					{
						return IsTISSupported(ftis.Parent);
					}
					else
					{
						return IsTISSupportedAndEnabled(ftis.Parent);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks only support. The TIS's own enable parameter is not read, but its ancestors are
		/// walked with the same rule as in IsTISSupportedAndEnabled, so an ancestor whose enable
		/// value is 0 still makes this false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsTISSupported(FTIS ftis)
		{
			string MethodName = "IsTISSupported";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "ftis",
						Value = ftis,
						Type = "FTIS"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			if (!_supportedTISIDs.Contains(ftis.ID))
			{
				// An unsupported ID is logged at error level together with the false return value.
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, FunctionCallType.CallTypeError, CN, MethodName, null, new ReturnValue { Type = "bool", Value = false }), LogLevel.Error);
				return false;
			}

			bool retVal = false;
			if (ftis.Parent == null)
			{
				retVal = true;
			}
			else if (string.IsNullOrWhiteSpace(ftis.Parent.EnableParameter))
			{
				retVal = IsTISSupported(ftis.Parent);
			}
			else
			{
				retVal = IsTISSupportedAndEnabled(ftis.Parent);
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "bool", Value = retVal }), LogLevel.DbgL4PubMethEntry);
			return retVal;
		}

		/// <summary>
		/// Returns the cached rule when Rules has ruleId. Otherwise it loads the rule metadata and
		/// deserializes its JSON according to the Type string: "SimpleRule", "LimitRule",
		/// "ComplexRule", or anything else as Rule. Only non-null results are cached, so a missing
		/// or failing rule is looked up again on the next call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override IRule GetRule(string ruleId)
		{
			string MethodName = "GetRule";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "ruleId",
						Value = ruleId,
						Type = "string"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			if (Rules.ContainsKey(ruleId))
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "IRule", Value = Rules[ruleId] }), LogLevel.DbgL4PubMethEntry);
				return Rules[ruleId];
			}

			IRule retVal = null;

			try
			{
				// With the three-argument constructor SystemMetadataService is null, so this
				// throws into the catch below and the result is null.
				RuleMetadata ruleMetadata = this.SystemMetadataService.GetRuleMetadata(ruleId);

				if (ruleMetadata != null)
				{
					// The Type comparison is exact and case-sensitive; "limitrule" falls through
					// to the generic Rule branch.
					if (ruleMetadata.Type.Equals("SimpleRule"))
					{
						retVal = JsonConvert.DeserializeObject<SimpleRule>(ruleMetadata.Rule);
					}
					else if (ruleMetadata.Type.Equals("LimitRule"))
					{
						retVal = JsonConvert.DeserializeObject<LimitRule>(ruleMetadata.Rule);
					}
					else if (ruleMetadata.Type.Equals("ComplexRule"))
					{
						retVal = JsonConvert.DeserializeObject<ComplexRule>(ruleMetadata.Rule);
					}
					else
					{
						retVal = JsonConvert.DeserializeObject<Rule>(ruleMetadata.Rule);
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, FunctionCallType.CallTypeException, CN, MethodName, null, null, ex), LogLevel.Error);
				// Also covers JSON that fails to deserialize; such a rule is not cached.
				retVal = null;
			}

			if (retVal != null)
			{
				// Caches the loaded rule, so later calls for the same ID return this same object.
				Rules.Add(ruleId, retVal);
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "IRule", Value = retVal }), LogLevel.DbgL4PubMethEntry);
			return retVal;
		}


		/// <summary>
		/// Access follows a chain. Vehicle is open when its password is not enabled or has been
		/// unlocked; Controller when it is unlocked or Vehicle is open; Service when it is unlocked
		/// or Controller is open. Unknown domains give false. Example: with Vehicle and Controller
		/// both enabled and locked, Vehicle and Controller are false. Service is false too, even
		/// though its own password is not enabled, because it is neither unlocked nor reached
		/// through Controller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool AccessTo(SecurityDomain passwordType)
		{
			string MethodName = "AccessTo";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "passwordType",
						Value = passwordType,
						Type = "SecurityDomain"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			bool retVal = false;
			switch (passwordType)
			{
				case SecurityDomain.Vehicle:
					// Both tests read _enabledPasswordTypesList: the first is true when Vehicle is
					// not enabled, the second when it is enabled but not in the locked list.
					if (CheckDomainSupported(SecurityDomain.Vehicle) || ChecdDomainLocked(SecurityDomain.Vehicle))
					{
						retVal = true;
					}
					break;
				case SecurityDomain.Controller:
					// The recursion only moves down the chain toward Vehicle, which does not
					// recurse, so it ends.
					if (ChecdDomainLocked(SecurityDomain.Controller) || AccessTo(SecurityDomain.Vehicle))
					{
						retVal = true;
					}
					break;
				case SecurityDomain.Service:
					if (ChecdDomainLocked(SecurityDomain.Service) || AccessTo(SecurityDomain.Controller))
					{
						retVal = true;
					}
					break;
				case SecurityDomain.OEM:
					// OEM and Torlalor inherit Controller access only when their own password is
					// not enabled; once enabled they need their own unlock.
					if (ChecdDomainLocked(SecurityDomain.OEM) || (CheckDomainSupported(SecurityDomain.OEM) && AccessTo(SecurityDomain.Controller)))
					{
						retVal = true;
					}
					break;
				case SecurityDomain.Torlalor:
					if (ChecdDomainLocked(SecurityDomain.Torlalor) || (CheckDomainSupported(SecurityDomain.Torlalor) && AccessTo(SecurityDomain.Controller)))
					{
						retVal = true;
					}
					break;
				case SecurityDomain.Dorvodor:
					// Dorvodor is always accessible regardless of password state.
					retVal = true;
					break;
				default:
					retVal = false;
					break;
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null, new ReturnValue { Type = "bool", Value = retVal }), LogLevel.DbgL4PubMethEntry);
			return retVal;
		}

		/// <summary>
		/// Tries the ZenvivanUDSCommsService cast first, and ?? calls the sim service only when
		/// that cast is null. A comm service of neither type makes the second call throw
		/// NullReferenceException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
		{
			// A simulated controller (a demo system or a saved image) answers through its sim comm service.
			return (CommService as ZenvivanUDSCommsService)?.GotoExtendedDiagnosticSession(timeoutMilliSeconds) ?? (CommService as SimServices.Services.Comms.SimCommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
		}

		/// <summary>
		/// Rebuilds password state for a new connection. It empties the enabled list, the stored
		/// passwords and the locked list, calls the two read hooks, then locks each enabled domain
		/// that is also supported. Afterwards no enabled, supported domain counts as unlocked until
		/// UnLockSecurityDomain runs. An enabled domain that is not supported is not locked, so
		/// ChecdDomainLocked treats it as open. An exception is logged and ends the refresh where
		/// it occurred.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshSupportedEnabledPasswordOnConnection()
		{
			string MethodName = "RefreshSupportedEnabledPasswordOnConnection";

			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName), LogLevel.DbgL4PubMethEntry);
			}

			try
			{
				_enabledPasswordTypesList = new List<SecurityDomain>();
				// Stored passwords are dropped, so each domain must be unlocked again on a new
				// connection.
				_unLockedSecurityDomainsPasswordDictionary.Clear();
				_lockedSecurityDomains.Clear();

				// Reads All Supported Password in ECU
				ReadSupportedPassword();
				// Runs after ReadSupportedPassword and the clears; the loop below reads the lists
				// these two hooks fill.
				ReadEnabledPassword();
				if (_supportedPasswordTypesList.Count > 0)
				{
					// Lock all the enabled domains
					foreach (var password in _enabledPasswordTypesList)
					{
						if (_supportedPasswordTypesList.Contains(password))
						{
							LockSecurityDomain(password);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, FunctionCallType.CallTypeException, CN, MethodName, null, null, ex), LogLevel.Error);
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName), LogLevel.DbgL4PubMethEntry);
		}

		/// <summary>
		/// Accepts every password here; ValidateUnlockedDomainPasswords, its caller in this class,
		/// ignores the result.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual bool ValidatePassword(int domain, string password)
		{
			return true;
		}

		/// <summary>
		/// Turns off the password of the domain on the controller; the family that knows the
		/// controller's routine for it overrides this, and without one nothing is reset.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual bool ResetPassword(int domain)
		{
			return false;
		}

		/// <summary>
		/// Sets the password of the domain on the controller; as ResetPassword, the family's
		/// routine does the work.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual bool SetUserPassword(int domain, string password)
		{
			return false;
		}

		/// <summary>
		/// Prefers a pending unsaved value over the value read from the controller, so rule checks
		/// see what the user entered but has not yet written.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ParameterValue GetDirtyValue(Parameter parameter)
		{
			if (parameter.HasUnsavedValue)
			{
				return parameter.UnsavedValue;
			}
			else
			{
				return parameter.RawValue;
			}
		}

		/// <summary>
		/// The parameter metadata here names no TIS, so no TIS blocks; families whose metadata
		/// does override this.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool IsTISReadRulesBlocking(string id)
		{
			return false;
		}

		/// <summary>
		/// Base hook: never blocks and leaves both ref strings as the caller set them;
		/// CheckWriteRules reads them only when this returns true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool CheckServiceWriteRules(string pid, ref string blockingRule, ref string blockingValue)
		{
			return false;
		}

		/// <summary>
		/// The limit rules among the rules that the parameter's metadata names.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual List<LimitRule> GetLimitRules(string paramId)
		{
			// Null properties or a null Rules list give an empty list. IDs that GetRule cannot
			// resolve become null and are dropped by OfType, as are rules of other types.
			return (GetProperties(paramId)?.Rules ?? new List<string>()).Select(GetRule).OfType<LimitRule>().ToList();
		}

		/// <summary>
		/// Base hook: never blocks; CheckReadRules uses blockingRule only when this returns true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool CheckServiceReadRules(string did, ref string blockingRule)
		{
			return false;
		}

		/// <summary>
		/// Passes each stored domain password to ValidatePassword and ignores the result. The loop
		/// runs over a copy made by ToDictionary, so an override that locks or removes a domain
		/// during validation does not break enumeration of the live dictionary.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ValidateUnlockedDomainPasswords()
		{
			string MethodName = "ValidateUnlockedDomainPasswords";

			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName), LogLevel.DbgL4PubMethEntry);
			}

			if (_unLockedSecurityDomainsPasswordDictionary != null && _unLockedSecurityDomainsPasswordDictionary.Count() > 0)
			{
				foreach (KeyValuePair<SecurityDomain, string> kvp in _unLockedSecurityDomainsPasswordDictionary.ToDictionary(x => x.Key, x => x.Value))
				{
					ValidatePassword((int)kvp.Key, kvp.Value);
				}
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName), LogLevel.DbgL4PubMethEntry);
		}

		/// <summary>
		/// The base version leaves no domain supported, so
		/// RefreshSupportedEnabledPasswordOnConnection locks nothing unless an override fills this
		/// list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void ReadSupportedPassword()
		{
			_supportedPasswordTypesList = new List<SecurityDomain>();
		}

		/// <summary>
		/// Moves a domain from locked to unlocked and records its password, overwriting any earlier
		/// one; the entry log masks the password.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void UnLockSecurityDomain(SecurityDomain domain, string password)
		{
			string MethodName = "UnLockSecurityDomain";

			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "domain",
						Value = domain,
						Type = "SecurityDomain"
					},
					new Argument
					{
						Name = "password",
						Value = "****",
						Type = "string"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			if (_lockedSecurityDomains.Contains(domain))
			{
				_lockedSecurityDomains.Remove(domain);
			}

			if (_unLockedSecurityDomainsPasswordDictionary.ContainsKey(domain))
			{
				_unLockedSecurityDomainsPasswordDictionary[domain] = password;
			}
			else
			{
				_unLockedSecurityDomainsPasswordDictionary.Add(domain, password);
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName), LogLevel.DbgL4PubMethEntry);
		}

		/// <summary>
		/// Forgets a domain in both the locked list and the password dictionary. The enabled list
		/// is left as it is, so ChecdDomainLocked afterwards sees an enabled, unlisted domain as
		/// open.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void RemoveDisabledPassword(SecurityDomain securityDomain)
		{
			string MethodName = "RemoveDisabledPassword";

			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "securityDomain",
						Value = securityDomain,
						Type = "SecurityDomain"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			if (_lockedSecurityDomains.Contains(securityDomain))
			{
				_lockedSecurityDomains.Remove(securityDomain);
			}

			if (_unLockedSecurityDomainsPasswordDictionary.ContainsKey(securityDomain))
			{
				_unLockedSecurityDomainsPasswordDictionary.Remove(securityDomain);
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName), LogLevel.DbgL4PubMethEntry);
		}

		/// <summary>
		/// Adds the domain to the locked list at most once and drops any stored password.
		/// Dictionary.Remove returns false for an absent key, so locking an already locked domain
		/// changes nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void LockSecurityDomain(SecurityDomain passwordType)
		{
			string MethodName = "LockSecurityDomain";

			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "passwordType",
						Value = passwordType,
						Type = "SecurityDomain"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			if (!_lockedSecurityDomains.Contains(passwordType))
			{
				_lockedSecurityDomains.Add(passwordType);
			}

			_unLockedSecurityDomainsPasswordDictionary.Remove(passwordType);

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName), LogLevel.DbgL4PubMethEntry);
		}

		/// <summary>
		/// Reads the password types which are enabled in ECU
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual List<SecurityDomain> ReadEnabledPassword()
		{
			// The base version reports no enabled passwords and replaces the field with a new
			// empty list, so a list a caller obtained earlier no longer tracks the field.
			_enabledPasswordTypesList = new List<SecurityDomain>();
			return _enabledPasswordTypesList;
		}

		/// <summary>
		/// Returns the live list, not a copy; a caller that changes it alters the lock state that
		/// AccessTo reads.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SecurityDomain> GetLockedToolSecurityDomains()
		{
			return _lockedSecurityDomains;
		}

		/// <summary>
		/// Gets the enabled password list.
		/// </summary>
		/// <returns>The enable password list.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SecurityDomain> GetEnablePasswordList()
		{
			// Also the live list, not a copy; IsEnabled and ChecdDomainLocked read it through this
			// method.
			return _enabledPasswordTypesList;
		}

		/// <summary>
		/// Gets the supported password list.
		/// </summary>
		/// <returns>The supported password list.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SecurityDomain> GetSupportedPasswordList()
		{
			// Live list that ReadSupportedPassword fills.
			return _supportedPasswordTypesList;
		}

		/// <summary>
		/// This Function Checks Dependencies having the following services:DiagnosticSessionControl,WriteMemoryByAddress,EraseMemory,EcuReset(Hard)
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CheckProgrammingDependencies(short timeoutMilliSeconds = 500)
		{
			string MethodName = "CheckProgrammingDependencies";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "timeoutMilliSeconds",
						Value = timeoutMilliSeconds,
						Type = "ushort"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			// Delegates to the byte-array overload with a fixed two-byte argument and the same
			// timeout; this method only adds entry and exit logging.
			bool retVal = CheckProgrammingDependencies(new Byte[] { 0xFF, 0x01 }, timeoutMilliSeconds);

			// Log method exit
			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null,
				new ReturnValue { Type = "bool", Value = retVal }), LogLevel.DbgL4PubMethEntry);

			return retVal;
		}

		/// <summary>
		/// Resets the ECU by sending Service0x11_EcuReset with resetType(0x01).
		/// </summary>
		/// <param name="timeoutMilliSeconds">Time Out  Default 100</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool ECUReset(short timeoutMilliSeconds = 100)
		{
			string MethodName = "ECUReset";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "timeoutMilliSeconds",
						Value = timeoutMilliSeconds,
						Type = "ushort"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			// Passes reset type 1 and the timeout to the two-argument overload; this method only
			// adds entry and exit logging.
			bool retVal = ECUReset(1, timeoutMilliSeconds);

			// Log method exit
			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null,
				new ReturnValue { Type = "bool", Value = retVal }), LogLevel.DbgL4PubMethEntry);

			return retVal;
		}

		/// <summary>
		/// Checks newValue against the strictest low limit (the highest), then, if that did not
		/// block, against the strictest high limit (the lowest). Example: low limits 10 and 20 with
		/// high limits 100 and 80 give bounds of 20 and 80. "15" blocks on the low rule with
		/// LimitingValue "20", "90" blocks on the high rule with "80", and "50" passes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ZenvivanRuleEvaluationResult ValidateParameterLimitRules(string pID, string newValue)
		{
			string MethodName = "ValidateParameterLimitRules";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "paramId",
						Value = pID,
						Type = "string"
					},
					new Argument
					{
						Name = "newValue",
						Value = newValue,
						Type = "string"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			ZenvivanRuleEvaluationResult result = new ZenvivanRuleEvaluationResult();

			try
			{
				Double nValue;
				// The TryParse result is ignored, so text that does not parse, such as "abc", is
				// checked as 0.
				Double.TryParse(newValue, out nValue);

				IParameter lowParameter = null;
				IParameter highParameter = null;
				// A limit stays at -1 when its side has no rule; the null rule checks below keep
				// that value out of any comparison.
				Double lowLimitValue = -1;
				Double highLimitValue = -1;

				LimitRule lowLimit = BuildLowLimit(pID, ref lowParameter, ref lowLimitValue);
				LimitRule highLimit = BuildHighLimit(pID, ref highParameter, ref highLimitValue);

				if (lowLimit != null)
				{
					if (lowLimitValue > nValue)
					{
						result.IsBlocking = true;
						result.BlockingRuleID = lowLimit.Id;
						result.BlockingRuleType = BlockingRuleType.LimitMinRefLibRule;
						result.BlockingRule = lowLimit;
						result.LimitingValue = lowLimitValue.ToString();
						result.LimitingParameter = lowParameter;
					}
				}
				// A low-limit block skips the high check, so the result names at most one rule.
				if (result.IsBlocking != true && highLimit != null)
				{
					if (nValue > highLimitValue)
					{
						result.IsBlocking = true;
						result.BlockingRuleID = highLimit.Id;
						result.BlockingRuleType = BlockingRuleType.LimitMinRefLibRule;
						result.BlockingRule = highLimit;
						result.LimitingValue = highLimitValue.ToString();
						result.LimitingParameter = highParameter;
					}

					// Log method exit
					MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null,
						new ReturnValue { Type = "ZenvivanRuleEvaluationResult", Value = result }), LogLevel.DbgL4PubMethEntry);

					// This return is taken whenever a high limit exists; without one, the method
					// falls through to the same log and return below.
					return result;
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, FunctionCallType.CallTypeException, CN, MethodName, null, null, ex), LogLevel.Error);
			}

			// Log method exit
			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null,
				new ReturnValue { Type = "ZenvivanRuleEvaluationResult", Value = result }), LogLevel.DbgL4PubMethEntry);

			return result;
		}

		/// <summary>
		/// Typed form of GetDirtyValue: the unsaved value when present, otherwise the raw
		/// controller value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected T GetEffectiveValueAs<T>(IParameter parameter)
		{
			string MethodName = "GetEffectiveValueAs";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "parameter",
						Value = parameter,
						Type = "IParameter"
					}

				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			T retVal = parameter.HasUnsavedValue ? parameter.UnsavedValueAs<T>() : parameter.RawValueAs<T>();

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null,
				new ReturnValue { Type = "T", Value = retVal }), LogLevel.DbgL4PubMethEntry);

			return retVal;
		}

		/// <summary>
		/// True only when the part-number parameter was read successfully and its display text
		/// matches the dictionary's "PartNumber" entry, ignoring case; a missing key gives false.
		/// The dictionary itself must not be null, because nothing here catches the resulting
		/// exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected bool EvaluatePartNumberCompatibility(IParameter parameterPN, Dictionary<string, string> compatibilityCheckParameters)
		{
			string MethodName = "EvaluatePartNumberCompatibility";

			// Log method entry
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DbgL4PubMethEntry))
			{
				var argList = new List<Argument>
				{
					new Argument
					{
						Name = "parameterPN",
						Value = parameterPN,
						Type = "IParameter"
					},
					new Argument
					{
						Name = "compatibilityCheckParameters",
						Value = compatibilityCheckParameters,
						Type = "Dictionary<string, string>"
					}
				};

				MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethod, CN, MethodName, argList), LogLevel.DbgL4PubMethEntry);
			}

			bool retVal = false;
			if (parameterPN != null && parameterPN.ReadStatus.Status == Status.Success && compatibilityCheckParameters.ContainsKey("PartNumber")
					&& parameterPN.DisplayValue.Equals(compatibilityCheckParameters["PartNumber"], StringComparison.InvariantCultureIgnoreCase))
			{
				retVal = true;
			}

			MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.DbgL4PubMethEntry, FunctionCallType.CallTypeMethodExit, CN, MethodName, null,
				new ReturnValue { Type = "bool", Value = retVal }), LogLevel.DbgL4PubMethEntry);

			return retVal;
		}

		/// <summary>
		/// Scans the parameter's Low limit rules and keeps the one with the largest limit, copying
		/// it into a new LimitRule that records its operand type. The limit, and the parameter it
		/// came from (null for constants and expressions), go back through the ref arguments. With
		/// no Low rule the result is null and CurrentLimitValue keeps the caller's value. An
		/// exception ends the scan but keeps whatever was chosen before it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private LimitRule BuildLowLimit(string paramId, ref IParameter limitParameter, ref Double CurrentLimitValue)
		{
			LimitRule retLimit = null;
			limitParameter = null;
			try
			{
				var limitRuleIds = GetLimitRules(paramId);
				bool first = true;

				foreach (var id in limitRuleIds)
				{
					if (id.LimitType == LimitType.Low)
					{


						LimitRule limitRule = new LimitRule();
						limitRule.Id = id.Id;
						limitRule.LimitType = LimitType.Low;
						limitRule.Operand = id.Operand;

						Double limit = 0;
						IParameter limitParam = null;


						// A Constant rule with an empty operand skips this branch and the next, so
						// it is evaluated as an expression; EvaluateComplexRuleOperand then fails
						// and gives -1.
						if (id.OperandType == RuleOperandType.Constant && id.Operand != "")
						{
							// Constant text that does not parse leaves limit at 0.
							Double.TryParse(id.Operand, out limit);
							limitRule.OperandType = RuleOperandType.Constant;
							limitParam = null;
						}
						else if (id.OperandType == RuleOperandType.Parameter)
						{
							IParameter param = Read(id.Operand, ReadWriteFlags.Display, true);
							// Takes the raw controller value, not an unsaved edit, unlike the
							// expression operands. A null from Read throws and ends the whole
							// scan.
							limit = param.RawValueAs<double>();
							limitRule.OperandType = RuleOperandType.Parameter;
							limitParam = param;
						}
						else
						{
							// Complex Rule Operand Type
							string operand = id.Operand;
							limit = EvaluateComplexRuleOperand(operand);
							limitRule.OperandType = RuleOperandType.ComplexRules;
							limitParam = null;
						}

						// The first Low rule seeds the comparison, so a single rule is returned
						// even if its limit is below the caller's starting value.
						if (first)
						{
							CurrentLimitValue = limit;
							retLimit = limitRule;
							limitParameter = limitParam;
							first = false;
						}

						// Strict greater-than keeps the earlier of two equal limits; limits 5, 12,
						// 12 keep the second rule with 12.
						if (limit > CurrentLimitValue)
						{
							CurrentLimitValue = limit;
							retLimit = limitRule;
							limitParameter = limitParam;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}

			return retLimit;
		}

		/// <summary>
		/// Mirror of BuildLowLimit for High rules: it keeps the smallest limit, so the tightest
		/// upper bound wins. limitParameter is assigned only when a High rule is found.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private LimitRule BuildHighLimit(string paramId, ref IParameter limitParameter, ref Double currentLimitValue)
		{
			LimitRule retLimit = null;

			try
			{
				var limitRuleIds = GetLimitRules(paramId);
				bool first = true;

				foreach (var id in limitRuleIds)
				{
					if (id.LimitType == LimitType.High)
					{
						LimitRule limitRule = new LimitRule() { Id = id.Id, LimitType = LimitType.High, Operand = id.Operand };

						Double limit = 0;
						IParameter limitParam = null;

						if (id.OperandType == RuleOperandType.Constant && id.Operand != "")
						{
							Double.TryParse(id.Operand, out limit);
							limitRule.OperandType = RuleOperandType.Constant;
							limitParam = null;
						}
						else if (id.OperandType == RuleOperandType.Parameter)
						{
							IParameter param = Read(id.Operand, ReadWriteFlags.Display, true);
							limit = param.RawValueAs<Double>();
							limitRule.OperandType = RuleOperandType.Parameter;
							limitParam = param;
						}
						else
						{
							// Complex Rule Operand Type
							string operand = id.Operand;
							limit = EvaluateComplexRuleOperand(operand);
							limitRule.OperandType = RuleOperandType.ComplexRules;
							limitParam = null;
						}

						if (first)
						{
							currentLimitValue = limit;
							retLimit = limitRule;
							limitParameter = limitParam;
							first = false;
						}
						// Strict less-than keeps the earlier of two equal limits; limits 90, 80,
						// 80 keep the second rule with 80.
						if (limit < currentLimitValue)
						{
							currentLimitValue = limit;
							retLimit = limitRule;
							limitParameter = limitParam;
						}
					}
				}
			}

			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}


			return retLimit;
		}


		/// <summary>
		/// Evaluates a two-operand expression whose operands each start with the text "Parameter"
		/// followed by a parameter ID, such as "ParameterA*ParameterB". Both parameters are read,
		/// using their unsaved values when present, and the result is -1 if anything throws.
		/// Example: A = 6 and B = 3 give 18 for '*' and 2 for '/'.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private double EvaluateComplexRuleOperand(string operand)
		{
			Double retVal = -1;
			try
			{
				char[] charList = { '+', '-', '/', '*' };
				// Only the first two pieces are used, so in "ParameterA+ParameterB-ParameterC" the
				// third operand is ignored and '+' is applied.
				string[] stringArray = operand.Split(charList);

				// Remove drops as many leading characters as "Parameter" has, without checking
				// what they are; an operand shorter than that throws, and the method returns -1.
				IParameter parameter1 = Read(stringArray[0].Remove(0, "Parameter".Length), ReadWriteFlags.Display, true);
				IParameter parameter2 = Read(stringArray[1].Remove(0, "Parameter".Length), ReadWriteFlags.Display, true);

				Double parameterValue1 = GetEffectiveValueAs<Double>(parameter1);
				Double parameterValue2 = GetEffectiveValueAs<Double>(parameter2);

				// The operator is the first of the four characters found in the operand, which is
				// the one between the two pieces as long as the first ID contains none of them.
				char c = operand.ElementAt(operand.IndexOfAny(charList));


				switch (c)
				{
					case '+':
						retVal = parameterValue1 + parameterValue2;
						break;
					case '-':
						retVal = parameterValue1 - parameterValue2;
						break;
					case '*':
						retVal = parameterValue1 * parameterValue2;
						break;
					case '/':
						// Double division does not throw: a zero divisor gives infinity or NaN,
						// which then becomes the limit.
						retVal = parameterValue1 / parameterValue2;
						break;
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}
			return retVal;
		}

		/// <summary>
		/// True when the domain's password is enabled and the domain is not in the locked list,
		/// meaning it was unlocked or never locked. A null list from either getter gives false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ChecdDomainLocked(SecurityDomain passwordType)
		{
			bool retVal = false;

			var supportedPwdList = GetEnablePasswordList();
			var lockedPwdList = GetLockedToolSecurityDomains();

			if (supportedPwdList != null && lockedPwdList != null &&
				supportedPwdList.Contains(passwordType) && !lockedPwdList.Contains(passwordType))
			{
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// True when the domain's password is not enabled; AccessTo uses this to open Vehicle and
		/// to let OEM and Torlalor fall back to Controller access.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CheckDomainSupported(SecurityDomain passwordType)
		{
			bool retVal = false;

			if (!IsEnabled(passwordType))
			{
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// Membership test on the enabled list; a null list gives false, which makes
		/// CheckDomainSupported true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsEnabled(SecurityDomain passwordType)
		{
			bool retVal = false;

			var enabledSecurityDomainList = GetEnablePasswordList();
			if (enabledSecurityDomainList != null && enabledSecurityDomainList.Contains(passwordType))
			{
				retVal = true;
			}

			return retVal;
		}
	}
}
