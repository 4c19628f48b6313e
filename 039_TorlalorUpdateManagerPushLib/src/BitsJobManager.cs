/*
 * Downloads a list of files through one Windows BITS download job. A job is first created and
 * filled on an STA thread, and only its GUID leaves that thread; a second STA thread reopens the
 * job by that GUID, registers a BitsJobCallback, resumes it and polls its state until it finishes,
 * is cancelled or runs out of retries. The two GUID converters bridge the managed Guid and the
 * BITS interop struct. Most failures surface as ErrorException(6500).
 */
using Bits10_0;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Torlalor.UpdateManager.PushLib
{
    [Serializable]
    internal sealed class BitsJobManager : DisposableObject
    {
        
        /// <summary>
        /// Guid.ToByteArray stores the first three fields little-endian in bytes 0–3, 4–5 and 6–7,
        /// and BitConverter reads them back in machine byte order, so on little-endian machines the
        /// fields match; bytes 8–15 are copied unchanged into Data4.
        /// </summary>
        private Bits10_0.GUID ConvertToBitsGuid(Guid guid)
        {
            byte[] bytes = guid.ToByteArray();
            Bits10_0.GUID bitsGuid = new Bits10_0.GUID
            {
                Data1 = BitConverter.ToUInt32(bytes, 0),
                Data2 = BitConverter.ToUInt16(bytes, 4),
                Data3 = BitConverter.ToUInt16(bytes, 6),
                Data4 = new byte[8]
            };
            Array.Copy(bytes, 8, bitsGuid.Data4, 0, 8);
            return bitsGuid;
        }
        /// <summary>
        /// Inverse of ConvertToBitsGuid; the casts keep each field's bit pattern, so a Guid sent
        /// through both converters comes back with the same value.
        /// </summary>
        private Guid ConvertFromBitsGuid(Bits10_0.GUID bitsGuid)
        {
            return new Guid(
                (int)bitsGuid.Data1,
                (short)bitsGuid.Data2,
                (short)bitsGuid.Data3,
                bitsGuid.Data4
            );
        }
  
        /// <summary>
        /// Returns the new job's id, or Guid.Empty on any failure, including a file name rejected
        /// by GetDestinationPath or a proxy error. The job is left unresumed; BITS creates jobs
        /// suspended, and MonitorBitsJob starts the transfer.
        /// </summary>
        private Guid CreateBitsDownloadJob(PushUpdateJob jobToProcess, List<FileInformation> filesToDownload)
        {
            return BitsHelper.RunInStaThread(() =>
            {
                Bits10_0.BackgroundCopyManager10_3 bitsManager = null;
                Bits10_0.IBackgroundCopyJob job = null;
                Bits10_0.GUID jobId = new Bits10_0.GUID();

                try
                {
                    Guid clsid = new Guid("4575438E-1154-4E11-A5E3-AF9B33CA1CCD");
                    Type managerType = Marshal.GetTypeFromCLSID(clsid);
                    object managerObject = Activator.CreateInstance(managerType);
                    // The COM object is activated from its CLSID and cast with as, so a missing
                    // interface gives null and the next call throws into the catch below.
                    bitsManager = managerObject as Bits10_0.BackgroundCopyManager10_3;

                    string jobName = jobToProcess.Update.Name;
                    // A 300-character update name, for example, is cut to its first 255
                    // characters.
                    if (jobName.Length > 255)
                    {
                        jobName = jobName.Substring(0, 255);
                    }

                    bitsManager.CreateJob(jobName, Bits10_0.BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out jobId, out job);

                    SetProxySettings(job);

                    foreach (var file in filesToDownload)
                    {
                        string destPath = GetDestinationPath(jobToProcess.Update.LocalDirectory, file.FileName);
                        job.AddFile(file.Location, destPath);
                    }

                    // References are released as soon as they are no longer needed and set to
                    // null, so the finally block does not release them a second time.
                    Marshal.ReleaseComObject(job);
                    job = null;

                    Marshal.ReleaseComObject(bitsManager);
                    bitsManager = null;

                  
                    return ConvertFromBitsGuid(jobId);

                }
                catch (Exception)
                {   
                    return Guid.Empty;
                }
                finally
                {
                    // Clean up COM objects to prevent memory leaks
                    if (job != null)
                        Marshal.ReleaseComObject(job);
                    if (bitsManager != null)
                        Marshal.ReleaseComObject(bitsManager);
                }
            });
        }
        
        private static string GetDestinationPath(string baseDirectory, string fileName)
        {
            string destPath = System.IO.Path.Combine(baseDirectory, fileName);
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            string fullDestPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
            string prefix = basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + System.IO.Path.DirectorySeparatorChar;
            if (!fullDestPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("File name resolves outside the update directory.", nameof(fileName));
            }
            return destPath;
        }

        /// <summary>
        /// Besides the proxy, also sets a custom User-Agent header and the network cost flags, each
        /// only if the job exposes the required interface. Any failure is rethrown as
        /// ErrorException(6500), which CreateBitsDownloadJob turns into Guid.Empty.
        /// </summary>
        private void SetProxySettings(Bits10_0.IBackgroundCopyJob job)
        {
            try
            {
                // Enable HTTP options for custom headers if needed
                if (job is Bits10_0.IBackgroundCopyJobHttpOptions2 httpOptions2)
                {
                    httpOptions2.SetCustomHeaders("User-Agent: Torlalorprogram/<version>");
                }
            
                // Set the network cost states the job may transfer on
                if (job is Bits10_0.IBackgroundCopyJob5 job5)
                {
                    uint costFlags = 0x800000E7;
                    Bits10_0.BITS_JOB_PROPERTY_VALUE propertyValue = new Bits10_0.BITS_JOB_PROPERTY_VALUE { Dword = costFlags };
                    job5.SetProperty(Bits10_0.BITS_JOB_PROPERTY_ID.BITS_JOB_PROPERTY_ID_COST_FLAGS, propertyValue);
                }
            
                // Proxy data comes from shared static settings on CommunicationProvider, read at
                // job creation time.
                var proxy = CommunicationProvider.Proxy;
                var proxyMode = CommunicationProvider.ProxyMode;

                switch (proxyMode)
                {
                    case ProxyMode.NoProxy:
                        job.SetProxySettings(Bits10_0.BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY, null, null);
                        break;
                    case ProxyMode.Custom:
                        job.SetProxySettings(Bits10_0.BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE, proxy.Address, null);
                        // Credentials are attached only when a user name is set and the job
                        // supports IBackgroundCopyJob2; otherwise the override proxy is used
                        // without authentication.
                        if (job is Bits10_0.IBackgroundCopyJob2 job2 && !string.IsNullOrEmpty(proxy.Username))
                        {
                            Bits10_0.BG_AUTH_CREDENTIALS credentials = new Bits10_0.BG_AUTH_CREDENTIALS
                            {
                                Target = Bits10_0.BG_AUTH_TARGET.BG_AUTH_TARGET_PROXY,
                                Scheme = Bits10_0.BG_AUTH_SCHEME.BG_AUTH_SCHEME_BASIC,
                                Credentials = new Bits10_0.BG_BASIC_CREDENTIALS
                                {
                                    UserName = proxy.Username,
                                    Password = Cryption.Crypt(proxy.Password, 15)
                                }
                            };
                            job2.SetCredentials(ref credentials);
                        }
                        break;
                    case ProxyMode.WindowsSetting:
                        job.SetProxySettings(Bits10_0.BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_PRECONFIG, null, null);
                        break;
                    // Any unrecognized mode falls back to a direct connection.
                    default:
                        job.SetProxySettings(Bits10_0.BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY, null, null);
                        break;
                }
            }
            catch (Exception)
            {
                throw new ErrorException(6500);
            }
        }
        /// <summary>
        /// Result is written by the worker thread into the captured local and read only after
        /// RunInStaThread has joined it. A job id BITS cannot find yields false without error.
        /// Exceptions become ErrorException(6500), which RunInStaThread rethrows on the caller.
        /// </summary>
        private bool MonitorBitsJob(PushUpdateJob jobToProcess, Guid jobId, int retry = 3)
        {
            bool downloaded = false;
            BitsHelper.RunInStaThread(() =>
            {
                Bits10_0.BackgroundCopyManager10_3 bitsManager = null;
                Bits10_0.IBackgroundCopyJob job = null;
                AutoResetEvent waitHandle = null;
                BitsJobCallback bitsjobCallback = null;

                try
                {
                    Guid clsid = new Guid("4575438E-1154-4E11-A5E3-AF9B33CA1CCD");
                    Type managerType = Marshal.GetTypeFromCLSID(clsid);
                    object managerObject = Activator.CreateInstance(managerType);
                    bitsManager = managerObject as Bits10_0.BackgroundCopyManager10_3;

                    Bits10_0.GUID bitsJobId = ConvertToBitsGuid(jobId);
                    bitsManager.GetJob(ref bitsJobId, out job);

                    if (job == null)
                    {
                        return;
                    }

                   
                    waitHandle = new AutoResetEvent(false);
                    bitsjobCallback = new BitsJobCallback(waitHandle);
                    int retryAttempt = 0;
                    
                    // The callback is registered before Resume so that a fast transfer or error
                    // still wakes the wait below.
                    job.SetNotifyInterface(bitsjobCallback);
                    job.SetNotifyFlags((uint)(BG_JOB_NOTIFICATION_TYPE.BG_NOTIFY_JOB_TRANSFERRED |
                                              BG_JOB_NOTIFICATION_TYPE.BG_NOTIFY_JOB_ERROR |
                                              BG_JOB_NOTIFICATION_TYPE.BG_NOTIFY_JOB_MODIFICATION));
                    job.Resume();
                    
                    while (true)
                    {
                        // Waits at most two seconds; a callback signal ends the wait early, and
                        // the state is polled either way.
                        waitHandle.WaitOne(2000); 

                       
                        job.GetState(out var state);
                        switch (state)
                        {
                            case BG_JOB_STATE.BG_JOB_STATE_CONNECTING:
                                continue;
                            case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING:
                                job.GetProgress(out var progress);
                                continue;

                            // Complete commits the files. ACKNOWLEDGED below covers the case where
                            // the callback has already completed the job.
                            case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED:
                                job.Complete();
                                downloaded = true;
                                jobToProcess.DownloadResult = DownloadResult.Downloaded;
                                return;
                            case BG_JOB_STATE.BG_JOB_STATE_ACKNOWLEDGED :
                                downloaded = true;
                                jobToProcess.DownloadResult = DownloadResult.Downloaded;
                                return;
                            // Each suspended or error state logs details and counts one attempt;
                            // with the default retry of 3, the third such state cancels the job
                            // and returns false, earlier ones resume it. The break leaves only the
                            // switch, so polling continues.
                            case BG_JOB_STATE.BG_JOB_STATE_SUSPENDED:
                            case BG_JOB_STATE.BG_JOB_STATE_ERROR :
                                 waitHandle.WaitOne(2000);
                                doHandleError(job);
                                if (++retryAttempt >= retry)
                                {
                                    job.Cancel();
                                    downloaded = false;
                                    return;
                                }
                                job.Resume();
                                break;
                            case BG_JOB_STATE.BG_JOB_STATE_TRANSIENT_ERROR:
                                waitHandle.WaitOne(2000);
                                doHandleError(job);
                                if (++retryAttempt >= retry)
                                {
                                    job.Cancel();
                                    downloaded = false;
                                    return;
                                }
                                job.Resume();
                                break;  
                            // States with no case, such as queued, fall through the switch and the
                            // loop simply polls again.
                            case BG_JOB_STATE.BG_JOB_STATE_CANCELLED:
                                downloaded = false;
                                return;
                        }
                    }
                    
                }
                catch (Exception)
                {
                    downloaded = false;
                    throw new ErrorException(6500);
                }
                finally
                {
                    waitHandle?.Dispose();

                    if (job != null)
                        Marshal.ReleaseComObject(job);
                    if (bitsManager != null)
                        Marshal.ReleaseComObject(bitsManager);
                }
            });

            return downloaded;
        }


        /// <summary>
        /// Despite the method name, every file in the list goes into one job. Returns false when
        /// the job cannot be created or the transfer fails; only a successful transfer sets
        /// DownloadResult. Exceptions are rethrown as ErrorException(6500).
        /// </summary>
        public bool DownloadFilesOneByOne_Sequential(PushUpdateJob jobToProcess, List<FileInformation> filesToDownload)
        {
            bool success = true;
            try
            {
                // Step 1: Create single BITS job for all files
                var actualJobId = CreateBitsDownloadJob(jobToProcess, filesToDownload);

                if (actualJobId == Guid.Empty)
                {
                    success = false;
                }
                else
                {
                    // Step 2: Monitor the BITS job until completion
                    success = MonitorBitsJob(jobToProcess, actualJobId);
                }
            }
            catch (Exception)
            {
                success = false;
                throw new Errors.ErrorException(6500);
            }

            return success;
        }

        /// <summary>
        /// Logs the job's current error details for diagnosis; failures while reading them are
        /// logged, not thrown, so the retry loop keeps going. Language id 0 is passed to both
        /// description calls.
        /// </summary>
        private void doHandleError(Bits10_0.IBackgroundCopyJob job)
        {
            try
            {
                Bits10_0.IBackgroundCopyError error;
                job.GetError(out error);
                if (error == null)
                    return;

                Bits10_0.BG_ERROR_CONTEXT context;
                int hResult;
                error.GetError(out context, out hResult);

                string localErrName, remoteErrName, protocol;
            
                error.GetErrorDescription(0, out remoteErrName);
                error.GetErrorContextDescription(0, out localErrName);

                error.GetProtocol(out protocol);

                Logger.DefaultInstance.TryLog(this, "BITS Error: HResult=" + hResult.ToString("X8") + ", Context=" + context +
                                                    ", LocalDescription=" + localErrName + ", RemoteDescription=" + remoteErrName +
                                                    ", Protocol=" + protocol);
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, "Failed to retrieve BITS error details: " + ex.Message);
            }
        }
       
    }
}
