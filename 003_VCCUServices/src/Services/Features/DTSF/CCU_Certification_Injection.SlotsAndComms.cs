using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Common;
using Common.Models;

using EltaNia.Services.DTSF;

namespace VCCUServices.Services.Features.DTSF
{
    internal partial class CCU_Certification_Injection : DTSFService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetSlotValueForCert(int certNumber)
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "_certNumber", Value = certNumber, Type = "System.Int32" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            string certKey;
            // Any number other than 0, 1 or 2 maps to the root slot, including negative numbers
            // and numbers above 3.
            switch (certNumber)
            {
                case 0:
                    certKey = "S_Cert_ServerCertificate";
                    break;
                case 1:
                    certKey = "S_Cert_IntermediateCertificate1";
                    break;
                case 2:
                    certKey = "S_Cert_IntermediateCertificate2";
                    break;
                default:
                    certKey = "S_Cert_RootCertificate";  //last one
                    break;
            }
            // Only a slot value of exactly 0 gives true. Any other value, including 255, gives
            // false.
            if (ReadSlots.TryGetValue(certKey, out int value))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = value == 0 }), Applications.Core.LogLevel.DIAG);

                return value == 0;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = "Didn't find certkey" }), Applications.Core.LogLevel.DIAG);

            // A slot missing from the map gives false, the same result as a slot that is present
            // but non-zero, so callers cannot tell the two apart.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckSlots()
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            bool success = true;

            // The slots are checked in this fixed order, and the loop stops at the first bad one.
            // Only one error dialog is shown even when several slots are bad.
            string[] slotsToCheck = new string[] { "S_Cert_ServerCertificate", "S_Cert_IntermediateCertificate1", "S_Cert_IntermediateCertificate2", "S_Cert_RootCertificate" };
            foreach (string sloTocheck in slotsToCheck)
            {
                if (!CheckSlot(sloTocheck))
                {
                    success = false;
                    break;
                }

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = success }), Applications.Core.LogLevel.DIAG);

            return success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckSlot(string id)
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "_id", Value = id, Type = "System.String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            if (ReadSlots.TryGetValue(id, out int result))
            {
                // Only 0 and 255 count as acceptable slot states. Any other value shows error 32
                // but still returns false, and the caller then stops checking further slots.
                if (result != 0 && 255 != result)
                {
                    ShowErrorDialog(new CertificateInjectionErrorMessage(32, (string)_metadataService.TranslationMetadata.Get("L_Diag_CertK_0x20Error_L_Short", MetadataServices.Metadata.TargetMetadataType.RESULT)));
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = result == 0 || 255 == result }), Applications.Core.LogLevel.DIAG);

                return result == 0 || 255 == result;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = false }), Applications.Core.LogLevel.DIAG);

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult ReadSlotsProcess(bool securityRequestRequired)
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "securityRequestRequired", Value = securityRequestRequired, Type = "System.Bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            DTSFResult result = new DTSFResult { Success = false };

            // Communications are set up only when the caller asks for it. Otherwise the read runs
            // in whatever session is already active.
            if (securityRequestRequired)
            {
                if (!SetupComms(false))
                {
                    // The failure is returned with Success still false. SetupComms has already
                    // shown its own error dialog.
                    return result; // if this fails we can bail
                }
            }

            bool success = ReadSlotsFromVccu();
            result.Success = success;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "EltaNia.Services.DTSF.DTSFResult", Value = result }), Applications.Core.LogLevel.DIAG);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadSlotsFromVccu()
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            bool found = true;
            // The slot map is rebuilt on every read, so stale values from an earlier read never
            // survive. After a failed read it holds only the slots read before the failure.
            ReadSlots = new Dictionary<string, int>();
            List<string> failed = new List<string>();

            // This order pairs each result with its key by index below. It must match the order of
            // results returned by ReadEx.
            List<string> keys = new List<string> { "S_Cert_ServerCertificate", "S_Cert_IntermediateCertificate1", "S_Cert_IntermediateCertificate2", "S_Cert_RootCertificate" };

            // ThrowOnFailure is passed, so a failed read may throw rather than return a failing
            // status; the per-item check below covers the statuses that do come back.
            var slotsReadf = _dataService.ReadEx(keys,
                                                 ref failed,
                                                 BaseServices.Models.ReadWriteFlags.ThrowOnFailure);

            for (int i = 0; i < slotsReadf.Count; i++)
            {
                // Each value is converted to int before storing. The loop stops at the first
                // failed slot and shows one comms error for it, so later slots are left out of the
                // map.
                if (slotsReadf[i].OperationStatus == Common.Status.SUCCESS)
                {
                    ReadSlots.Add(keys[i], Convert.ToInt32(slotsReadf[i].Value.Value));
                }
                else
                {
                    found = false;
                    ShowErrorDialog(new CommsErrorMessage(slotsReadf[i].ErrorCode, ""));
                    break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = found }), Applications.Core.LogLevel.DIAG);

            return found;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetupComms(bool injection)
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "injection", Value = injection, Type = "System.Bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }

            // Session setup and security unlock are skipped when the tracked session is already
            // the programming session. The tracked value is only what this class last set, not a
            // fresh read from the unit.
            if (!IsInjectionSession())
            {
                // The session must be entered before security access is requested. If the session
                // change fails, no unlock is attempted and false is returned after the error
                // dialog.
                if (!(_dataService as VCCUDataService).SetSession(SessionType.PROGRAMMING_SESSION, 2000, 0, 1000))
                {
                    UpdateTestStatus("Programming Session Failed...");
                    ShowErrorDialog(new CertificateInjectionErrorMessage(12, (string)_metadataService.TranslationMetadata.Get("L_Diag_CertK_0x0CError_L_Short", MetadataServices.Metadata.TargetMetadataType.RESULT)));
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = false }), Applications.Core.LogLevel.DIAG);

                    return false;
                }
                // The tracked session is recorded as soon as the programming session succeeds,
                // even if the security unlock below then fails. A later call will then skip both
                // steps.
                currentSession = SessionType.PROGRAMMING_SESSION;
                //enable Security
                if (!(_dataService as VCCUDataService).EnableSecurity(injection ? SecurityAccessLevel.KEY_INJECTION : SecurityAccessLevel.STANDARD_LEVEL, 2000))
                {
                    UpdateTestStatus("Security not Unlocked");
                    ShowErrorDialog(new CertificateInjectionErrorMessage(13, (string)_metadataService.TranslationMetadata.Get("L_Diag_CertK_0x0DError_L_Short", MetadataServices.Metadata.TargetMetadataType.RESULT)));
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = false }), Applications.Core.LogLevel.DIAG);

                    return false;
                }
                UpdateTestStatus("Unlocked Security");
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = true }), Applications.Core.LogLevel.DIAG);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CloseDownComms()
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            if (!(_dataService as VCCUDataService).SetSession(SessionType.DEFAULT_SESSION, 2000, 0, 1000))
            {
                UpdateTestStatus("Default Session Failed...");
                ShowErrorDialog(new CertificateInjectionErrorMessage(11, (string)_metadataService.TranslationMetadata.Get("L_Diag_CertK_0x0BError_L_Short", MetadataServices.Metadata.TargetMetadataType.RESULT)));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = false }), Applications.Core.LogLevel.DIAG);

                return false;
            }
            // Resetting the tracked session only after a successful switch lets the next
            // SetupComms reopen the programming session and unlock security again.
            currentSession = SessionType.DEFAULT_SESSION;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = true }), Applications.Core.LogLevel.DIAG);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteUnixTime()
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            // The seconds count is cast to a 32-bit unsigned value, so it fits the four bytes
            // written below; a time past the unsigned range would wrap rather than fail.
            var unixTimeStampForWriteDate = (uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds());

            byte[] dateBytes = new byte[4];
            // The bytes go most significant first (big-endian). For example 0x5F5E1000 becomes 5F,
            // 5E, 10, 00, whatever the byte order of the host.
            dateBytes[0] = (byte)(unixTimeStampForWriteDate >> 24 & 0xFF);
            dateBytes[1] = (byte)(unixTimeStampForWriteDate >> 16 & 0xFF);
            dateBytes[2] = (byte)(unixTimeStampForWriteDate >> 8 & 0xFF);
            dateBytes[3] = (byte)(unixTimeStampForWriteDate & 0xFF);
            // WriteBytes signals success by returning null, so any non-null result is treated as a
            // failed write.
            if ((_dataService as VCCUDataService).WriteBytes("R_Cert_UnixTime", dateBytes) != null)
            {
                UpdateTestStatus("Date Write Failed");
                ShowErrorDialog(new CertificateInjectionErrorMessage(10, (string)_metadataService.TranslationMetadata.Get("L_Diag_CertK_0x0AError_L_Short", MetadataServices.Metadata.TargetMetadataType.RESULT)));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = false }), Applications.Core.LogLevel.DIAG);

                return false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = true }), Applications.Core.LogLevel.DIAG);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteEvccidToModule(string evccid)
        {
            string logContext = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "evccid", Value = evccid, Type = "System.String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext), Applications.Core.LogLevel.DIAG);

            }
            // The ID is upper-cased before UTF-8 encoding, so the module receives the same bytes
            // whatever case the caller supplied. A null evccid throws here.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(evccid.ToUpper());

            // The byte count is not fixed; it follows the length of the encoded ID.
            if ((_dataService as VCCUDataService).WriteBytes("R_Cert_ModuleEvccid", data) != null)
            {
                UpdateTestStatus("EVCCID Write Failed");
                ShowErrorDialog(new CertificateInjectionErrorMessage(9, (string)_metadataService.TranslationMetadata.Get("L_Diag_CertK_0x09Error_L_Short", MetadataServices.Metadata.TargetMetadataType.RESULT)));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = false }), Applications.Core.LogLevel.DIAG);

                return false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, logContext, null, new ReturnValue { Type = "System.Bool", Value = true }), Applications.Core.LogLevel.DIAG);

            return true;
        }

        /// <summary>
        /// The programming session is treated as the injection session, whichever access level was
        /// unlocked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInjectionSession()
        {
            return currentSession == SessionType.PROGRAMMING_SESSION;
        }

