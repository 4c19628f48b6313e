using Applications.Core;
using EltaNia.Services;
using EltaNia.Services.MLS;
using BaseServices.Services;
using BaseServices.Services.DialogService;
using Common;
using Common.Models;
using MetadataServices.Metadata;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveVo.Services
{
    /// <summary>
    /// Implements IMLSService over the TELMERIO data service. Every public call delegates to
    /// mDataService and is wrapped in Sys_Flow entry/exit log lines; level changes are reported
    /// through MLSDomainStateUpdated on the active dispatcher.
    /// </summary>
    public class OTISMLSService : FeatureService, IMLSService
    {
        private readonly RalviNex.Services.TELMERIODataService mDataService;

        private string TRACE_SERVICE = "OTISMLSService";

        public event EventHandler<MLSDomainUpdatedEventArg> MLSDomainStateUpdated;

        /// <summary>
        /// TELMERIO MLS Constructor.
        /// </summary>
        /// <param name="dataService">data service</param>
        /// <param name="metadataService">metadata service</param>
        public OTISMLSService(IDataService dataService, IMetadataService metadataService)
            : base(dataService, metadataService)
        {
            // An empty handler is attached so the event is never null and can be raised without a
            // null check.
            MLSDomainStateUpdated += (s, e) => { };
            // The "as" cast yields null if the injected service is not a TELMERIODataService.
            // Every method then fails with NullReferenceException on its first data call, not
            // here.
            mDataService = dataService as RalviNex.Services.TELMERIODataService;
            _featureType = "MLS";
        }

        /// <summary>
        /// Gets the list of enabled password.
        /// </summary>
        /// <returns>The list of enabled password.</returns>
        public List<SecurityDomain> GetEnablePasswordList()
        {
            string methodPath = "OTISMLSService.GetEnablePasswordList";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath), LogLevel.Sys_Flow);
            // The list is fetched once for the log and again for the return, so the data service
            // is queried twice and the two results can differ. GetLockedToolSecurityDomains and
            // GetSupportedPasswordList do the same.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "List<SecurityDomain>", Value = mDataService.GetEnablePasswordList() }), LogLevel.Sys_Flow);
            return mDataService.GetEnablePasswordList();
        } // GetEnablePasswordList

        /// <summary>
        /// Gets the locked tool security domains.
        /// </summary>
        /// <returns>The list of locked tool security domains.</returns>
        public List<SecurityDomain> GetLockedToolSecurityDomains()
        {
            string methodPath = "OTISMLSService.GetLockedToolSecurityDomains";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath), LogLevel.Sys_Flow);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "List<SecurityDomain>", Value = mDataService.GetLockedToolSecurityDomains() }), LogLevel.Sys_Flow);
            return mDataService.GetLockedToolSecurityDomains(); 
        }

        /// <summary>
        /// Gets the list of supported password.
        /// </summary>
        /// <returns>The list of supported password.</returns>
        public List<SecurityDomain> GetSupportedPasswordList()
        {
            string methodPath = "OTISMLSService.GetSupportedPasswordList";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath), LogLevel.Sys_Flow);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "List<SecurityDomain>", Value = mDataService.GetSupportedPasswordList() }), LogLevel.Sys_Flow);
            return mDataService.GetSupportedPasswordList();
        } // GetSupportedPasswordList

        /// <summary>
        /// Lock a security domain.
        /// </summary>
        /// <param name="passwordType">the type of security domain.</param>
        public void LockSecurityDomain(SecurityDomain passwordType)
        {
            string methodPath = "OTISMLSService.LockSecurityDomain";
            // Building the argument list is skipped when Sys_Flow logging is off, which spares the
            // allocation on every call.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "SecurityDomain"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            }

            mDataService.LockSecurityDomain(passwordType);

            // The event is raised after the data service call returns, so handlers that re-query
            // the lists see the new lock state.
            TryInvokeActiveDispatcher(() => MLSDomainStateUpdated(this, new MLSDomainUpdatedEventArg(passwordType)));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath), LogLevel.Sys_Flow);
        } // LockSecurityDomain

        /// <summary>
        /// Reads the enabled passwords.
        /// </summary>
        /// <returns>The list of enabled passwords.</returns>
        public List<SecurityDomain> ReadEnabledPassword()
        {
            string methodPath = "OTISMLSService.ReadEnabledPassword";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath), LogLevel.Sys_Flow);
            List<SecurityDomain> domains = mDataService.ReadEnabledPassword();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "List<SecurityDomain>", Value = domains }), LogLevel.Sys_Flow);
            return domains;
        }

        /// <summary>
        /// Resets the password.
        /// </summary>
        /// <param name="passwordTypeEnum">The password type enum.</param>
        /// <returns>A Task of bool indicating the success of the operation.</returns>
        public async Task<bool> ResetPassword(int passwordTypeEnum)
        {
            string methodPath = "OTISMLSService.ResetPassword";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordTypeEnum", Value = passwordTypeEnum, Type = "int"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            bool blnSuccess = false;
            // The data service call runs on a thread-pool thread so the UI does not block.
            // blnSuccess is read only after the await, so the write is done by then.
            await Task.Factory.StartNew(() => blnSuccess = mDataService.ResetPassword(passwordTypeEnum));
            
            // The UI is told only when the reset succeeded.
            if (blnSuccess)
            {
                // The int is cast to SecurityDomain without a range check, so an undefined value
                // is passed on as it is.
                TryInvokeActiveDispatcher(() => MLSDomainStateUpdated(this, new MLSDomainUpdatedEventArg((SecurityDomain)passwordTypeEnum)));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnSuccess }), LogLevel.Sys_Flow); 
            return blnSuccess;
        } // ResetPassword

        /// <summary>
        /// Sets the user password.
        /// </summary>
        /// <param name="passwordType">The type of password.</param>
        /// <param name="password">The password to set.</param>
        /// <returns>A Task of bool indicating the successful of the operation.</returns>
        public async Task<bool> SetUserPassword(int passwordType, string password)
        {
            string methodPath = "OTISMLSService.SetUserPassword";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "int"},
                    new Argument { Name = "password", Value = "********", Type = "string" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            bool blnSuccess = false;
            await Task.Factory.StartNew(() => blnSuccess = mDataService.SetUserPassword(passwordType, password));
            
            // The event is raised whether or not the set succeeded, so listeners must re-read the
            // state and not assume a change.
            TryInvokeActiveDispatcher(() => MLSDomainStateUpdated(this, new MLSDomainUpdatedEventArg((SecurityDomain)passwordType)));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnSuccess }), LogLevel.Sys_Flow); 
            return blnSuccess;
        } // SetUserPassword

        /// <summary>
        /// Validates the password.
        /// </summary>
        /// <param name="passwordType">The type of password.</param>
        /// <param name="password">The password to validate.</param>
        /// <returns>True if the password is valid otherwise false.</returns>
        public bool ValidatePassword(int passwordType, string password)
        {
            string methodPath = "OTISMLSService.ValidatePassword";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "int"},
                    new Argument { Name = "password", Value = "********", Type = "string" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            // This call runs on the calling thread, unlike reset and set.
            bool blnValid = mDataService.ValidatePassword(passwordType, password);

            // Only a correct password raises the event, so a failed attempt causes no UI refresh.
            if (blnValid)
            {
                TryInvokeActiveDispatcher(() => MLSDomainStateUpdated(this, new MLSDomainUpdatedEventArg((SecurityDomain)passwordType)));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnValid }), LogLevel.Sys_Flow); 
            return blnValid;
        } // ValidatePassword
        
        /// <summary>
        /// Determines whether the specified password type is enabled.
        /// </summary>
        /// <param name="passwordType">The type of password.</param>
        /// <returns>True if the specified password type is enabled otherwise false.</returns>
        private bool IsEnabled(SecurityDomain passwordType)
        {
            string methodPath = "OTISMLSService.IsEnabled";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "SecurityDomain"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            bool blnEnabled = false;

            List<SecurityDomain> domainList = GetEnablePasswordList();
            // A null list counts as "not enabled" and is not an error.
            if (domainList != null && domainList.Contains(passwordType))
                blnEnabled = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnEnabled }), LogLevel.Sys_Flow); 
            return blnEnabled;
        } // IsEnabled

        /// <summary>
        /// Determines whether the specified password type is valid.
        /// </summary>
        /// <param name="passwordType">The type of password.</param>
        /// <returns>True if the password of the specified type is valid otherwise false.</returns>
        private bool IsValid(SecurityDomain passwordType)
        {
            string methodPath = "OTISMLSService.IsValid";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "SecurityDomain"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            bool blnValid = false;

            List<SecurityDomain> enabledDomainList = GetEnablePasswordList();
            List<SecurityDomain> lockedDomainList = GetLockedToolSecurityDomains();

            // Valid means enabled and not locked. If either list is null the level is treated as
            // not valid, which fails closed.
            if (enabledDomainList != null && lockedDomainList != null && enabledDomainList.Contains(passwordType) && !lockedDomainList.Contains(passwordType))
                blnValid = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnValid }), LogLevel.Sys_Flow); 
            return blnValid;
        } // IsValid

        /// <summary>
        /// Determines whether the specied password is disabled.
        /// </summary>
        /// <param name="passwordType">The type of password.</param>
        /// <returns>True if the password of the specified type is disabled otherwise false.</returns>
        private bool IsDisabled(SecurityDomain passwordType)
        {
            string methodPath = "OTISMLSService.IsDisabled";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "SecurityDomain"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            bool blnDisabled = false;

            // Disabled is the plain negation of IsEnabled, so a null enabled list makes every
            // level disabled. BA_YOPE then grants access on its own.
            if (!IsEnabled(passwordType))
                blnDisabled = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnDisabled }), LogLevel.Sys_Flow); 
            return blnDisabled;
        } // IsDisabled

        /// <summary>
        /// Determines whether the specified password type has access to the other password
        /// types from the TELMERIO passoword hierarchy.
        /// </summary>
        /// <param name="passwordType">The type of password.</param>
        /// <returns>True if the specified password type has access to other password
        /// types from the TELMERIO passoword hierarchy otherwise false.</returns>
        private bool AccessTo(SecurityDomain passwordType)
        {
            string methodPath = "OTISMLSService.AccessTo";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Sys_Flow))
            {
                var arguments = new List<Argument>()
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = "SecurityDomain"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Entering", TRACE_SERVICE, methodPath, arguments), LogLevel.Sys_Flow);
            } // if

            bool blnAccess = false;

            // The access hierarchy is recursive: FACTORY inherits from TECHNICIAN_PRIVILEGED,
            // which inherits from BA_YOPE, which ends the chain. A new case must end in a level
            // that does not recurse back, or AccessTo never returns.
            switch (passwordType)
            {
                case SecurityDomain.BA_YOPE:
                    // BA_YOPE is the root: access is granted when it has no password enabled, or
                    // when its password is enabled and not locked.
                    if (IsDisabled(SecurityDomain.BA_YOPE) ||
                        IsValid(SecurityDomain.BA_YOPE))
                        blnAccess = true;
                    break;

                case SecurityDomain.TECHNICIAN_PRIVILEGED:
                    if (IsValid(SecurityDomain.TECHNICIAN_PRIVILEGED) ||
                        AccessTo(SecurityDomain.BA_YOPE))
                        blnAccess = true;
                    break;

                case SecurityDomain.FACTORY:
                    if (IsValid(SecurityDomain.FACTORY) ||
                        AccessTo(SecurityDomain.TECHNICIAN_PRIVILEGED))
                        blnAccess = true;
                    break;

                // && binds tighter than ||, so this reads as valid OR (disabled AND privileged
                // access). TECHNICIAN with its own password enabled but locked gets no access,
                // even with privileged access.
                case SecurityDomain.TECHNICIAN:
                    if (IsValid(SecurityDomain.TECHNICIAN) ||
                        IsDisabled(SecurityDomain.TECHNICIAN) &&
                        AccessTo(SecurityDomain.TECHNICIAN_PRIVILEGED))
                        blnAccess = true;
                    break;

                // Same rule as TECHNICIAN: a PASSENGER password that is enabled but locked blocks
                // access, even with higher access.
                case SecurityDomain.PASSENGER:
                    if (IsValid(SecurityDomain.PASSENGER) ||
                        IsDisabled(SecurityDomain.PASSENGER) &&
                        AccessTo(SecurityDomain.TECHNICIAN_PRIVILEGED))
                        blnAccess = true;
                    break;

                // NONE always grants access; any level not listed here is refused.
                case SecurityDomain.NONE:
                    blnAccess = true;
                    break;

                default:
                    blnAccess = false;
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Sys_Flow, "Exiting", TRACE_SERVICE, methodPath, null, new ReturnValue { Type = "bool", Value = blnAccess }), LogLevel.Sys_Flow); 
            return blnAccess;
        } // AccessTo

        /// <summary>
        /// Show the key cycle dialog and wait till it is done.
        /// </summary>
        /// <returns>Pending Task</returns>
        public async Task ShowKeyCycle()
        {
            // KeyCycleService is passed 30 with the time-parameter DIDs from the data service.
            // _dataService must be a DataService, or the cast yields null and reading CommService
            // throws.
            await KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService,
                 30, _dataService.GetKeyCycleTimeParameterDIDs());
        } // ShowKeyCycle
    }
}
