/*
 * Hands out remoting proxies for the update service and the push UI process after checking that
 * the process behind each one is alive. GetProvider picks a proxy class by comparing the requested
 * interface type and runs IsServiceRunning or IsPushAppRunning. It then constructs and initializes
 * the proxy before returning it. Service liveness comes from the service control manager, and push
 * liveness from whether a named mutex already exists. Public static flags let tests replace both
 * checks with fixed answers.
 */
using System;
using System.ComponentModel;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Threading;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Utilities;
using Torlalor.UpdateManager.Contracts;

namespace Torlalor.UpdateManager.Remoting
{
    public static class RemotingProvider
    {
        /// <summary>
        /// When true, both liveness checks skip the system queries and return _isServiceRunningTest
        /// and _isPushRunningTest instead. These are plain static fields shared by the whole
        /// process, so a test that sets them affects every caller.
        /// </summary>
        public static bool _runningUnderTestEnvironment = false;
        public static bool _isServiceRunningTest = false;
        public static bool _isPushRunningTest = false;
        

        /// <summary>
        /// Provides the desired Remoting component
        /// </summary>
        public static T GetProvider<T>()
        {
            // Matching uses exact type equality, so a derived interface or a concrete proxy class
            // falls through to the ArgumentException at the end. For example,
            // GetProvider<IUpdateScheduler>() with the service stopped logs a message, throws
            // ServiceNotRunningErrorException and creates no proxy.
            if (typeof(T) == typeof(IUpdateInstaller))
            {
                if (!IsServiceRunning())
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(RemotingMessages.Log_Service_Not_Running_GetObject));
                    throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
                }
                UpdateInstallerRemotingProxy installerProxy = new UpdateInstallerRemotingProxy();
                installerProxy.Initialize();

                // The cast goes through object because the compiler cannot convert a concrete
                // class straight to an unconstrained type parameter. At run time it succeeds
                // because this proxy implements IUpdateInstaller, the type T was just compared
                // against.
                return (T)(object)installerProxy;
            }
            else if (typeof(T) == typeof(IUpdateScheduler))
            {
                if (!IsServiceRunning())
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(RemotingMessages.Log_Service_Not_Running_GetObject));
                    throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
                }
                UpdateSchedulerRemotingProxy schedulerProxy = new UpdateSchedulerRemotingProxy();
                schedulerProxy.Initialize();

                return (T)(object)schedulerProxy;
            }
            else if (typeof(T) == typeof(IPushApp))
            {
                // This interface is gated on the push process rather than the service, so it can
                // be obtained while the service is stopped.
                if (!IsPushAppRunning())
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(RemotingMessages.Log_Push_Not_Running_GetObject));
                    throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunning);
                }
                PushAppRemotingProxy pushProxy = new PushAppRemotingProxy();
                pushProxy.Initialize();

                return (T)(object)pushProxy;
            }
            else if (typeof(T) == typeof(IUpdateSync))
            {
                if (!IsServiceRunning())
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(RemotingMessages.Log_Service_Not_Running_GetObject));
                    throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
                }
                UpdateSyncRemotingProxy syncProxy = new UpdateSyncRemotingProxy();
                syncProxy.Initialize();

                return (T)(object)syncProxy;
            }
            else if (typeof(T) == typeof(IUpdateApplication))
            {
                if (!IsServiceRunning())
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(RemotingMessages.Log_Service_Not_Running_GetObject));
                    throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
                }
                UpdateApplicationRemotingProxy appProxy = new UpdateApplicationRemotingProxy();
                appProxy.Initialize();
    
                return (T)(object)appProxy;                
            }
            else
            {
                throw new ArgumentException(RemotingMessages.Invalid_GetObject);
            }
        }

        /// <summary>
        /// Verify if the remoting service is running
        /// </summary>
        /// <returns>True if service is running</returns>
        public static bool IsServiceRunning()
        {
            bool result = false;

            try
            {
                if (!_runningUnderTestEnvironment)
                {
                    // Check if the service is running
                    ServiceController ctl = null;
                    // Reading Status on a service name unknown to the system raises
                    // InvalidOperationException, which is caught below. Any state other than
                    // Running, such as StartPending or Stopped, counts as not running.
                    ctl = new ServiceController(UpdateManagerConstants.ServiceName);

                    if (ServiceControllerStatus.Running == ctl.Status)
                    {
                        result = true;//Service is running
                    }
                    else
                    {
                        result = false;
                    }                    
                }
                else//We are running unittest so return the result test overidr flag 
                {
                    result = _isServiceRunningTest;
                }
            }
            catch (Win32Exception ex)
            {
                result = false;
            }
            catch (InvalidOperationException)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Determine if the Push task is running.
        /// </summary>
        public static bool IsPushAppRunning()
        {
                        bool result = false;

            try
            {
                if (!_runningUnderTestEnvironment)
                {

                    bool lFirstMutexOwner = false;
                    // Requesting initial ownership of the named mutex doubles as an existence
                    // test. createdNew comes back false when another handle to the mutex already
                    // exists, and that is taken to mean the push process is running. The handle
                    // this probe opens is closed at the end of the using block.
                    using (Mutex m = new Mutex(true, UpdateManagerConstants.PushMutexName, out lFirstMutexOwner))
                    {
                        if (!lFirstMutexOwner) //If we are NOT the first mutex owner, it is running.
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                else//We are running unittest so return the result test overidr flag 
                {
                    result = _isPushRunningTest;
                }
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(typeof(RemotingProvider).ToString(),LogMessages.GetLogMessage(RemotingMessages.IsPushAppRunningErrorEntry));
                Logger.DefaultInstance.TryLog(typeof(RemotingProvider).ToString(), ex);
                result = false;              
            }
            return result;
        }
    }
}
