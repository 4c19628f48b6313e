/*
 * Decides whether an ECU flash may go ahead by checking multi-level security passwords and then
 * access to the ECU flashing domain. ValidateMLSAccess first refreshes the data service's
 * supported passwords. It then reads the config's MLSList JSON into a map from security domain to
 * password and passes that map to ValidateMLSPasswords. That method checks each entry with the
 * data service on a thread-pool task. A failed password check, or no access to
 * SecurityDomain.ECUFlashing afterwards, gives SecurityAccessDenied; otherwise the result is
 * NoFailure, and each outcome is written to the debug log.
 */
using System.Collections.Generic;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using System.Threading.Tasks;
using Common.Models;
using Newtonsoft.Json;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices
{
    internal static class MultiLevelSecurityAccessValidator
    {
        /// <summary>
        /// Set once by the static constructor at the end of the class and used as the class label
        /// in every log message here.
        /// </summary>
        private static readonly string ClassName;

        internal static async Task<FlashServiceErrorCodes> ValidateMLSAccess(TELMERIODataService dataService, OTISECUFlashConnectionConfig telmerioEcuFlashConnectionConfig)
        {
            const string methodName = nameof(ValidateMLSAccess);
            // The argument list is only built when Debug logging is enabled; the exit log lines
            // further down are written without this check.
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                var args = new List<Argument>
                           {
                               new Argument { Name = nameof(telmerioEcuFlashConnectionConfig), Value = telmerioEcuFlashConnectionConfig, Type = typeof(OTISECUFlashConnectionConfig).Name }
                           };
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, string.Empty, ClassName, methodName, args));
            }

            // Refreshing dictionary for supported password
            dataService.RefreshSupportedEnabledPasswordOnConnection();

            // Starts empty, so a null config or an empty MLSList means no passwords are checked,
            // and only the ECUFlashing access check decides the result.
            Dictionary<Common.SecurityDomain, string> unLockedSecurityDomainsPasswordDictionary = new Dictionary<Common.SecurityDomain, string>();

            // As per Existing implementation Input MLS list can be Null
            if (telmerioEcuFlashConnectionConfig != null && !string.IsNullOrEmpty(telmerioEcuFlashConnectionConfig.MLSList))
            {
                // JSON object keys must convert to SecurityDomain values and values are the
                // passwords; a key that does not convert makes the deserializer throw.
                unLockedSecurityDomainsPasswordDictionary = JsonConvert.DeserializeObject<Dictionary<Common.SecurityDomain, string>>(telmerioEcuFlashConnectionConfig.MLSList);
            }

            // Passwords are validated before the access check below, so that check sees the data
            // service in whatever state the validation left it.
            if (!await ValidateMLSPasswords(dataService, unLockedSecurityDomainsPasswordDictionary))
            {
                Common.MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.Debug, string.Empty, ClassName, methodName,
                        returnValue: new ReturnValue { Type = typeof(FlashServiceErrorCodes).Name, Value = FlashServiceErrorCodes.SecurityAccessDenied }));

                return FlashServiceErrorCodes.SecurityAccessDenied;
            }

            // Even when every supplied password is valid, the flash is refused unless the data
            // service grants the ECUFlashing domain.
            if (!dataService.AccessTo(Common.SecurityDomain.ECUFlashing))
            {
                Common.MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.Debug, string.Empty, ClassName, methodName,
                        returnValue: new ReturnValue { Type = typeof(FlashServiceErrorCodes).Name, Value = FlashServiceErrorCodes.SecurityAccessDenied }));

                return FlashServiceErrorCodes.SecurityAccessDenied;
            }

            Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.Debug, string.Empty, ClassName, methodName,
                    returnValue: new ReturnValue { Type = typeof(FlashServiceErrorCodes).Name, Value = FlashServiceErrorCodes.NoFailure }));

            return FlashServiceErrorCodes.NoFailure;
        }

        /// <summary>
        /// Returns true for an empty map, and false as soon as one domain/password pair is
        /// rejected.
        /// </summary>
        private static async Task<bool> ValidateMLSPasswords(TELMERIODataService dataService, Dictionary<Common.SecurityDomain, string> unLockedSecurityDomainsPasswordDictionary)
        {
            const string methodName = nameof(ValidateMLSPasswords);
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                                      {
                                          new Argument { Name = nameof(unLockedSecurityDomainsPasswordDictionary), Value = unLockedSecurityDomainsPasswordDictionary, Type = typeof(Dictionary<Common.SecurityDomain, string>).Name }
                                      };
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, string.Empty, ClassName, methodName, args));
            }

            // Starting at true is what makes an empty map count as valid.
            bool hasValidPassword = true;

            // creating Task to validate the passwords
            await Task.Run(
                () =>
                {
                    foreach (var securityDomainPassword in unLockedSecurityDomainsPasswordDictionary)
                    {
                        // The enum key is passed as its underlying integer value, which is the
                        // form ValidatePassword takes.
                        if (!dataService.ValidatePassword((int)securityDomainPassword.Key, securityDomainPassword.Value))
                        {
                            hasValidPassword = false;
                            // Stops at the first rejected entry; the remaining pairs are not sent
                            // to ValidatePassword.
                            break;
                        }
                    }
                });

            Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.Debug, string.Empty, ClassName, methodName,
                    returnValue: new ReturnValue { Type = typeof(bool).Name, Value = hasValidPassword }));

            return hasValidPassword;
        }

        /// <summary>
        /// Fills ClassName from the type name before any member of this static class runs.
        /// </summary>
        static MultiLevelSecurityAccessValidator() { ClassName = typeof(MultiLevelSecurityAccessValidator).Name; }
    }
}