#if VCCU_STARTUP_DIALOG_FRAMEWORK // another version's feature start-up (its dialog events and access requests are not in this program)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async override void Startup()
        {
            componentName = MethodBase.GetCurrentMethod().Name;

            // In parameter-display mode the service only reports its name and returns. It never
            // contacts the unit or the network.
            if (((VCCUAccessInformationRequest)InputValues["AccessInformation"]).ShowParameters)
            {
                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, componentName, new List<Argument>()), Applications.Core.LogLevel.DIAG);
                }
                UpdateTestStatus("Certificate Injection Service");

                return;
            }

            try
            {
                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, logPrefix, componentName, componentName, null, new ReturnValue { Type = "No_Data_Required", Value = this.instrumentsInformationRequest.No_Data_Required }), Applications.Core.LogLevel.INFO);
                }
                // When no data is required, the service reports that it is ready and returns
                // before the internet check, so no dialog is shown.
                if (this.instrumentsInformationRequest.No_Data_Required)
                {
                    UpdateTestStatus("Test Is Ready To Proceed");
                    return;
                }
                var configuration = ((VCCUAccessInformationRequest)InputValues["AccessInformation"]).AccessConfiguration;

                string targetType = ((MetadataServices.Metadata.ECUElement)((VCCUAccessInformationRequest)InputValues["AccessInformation"]).TargetInformation.BaseMetadata).TargetType;

                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, logPrefix, componentName, componentName, null, new ReturnValue { Type = "configuration", Value = configuration }, new ReturnValue { Type = "targetType", Value = targetType }), Applications.Core.LogLevel.INFO);

                }
                // The check is given a 3000 ms limit by CheckInternetAsync.
                bool hasInternet = await CheckInternetAsync();
                // Each outcome shows the same dialog type with a different code. The user's answer
                // arrives through DialogEvent, not as a return value.
                if (hasInternet)
                {
                    ShowDialog(new VCCU_Certification_HW_Not_Connected_To_Internet(1000));
                }
                else
                {
                    ShowDialog(new VCCU_Certification_HW_Not_Connected_To_Internet(1004));
                }
                UpdateTestStatus("");


                // The handler is attached after the dialog is shown, and it is attached again on
                // each Startup call. Several subscriptions could then each send a result for one
                // response.
                DialogEvent += (s, e) =>
                {
                    var state = e as FeatureStateChangedEventArgs;
                    if (state != null)
                    {
                        if (state.State == FeatureState.ResponseReceived)
                        {
                            // Events for other features, and responses of other types, are ignored
                            // without sending any result.
                            if (state.FeatureName == "CCU_Certification_Injection")
                            {
                                if (e.Response is VCCU_Certification_HW_Not_Connected_To_Internet_Response)
                                {
                                    var dialogResponse = e.Response as VCCU_Certification_HW_Not_Connected_To_Internet_Response;

                                    // The exit response is checked first. It also sets Abort on
                                    // the request before sending a failed result.
                                    if (dialogResponse.Exit_Required)
                                    {
                                        instrumentsInformationRequest.Abort = true;
                                        SendResult(featureName, new DTSFResult
                                        {
                                            Success = false
                                        });
                                        return;
                                    }

                                    // Continuing offline calls Finish instead of sending a result
                                    // from this handler.
                                    if (dialogResponse.Continue_Offline)
                                    {
                                        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.WARN))
                                        {
                                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, logPrefix, componentName, componentName, null, new ReturnValue { Type = "Continuing Offline", Value = e.Response }), Applications.Core.LogLevel.WARN);
                                        }
                                        Finish();
                                        return;
                                    }

                                    // Only the second primary option counts as success. Any other
                                    // option that is neither exit nor offline falls through to a
                                    // failed result.
                                    if (dialogResponse.DialogOptionResult == PrimaryDialogOption.Option2)
                                    {

                                        SendResult(featureName, new DTSFResult
                                        {
                                            Success = true
                                        });



                                        return;
                                    }

                                    SendResult(featureName, new DTSFResult
                                    {    //Everything else is an error
                                        Success = false
                                    });


                                    return;
                                }
                            }
                        }
                    }


                };

                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DIAG))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DIAG, logPrefix, componentName, componentName), Applications.Core.LogLevel.DIAG);

                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. No result is sent and no dialog is shown, so the feature
                // gets no outcome from this path.
                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.ERROR))
                {
                    List<Argument> errArgs = new List<Argument>();
                    errArgs.Add(new Argument { Name = "Method Error", Value = componentName, Type = "ArgumentException" });
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, logPrefix, componentName, componentName, errArgs, null, ex), Applications.Core.LogLevel.ERROR);

                }
            }
        }
#endif

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task<bool> CheckInternetAsync()
        {
            return connectionChecker.IsConnectedToInternet(3000);
        }


    }
}
