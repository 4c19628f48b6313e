/*
 * Runs a Windows service that, on start, checks that three assemblies are loaded, wires an update
 * scheduler and a push scheduler to an installer and a push manager, publishes those objects over
 * an IPC remoting channel, opens the shared download folder to authenticated users and only then
 * starts the schedulers. Scheduler ticks and numeric service commands lead to two caller methods.
 * Each checks a named mutex and then starts the update or push client in the active user's
 * session. Installer events stop the schedulers during an install and start them again afterwards,
 * and after a self update they ask the host callback for a restart. On a push tick, result files
 * are moved into the settings folder. At most once per stored interval, products found through WMI
 * and the uninstall registry keys are also matched against an XML product list and written out
 * through a JSON writer.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.PushLib;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateService.Properties;
using Microsoft.Win32;
using Torlalor.UpdateManager.Unmanaged;
using Torlalor.UpdateManager.UpdateServiceShared;
using Torlalor.UpdateManager.Utilities;
using System.Linq;
using System.Security.Cryptography;
using System.Diagnostics.Eventing.Reader;
using System.Text.RegularExpressions;


namespace Torlalor.UpdateManager.UpdateService
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a host can call it through a proxy, and
    /// InitializeLifetimeService returning null keeps that proxy from expiring. Every component it
    /// owns is created in OnStart rather than in the constructor. Each field may therefore be null
    /// until OnStart has passed its assembly checks.
    /// </summary>
    [Serializable]
    public class UpdateService : MarshalByRefObject, IUpdateService, IDisposable
    {
        /// <summary>
        /// Server channel registered in OnStart and removed in OnStop; it is null whenever no
        /// channel is registered, which OnStop checks before tearing it down.
        /// </summary>
        private IpcChannel ipcChannel;
        /// <summary>
        /// The same instance is passed to the PushManager constructor and published over the
        /// channel, so remote clients and push processing share one installer; its events drive the
        /// scheduler stop and start handlers.
        /// </summary>
        private UpdateInstaller updateInstaller;
        private UpdateApplication updateApplication;
        /// <summary>
        /// Raises three elapsed events that all lead to updateScheduler_ScheduleElapsedCaller; its
        /// Delayed flags decide which delay notifications are renewed when no user session is
        /// found.
        /// </summary>
        private UpdateScheduler updateScheduler;
        /// <summary>
        /// Its Delay, Frequency and PushAttempts are written by the push handlers below; unlike the
        /// other components it is never published over the channel.
        /// </summary>
        private PushScheduler pushScheduler;
        private PushManager pushManager;
        /// <summary>
        /// lastUpdated and updateFrequency only hold copies of the stored settings while
        /// pushScheduler_ScheduleElapsedCaller compares them; no other member reads them.
        /// </summary>
        private DateTime lastUpdated;
        private TimeSpan updateFrequency;
        /// <summary>
        /// Proxy handed to OnStart; the restarter thread calls OnRestartRequired on it, and a
        /// failure of that call is logged, not thrown.
        /// </summary>
        private IUpdateServiceCallback updateServiceCallback;


 


        /// <summary>
        /// Leaves every component null. Dispose checks each field for null, so an instance whose
        /// OnStart never got past its checks only has its disposed flag set when disposed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateService()
        {
            this.ipcChannel = null;
            this.updateInstaller = null;
            this.updateScheduler = null;
            this.pushScheduler = null;
            this.pushManager = null;
            this.updateApplication = null;
        }

        /// <summary>
        /// Startup runs in a fixed order: logging, assembly checks, component creation and event
        /// wiring, settings conversion or client relaunch, loading schedules, channel registration,
        /// publishing, folder permissions, the startup command, and finally starting the
        /// schedulers. Every exception ends in the bare catch at the bottom, which logs and
        /// returns. That includes the SystemException from a failed assembly check and the rethrown
        /// channel and publishing errors. So the host never sees a failure, and the schedulers stay
        /// stopped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStart(string[] args, IUpdateServiceCallback updateServiceCallbackProxy)
        {
            try
            {
                Logger.DefaultInstance.OpenLogger(UpdateManagerConstants.ServiceLoggerFileName);
                // Set right after opening so each later entry is flushed at once, and the log
                // shows how far startup got even if it stops part way.
                Logger.DefaultInstance.FlushEveryEntry = true;

                // Stays IntPtr.Zero when the file at filePath is absent, which skips the whole
                // initialisation block below.
                IntPtr lib = IntPtr.Zero;
                var serviceCurrentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var allDependenciesFile = Path.Combine(serviceCurrentDir, UpdateManagerConstants.AllDependenciesDLL);
                var bootStrapperFile = Path.Combine(serviceCurrentDir, UpdateManagerConstants.BootStrapperDLL);
                var system_Memory_DLL = Path.Combine(serviceCurrentDir, UpdateManagerConstants.System_Memory_DLL);
                // ProgramFilesX86 gives the 32-bit Program Files folder on a 64-bit system and the
                // ordinary Program Files folder on a 32-bit one; filePath is built under it.
                var torlalorInstallDirPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                string filePath = Path.Combine(torlalorInstallDirPath, UpdateManagerConstants.SpecialFilePath);

                if (System.IO.File.Exists(filePath))
                {
                    lib = DllImports.LoadLibrary(filePath);
                }
                // Only a non-zero handle from the load continues. With a zero handle OnStart logs
                // nothing further, registers no channel and starts no scheduler, yet still returns
                // normally.
                if (IntPtr.Zero != lib)
                {
                    // Each of the three checks searches the assemblies already loaded into this
                    // AppDomain (see IsfileLoaded). A miss logs the path and throws
                    // SystemException, which the outer catch turns into a logged, silent startup
                    // failure. Only the first check is followed by a DllImports.Start call.
                    if (IsfileLoaded(allDependenciesFile))
                    {
                        DllImports.Start(allDependenciesFile);
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_8) + allDependenciesFile);
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_9) + allDependenciesFile);
                        throw new SystemException();
                    }

                    if (IsfileLoaded(bootStrapperFile))
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_8) + bootStrapperFile);
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_9) + bootStrapperFile);
                        throw new SystemException();
                    }

                    if (IsfileLoaded(system_Memory_DLL))
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_8) + system_Memory_DLL);
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_9) + system_Memory_DLL);
                        throw new SystemException();
                    }

                    // Stored before any installer event can fire, because the restarter thread
                    // started from SelfUpdateFinished reads this field.
                    updateServiceCallback = updateServiceCallbackProxy;

                    // Handlers are attached before LoadSettings and Start, so no elapsed event can
                    // fire without a handler; the three update events share one caller.
                    updateScheduler = new UpdateScheduler();
                    updateScheduler.ScheduleElapsed += updateScheduler_ScheduleElapsed;
                    updateScheduler.RestartScheduleElapsed += updateScheduler_RestartScheduleElapsed;
                    updateScheduler.AppRunningScheduleElapsed += updateScheduler_AppRunningScheduleElapsed;
                    pushScheduler = new PushScheduler();
                    pushScheduler.ScheduleElapsed += pushScheduler_ScheduleElapsed;
                    updateApplication = new UpdateApplication();

                    // The installer events come in pairs. UpdateInstalling and
                    // SelfUpdateInstalling stop both schedulers. UpdateInstalled and
                    // SelfUpdateFailed start them again. SelfUpdateFinished asks the host for a
                    // restart on a background thread.
                    updateInstaller = new UpdateInstaller();
                    updateInstaller.SelfUpdateInstalling += updateInstaller_SelfUpdateInstalling;
                    updateInstaller.SelfUpdateFailed += updateInstaller_SelfUpdateFailed;
                    updateInstaller.UpdateInstalling += updateInstaller_UpdateInstalling;
                    updateInstaller.UpdateInstalled += updateInstaller_UpdateInstalled;
                    updateInstaller.SelfUpdateFinished += updateInstaller_SelfUpdateFinished;
                    // Handlers are attached after Initialize, so an event raised during Initialize
                    // itself reaches no handler here.
                    pushManager = new PushManager(updateInstaller);
                    pushManager.Initialize();
                    pushManager.PusAppLaunchRequested += pushManager_PusAppLaunchRequested;
                    pushManager.PushDelayRequested += pushManager_PushDelayRequested;
                    pushManager.PushAttemptFail += pushManager_PushAttemptFail;

                    // Convert settings if needed
                    if (Settings.Default.FirstRun)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_10));
                        // A conversion failure is logged and ignored; FirstRun is still cleared
                        // below, so conversion is attempted on this one start only.
                        try
                        {
                            UpdateServiceSettingsConverter converter = new UpdateServiceSettingsConverter();
                            converter.ConvertSettings();
                        }
                        catch (Exception ex)
                        {
                            Logger.DefaultInstance.TryLog(this, ex);
                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_11));
                        }
                        // Converted once: later starts take the else branch (relaunching the update manager where an update asked for it).
                        Settings.Default.FirstRun = false;
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_12));
                        // On later starts the first argument, when present, is read as a
                        // ServiceCommands value. Anything except SelfUpdateSuccess relaunches the
                        // update manager here. SelfUpdateSuccess gets its own launch, with
                        // different arguments, from OnCustomCommand further down.
                        if (args.Length > 0)
                        {
                            if (ServiceCommands.SelfUpdateSuccess != ((ServiceCommands)Convert.ToInt32(args[0])))
                            {
                                string commandLineArgs;
                                commandLineArgs = string.Empty;
                                // The executable path is the 32-bit Program Files folder joined to
                                // the append-path constant by plain string concatenation, then
                                // combined with the file name; commandLineArgs is empty, so the
                                // client starts with no arguments.
                                ProcessSpawner.SpawnProcessAsActiveUser(System.IO.Path.Combine(new string[] {
                Environment.GetFolderPath(
                                    Environment.SpecialFolder.ProgramFilesX86) + UpdateManagerConstants.UpdateAppBaseAppendPath, UpdateManagerConstants.UpdateManagerFileName
                            }), commandLineArgs);
                                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_40));
                                // UMLaunchRequired is cleared whatever the spawn returned; the
                                // result of the launch is not checked.
                                Settings.Default.UMLaunchRequired = false;
                            }
                        }
                        else
                        {
                            // With no arguments, a launch left pending from an earlier run is made
                            // only while RemotingProvider.IsServiceRunning reports true. The flag
                            // is cleared either way, so a pending launch is tried on at most one
                            // start.
                            if (Settings.Default.UMLaunchRequired && RemotingProvider.IsServiceRunning())
                            {
                                string commandLineArgs;
                                commandLineArgs = string.Empty;
                                ProcessSpawner.SpawnProcessAsActiveUser(System.IO.Path.Combine(new string[] {
                Environment.GetFolderPath(
                                    Environment.SpecialFolder.ProgramFilesX86) + UpdateManagerConstants.UpdateAppBaseAppendPath, UpdateManagerConstants.UpdateManagerFileName
                            }), commandLineArgs);
                                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_40));
                                Settings.Default.UMLaunchRequired = false;
                            }
                            else
                            {
                                Settings.Default.UMLaunchRequired = false;
                            }
                        }
                    }

                    // Schedules are loaded here but started only at the very end of OnStart, after
                    // the channel and the published objects exist.
                    updateScheduler.LoadSettings();
                    pushScheduler.LoadSettings();

                    try
                    {
                        // Create a unique channel name.
                        Hashtable properties = new Hashtable();
                        // For an IpcChannel, portName names the pipe clients connect to and
                        // authorizedGroup limits which accounts may connect; name only identifies
                        // the channel inside ChannelServices.
                        properties["name"] = RemotingConstants.ServiceChannelName;
                        properties["portName"] = RemotingConstants.ServicePortName;
                        properties["secure"] = RemotingConstants.UseSecureChannels;
                        properties["protectionLevel"] = RemotingConstants.ProtectionLevel;
                        // The well-known Authenticated Users SID is translated to its account
                        // name, so the group is found whatever language the system uses.
                        NTAccount allUsersAccount =
                            new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(
                                typeof(NTAccount)) as NTAccount;
                        properties["authorizedGroup"] = allUsersAccount.Value;

                        // Create a custom sink provider with a restricted deserialization level.
                        BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
                        // TypeFilterLevel.Low limits what the binary formatter will deserialise
                        // from incoming calls to the basic remoting types.
                        sinkProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

                        // Create the IPC server using the properties
                        // and channel sink provider that contains the
                        // type filter level we want.
                        ipcChannel = new IpcChannel(properties, null, sinkProvider);

                        // Passing false as ensureSecurity leaves the channel's security to the
                        // secure and protectionLevel properties set above.
                        ChannelServices.RegisterChannel(ipcChannel, false);
                    }
                    catch (SecurityException ex)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.REMOTING_098));
                        Logger.DefaultInstance.TryLog(this, ex);
                        // Rethrown into the outer catch, which ends startup before anything is
                        // published or scheduled.
                        throw ex;
                    }

                    try
                    {
                        // Publishes four objects under fixed names so clients of the port can
                        // reach them; pushScheduler and this service object are not published. A
                        // failure here ends startup the same way as a channel failure.
                        RemotingServices.Marshal(updateInstaller, RemotingConstants.UpdateInstallerName);
                        RemotingServices.Marshal(updateScheduler, RemotingConstants.UpdateSchedulerName);
                        RemotingServices.Marshal(pushManager, RemotingConstants.UpdateSyncName);
                        RemotingServices.Marshal(updateApplication, RemotingConstants.UpdateAppName);
                    }
                    catch (RemotingException rex)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_99));
                        Logger.DefaultInstance.TryLog(this, rex);
                        throw rex;
                    }
                    catch (SecurityException sex)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_99));
                        Logger.DefaultInstance.TryLog(this, sex);
                        throw sex;
                    }

                    try
                    {
                        // custom directory and files permissions set
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_31));

                        // to provide access to all authenticated users using programdata\torlalor\update manager\downloads directory
                        NTAccount allUsersAccount =
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)) as NTAccount;
                        // Modify covers reading, writing, creating and deleting, but not changing
                        // permissions or taking ownership.
                        FileSystemAccessRule accessRule = new FileSystemAccessRule(allUsersAccount.Value, FileSystemRights.Modify, AccessControlType.Allow);

                        DirectoryInfo downloadDirectory = new DirectoryInfo(UpdateManagerConstants.DownloadDirectory);
                        // The rule is applied from the download directory's parent downward, not
                        // only to the download directory itself.
                        DirectoryInfo parentDirectory = downloadDirectory.Parent;

                        DirectorySecurity directorySecurity = new DirectorySecurity();
                        directorySecurity.AddAccessRule(accessRule);

                        // A missing parent is created with the rule, and the download directory is
                        // created under it with the same rule. An existing parent gets the rule
                        // added to itself and to every file and subdirectory below it, which
                        // includes an existing download directory.
                        if (!parentDirectory.Exists)
                        {
                            parentDirectory.Create(directorySecurity);
                            downloadDirectory.Create(directorySecurity);
                        }
                        else
                        {
                            if (!downloadDirectory.Exists)
                            {
                                downloadDirectory.Create(directorySecurity);
                            }
                            GrantPermissionsToDirectoryAndFiles(parentDirectory, accessRule);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A permission failure is only logged; startup goes on to command handling
                        // and to starting the schedulers.
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_83));
                        Logger.DefaultInstance.TryLog(this, ex);
                    }

                    // The first argument is dispatched as a service command. Parse errors caught
                    // here are logged, and startup still reaches the scheduler start below.
                    if (args.Length > 0)
                    {
                        try
                        {
                            OnCustomCommand(Convert.ToInt32(args[0]));
                        }
                        catch (FormatException feex)
                        {
                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_80));
                            Logger.DefaultInstance.TryLog(this, feex);
                        }
                        catch (OverflowException oex)
                        {
                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_79));
                            Logger.DefaultInstance.TryLog(this, oex);
                        }
                    }

                    // Start scheduler last, or else events processed before initialization complete result
                    // in errors that stop processing.

                    updateScheduler.Start();
                    pushScheduler.Start();
                }
            }
            catch
            {
                // Bare catch: every failure above ends here, is logged, and OnStart returns
                // normally, so the host cannot tell a failed start from a good one.
                Logger.DefaultInstance.TryLog(this, "UpdateServer.OnStart failed" + LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_35));
            }
        }

        /// <summary>
        /// Adds the rule to the directory's current ACL, then to each file directly inside it, then
        /// recurses into each subdirectory, so the whole tree gets the rule. An exception stops the
        /// walk of that directory only. Example: a failure on the second of three files leaves the
        /// third file and every subdirectory of that directory without the rule. Branches that were
        /// already finished keep it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GrantPermissionsToDirectoryAndFiles(DirectoryInfo directory, FileSystemAccessRule accessRule)
        {
            try
            {
                // Get directory security
                DirectorySecurity dirSecurity = directory.GetAccessControl();
                dirSecurity.AddAccessRule(accessRule);
                // SetAccessControl writes the changed ACL back; until then the added rule exists
                // only in the in-memory security object.
                directory.SetAccessControl(dirSecurity);

                // Apply to all files in directory
                foreach (FileInfo file in directory.GetFiles())
                {
                    FileSecurity fileSecurity = file.GetAccessControl();
                    fileSecurity.AddAccessRule(accessRule);
                    file.SetAccessControl(fileSecurity);
                }

                // Apply to all subdirectories recursively
                foreach (DirectoryInfo subDir in directory.GetDirectories())
                {
                    // Recursion depth follows folder depth, and each call has its own try, so a
                    // failure inside one subdirectory does not stop its siblings.
                    GrantPermissionsToDirectoryAndFiles(subDir, accessRule);
                }
            }
            catch (FileNotFoundException ex)
            {
                Logger.DefaultInstance.TryLog(this, $"{LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_108)}{ex}");
            }
            catch (IOException ex)
            {
                Logger.DefaultInstance.TryLog(this, $"{LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_109)}{ex}");
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, $"{LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_109)}{ex}");
            }
        }

           

        /// <summary>
        /// Stops both schedulers, then saves their settings, tears down the channel, closes the
        /// logger and disposes. The scheduler calls use the null-conditional operator, so OnStop
        /// also runs after a start that never created them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStop()
        {
            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_32));
            updateScheduler?.Stop();
            pushScheduler?.Stop();
            updateScheduler?.SaveSettings();
            pushScheduler?.SaveSettings();

            try
            {
                if (ipcChannel != null)
                {
                    // StopListening and then UnregisterChannel take the channel out of
                    // ChannelServices; a RemotingException, as UnregisterChannel throws for a
                    // channel that is not registered, is swallowed so shutdown continues.
                    ipcChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(ipcChannel);
                    // ChannelServices.UnregisterChannel will internally dispose the instance
                    ipcChannel = null;
                }
            }
            catch (RemotingException)
            {
            }

            // These two fields are cleared before Dispose is called, so Dispose below reaches only
            // updateApplication, pushManager and pushScheduler.
            updateScheduler = null;
            updateInstaller = null;

            Logger.DefaultInstance.CloseLogger();

            Dispose();
        }

        /// <summary>
        /// Entry point for numeric commands from the host or from OnStart; any int is cast without
        /// a range check, and a value that matches no case below is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCustomCommand(int command)
        {
            OnCustomCommand((ServiceCommands)command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCustomCommand(ServiceCommands command)
        {
            // The command number is logged in invariant culture before dispatch. di is this
            // AppDomain's base directory, and the client paths below are built from it by
            // concatenating the append-path constant and the file name.
            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_33) +
                Convert.ToInt32(command, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

            switch (command)
            {
                case ServiceCommands.CheckNowFromUI:
                    // CheckNowFromUI goes through the same mutex check as a scheduler tick, while
                    // CheckNow launches the client directly with the silent-check arguments and no
                    // mutex check.
                    updateScheduler_ScheduleElapsedCaller();
                    break;
                case ServiceCommands.CheckNow:
                    ProcessSpawner.SpawnProcessAsActiveUser(di.FullName + UpdateManagerConstants.UpdateAppBaseAppendPath + UpdateManagerConstants.UpdateManagerFileName, UpdateManagerConstants.SilentCheckArguments);
                    break;
                // The leftover self-update installer is cleaned up first, and only then is the
                // client launched with the CheckNowPrevious arguments.
                case ServiceCommands.ModelInfoUpdated:
                    updateInstaller_SelfUpdateFinishedInvoker();
                    ProcessSpawner.SpawnProcessAsActiveUser(di.FullName + UpdateManagerConstants.UpdateAppBaseAppendPath + UpdateManagerConstants.UpdateManagerFileName, UpdateManagerConstants.CheckNowPrevious);
                    break;
                case ServiceCommands.PushNowFromUI:
                    pushScheduler_ScheduleElapsedCaller();
                    break;
                case ServiceCommands.SelfUpdateSuccess:
                    // executing self update install before any process
                    updateInstaller_SelfUpdateFinishedInvoker();
                    // A positive spawn result is logged together with its value; any other value
                    // logs a different message, and that includes the no-session value that the
                    // scheduler callers handle separately.
                    int sresult = ProcessSpawner.SpawnProcessAsActiveUser(di.FullName + UpdateManagerConstants.UpdateAppBaseAppendPath + UpdateManagerConstants.UpdateManagerFileName, UpdateManagerConstants.SelfUpdateSuccess);
                    if (sresult > 0)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_37) + sresult);
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_41));
                    }

                    break;

                // Only logs and removes the leftover installer; the schedulers and the channel are
                // left running.
                case ServiceCommands.ServiceShutDown:
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_46));
                    // executing self update install before any process
                    updateInstaller_SelfUpdateFinishedInvoker();
                    break;

                // Skips the installer cleanup and only launches the client with the failure
                // arguments; updateInstaller_SelfUpdateFailed also reaches this case.
                case ServiceCommands.SelfUpdateFailure:
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_43));
                    int result = ProcessSpawner.SpawnProcessAsActiveUser(di.FullName + UpdateManagerConstants.UpdateAppBaseAppendPath + UpdateManagerConstants.UpdateManagerFileName, UpdateManagerConstants.SelfUpdateFailure);
                    if (result > 0)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_44) + result);
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_45));
                    }
                    break;

                case ServiceCommands.SelfUpdateInstalling:
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_47));
                    break;

                // commands to ignore:
                case ServiceCommands.JitSuccess:
                // These values reach break with no action, and so does any value not listed, since
                // the switch has no default.
                case ServiceCommands.SelfUpdateFinished:
                case ServiceCommands.UpdateInstalling:
                case ServiceCommands.UpdatesFound:
                case ServiceCommands.UpdateInstalled:
                case ServiceCommands.UpdatesCancelled:
                case ServiceCommands.UpdatesFailed:
                case ServiceCommands.EulaRejected:
                    break;
            }
        }

        /// <summary>
        /// Decides from the stored update model whether the self-update installer came from a
        /// location it must clean up. If so, it waits for any running copy to exit and deletes the
        /// installer and its folder. It then clears and saves the stored installer path. Without
        /// the model file, installFilename stays null, which never equals the UNC location string,
        /// so the cleanup runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_SelfUpdateFinishedInvoker()
        {
            try
            {
                // to ensure if any UM_SelfUpdater still exists, wait for it to exit, so that we can delete the previous instance of Update Manager
                string installFilename = null;
                bool isNetworkPath = false;
                XmlDocument doc = new XmlDocument();

                // Two nodes are read: the location kind, compared with UpdateLocation.UNCPath
                // below, and directoryPath, the folder the self update came from.
                if (File.Exists(Path.Combine(UpdateManagerConstants.SettingsFolder, UpdateManagerConstants.UpdateModelDatFilename)))
                {
                    doc.Load(Path.Combine(UpdateManagerConstants.SettingsFolder, UpdateManagerConstants.UpdateModelDatFilename));

                    XmlNode ln = doc.DocumentElement.SelectSingleNode(UpdateManagerConstants.UnderstandFileLocationNode);
                    if (ln != null)
                    {
                        installFilename = ln.InnerText;
                    }

                    XmlNode directoryPathNode = doc.DocumentElement.SelectSingleNode("directoryPath");
                    if (directoryPathNode != null)
                    {
                        String directoryPath = null;
                        directoryPath = directoryPathNode.InnerText;

                        if (!string.IsNullOrEmpty(directoryPath))
                        {

                            // A path starting with the update-server UNC constant counts as a
                            // network path without examining any drive; other paths are judged by
                            // the drive type of their root.
                            if (directoryPath.StartsWith(UpdateManagerConstants.UpdateServerUNCPath))
                            {
                                // directly assigning isNetworkPath value  = true because self update file downloaded in update server
                                isNetworkPath = true;
                            }
                            else
                            {
                                DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
                                // Example: for D:\Updates the root is D:\, and if D: is a mapped
                                // network drive, isNetworkPath becomes true.
                                DriveInfo dInfo = new DriveInfo(dirInfo.Root.FullName);

                                if (DriveType.Network == dInfo.DriveType)
                                {
                                    isNetworkPath = true;
                                }
                            }
                        }

                    }

                }


                // Cleanup runs unless the location node says UNCPath and the source folder is
                // local. Example: location UNCPath with directoryPath on a mapped drive gives
                // false || true, so the installer is still removed.
                if (!(UpdateLocation.UNCPath.ToString() == installFilename) || isNetworkPath)
                {
                    // Derives the process name: every occurrence of the extension constant is
                    // removed, then everything up to and including the last backslash. Example:
                    // C:\x\Setup.exe becomes Setup when the constant matches its ending. With no
                    // backslash LastIndexOf returns -1, so Remove(0, 0) leaves the name unchanged.
                    string installerExeName = Settings.Default.SelfUpdateInstallFilename.Replace(UpdateManagerConstants.ExeExtension, string.Empty);
                    // Remove the leading UNC (\\) from the file path
                    installerExeName = installerExeName.Remove(0, installerExeName.LastIndexOf('\\') + 1);
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_128) + installerExeName);

                    // GetProcessesByName matches names without an extension, and WaitForExit has
                    // no timeout, so this blocks for as long as any matching process keeps
                    // running.
                    foreach (Process p in Process.GetProcessesByName(installerExeName))
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_74));
                        p.WaitForExit();
                    }

                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_127));

                    FileInfo installerFile = new FileInfo(Properties.Settings.Default.SelfUpdateInstallFilename);
                    DirectoryInfo installerDir = installerFile.Directory;
                    // DirectoryInfo.Delete() is not recursive and fails while the folder still
                    // holds other entries; any failure is retried once after two seconds and then
                    // only logged.
                    try
                    {
                        installerFile.Delete();
                        installerDir.Delete();
                    }
                    catch
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_48));
                        Thread.Sleep(2000);
                        try
                        {
                            installerFile.Delete();
                            installerDir.Delete();
                        }
                        catch
                        {
                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_75));
                        }
                    }
                }

                if (doc != null)
                {
                    doc = null;
                }

                // Cleared and saved on every pass that gets this far, including when the deletes
                // failed, so a later call no longer finds the old installer path.
                Properties.Settings.Default.SelfUpdateInstallFilename = string.Empty;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, ex);
            }

        }

        /// <summary>
        /// All three update scheduler events take this same path. The caller checks every Delayed
        /// flag itself, so which event fired does not change what happens.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateScheduler_ScheduleElapsed(object sender, EventArgs e)
        {
            updateScheduler_ScheduleElapsedCaller();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateScheduler_RestartScheduleElapsed(object sender, EventArgs e)
        {
            updateScheduler_ScheduleElapsedCaller();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateScheduler_AppRunningScheduleElapsed(object sender, EventArgs e)
        {
            updateScheduler_ScheduleElapsedCaller();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void pushScheduler_ScheduleElapsed(object sender, EventArgs e)
        {
            pushScheduler_ScheduleElapsedCaller();
        }

        /// <summary>
        /// Launches the push client from ApplicationBase and reports failure by throwing back into
        /// whatever raised the event. A positive spawn result throws
        /// PushUINotRunningErrorException. A result of -999 sets the push delay to
        /// PushManager.PushSchedulerDelayTime minutes and throws NoActiveUserException. Any other
        /// result waits one second before returning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void pushManager_PusAppLaunchRequested(object sender, EventArgs e)
        {
            int result = ProcessSpawner.SpawnProcessAsActiveUser(
                                       UpdateManagerConstants.ApplicationBase + UpdateManagerConstants.UpdateAppBaseAppendPath + UpdateManagerConstants.PushAppFilename,
                                       UpdateManagerConstants.PushAppArguments);
            if (result > 0)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_49));
                throw new PushUINotRunningErrorException(-1);
            }
            else if (-999 == result)
            {
                // The delay is set before throwing, so the postponement stays in place even though
                // this launch is abandoned.
                pushScheduler.Delay = TimeSpan.FromMinutes(PushManager.PushSchedulerDelayTime);
                throw new NoActiveUserException(LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_50));
            }
            Thread.Sleep(1000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void pushManager_PushDelayRequested(object sender, PushDelayRequestedEventArgs e)
        {
            // The delay requested by the push manager goes straight to the scheduler, replacing
            // whatever delay was set before.
            pushScheduler.Delay = e.Delay;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void pushManager_PushAttemptFail(object sender, EventArgs e)
        {
            // The counter runs 0, 1, 2 and then wraps: at 2 the next failure resets it instead of
            // incrementing. Example: failures starting from counts 0, 1 and 2 leave 1, 2 and 0.
            if (pushScheduler.PushAttempts < 2)
            {
                pushScheduler.PushAttempts++;
            }
            else
            pushScheduler.PushAttempts = 0;
        }

        /// <summary>
        /// Reuses the failure command to launch the client with the failure arguments, then starts
        /// the schedulers that SelfUpdateInstalling stopped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_SelfUpdateFailed(object sender, EventArgs e)
        {
            // custom UM_SELFUPDATEFailed command

            OnCustomCommand(ServiceCommands.SelfUpdateFailure);

            updateScheduler.Start();
            pushScheduler.Start();
        }

        /// <summary>
        /// The schedulers stay stopped until SelfUpdateFailed or UpdateInstalled starts them again;
        /// a finished self update leads to a restart request instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_SelfUpdateInstalling(object sender, EventArgs e)
        {
            // Stopping schedulers during custom self update in order to prevent update process from starting during self update
            updateScheduler.Stop();
            pushScheduler.Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_UpdateInstalled(object sender, UpdateInstalledEventArgs e)
        {
            // Starts both schedulers again after UpdateInstalling stopped them; the event
            // arguments are not used.
            updateScheduler.Start();
            pushScheduler.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_SelfUpdateFinished(object sender, EventArgs e)
        {
            // ModelInfoUpdated is the code sent to the host; it is boxed as the thread's start
            // argument and unboxed by the overload below.
            int restartCode = (int)ServiceCommands.ModelInfoUpdated;

            Thread restarterThread = new Thread(new ParameterizedThreadStart(updateInstaller_SelfUpdateFinished));
            restarterThread.Name = UpdateManagerConstants.ApplicationRestarterThreadName;
            // As a background thread it does not keep the process alive, and the installer's event
            // call returns without waiting for the host callback.
            restarterThread.IsBackground = true;

            restarterThread.Start(restartCode);
        }

        /// <summary>
        /// Both schedulers are stopped for the length of an install and started again by
        /// updateInstaller_UpdateInstalled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_UpdateInstalling(object sender, UpdateInstallingEventArgs e)
        {
            updateScheduler.Stop();
            pushScheduler.Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateInstaller_SelfUpdateFinished(object code)
        {
            try
            {
                updateServiceCallback.OnRestartRequired((int)code);
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_51));
                Logger.DefaultInstance.TryLog(this, ex);
            }
        }

        /// <summary>
        /// Checks the shared named mutex to see whether another holder exists, then starts the
        /// client silently in the active user's session only if this call created the mutex. The
        /// mutex handle is closed at the end of the using block, before the launch, so the check
        /// reflects only that moment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updateScheduler_ScheduleElapsedCaller()
        {
            try
            {
                bool mutexCreated = false;

                using (Mutex m = new Mutex(true, UpdateManagerConstants.UpdateManagerMutexString, out mutexCreated))
                {
                    if (!mutexCreated)
                    {
                        Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_52));
                    }
                }

                if (mutexCreated)
                {
                    int result = ProcessSpawner.SpawnProcessAsActiveUser(
                                                UpdateManagerConstants.ApplicationBase + UpdateManagerConstants.UpdateAppBaseAppendPath + UpdateManagerConstants.UpdateManagerFileName,
                                                UpdateManagerConstants.SilentCheckArguments);
                    // A positive spawn result is logged with its value. The value -999, which the
                    // push launch handler turns into NoActiveUserException, instead renews each
                    // pending delayed notification by ten minutes.
                    if (result > 0)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_53) + result);
                    }
                    else if (-999 == result)
                    {
                        // Each delay kind is renewed only when its flag is already set, so no new
                        // delay is started when none was pending.
                        if (updateScheduler.Delayed)
                        {
                            updateScheduler.DelayNotification(TimeSpan.FromMinutes(10));
                        }
                        if (updateScheduler.RestartDelayed)
                        {
                            updateScheduler.RestartDelayNotification(TimeSpan.FromMinutes(10));
                        }
                        if (updateScheduler.AppRunningDelayed)
                        {
                            updateScheduler.AppRunningDelayNotification(TimeSpan.FromMinutes(10));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_54));
                Logger.DefaultInstance.TryLog(this, ex);
                // Logged and rethrown, so the exception also reaches the scheduler event or
                // command that called this method.
                throw;
            }
        }
        /// <summary>
        /// Builds an inventory of installed products. The XML list supplies component keys and
        /// product names, and WMI Win32_Product entries are matched against it first. Components
        /// still unmatched are then matched against install locations from the uninstall registry
        /// keys. Every match is written out through the JSON writer. pickSoftwareName maps each
        /// component key to "location,date" and is filled in place by both passes. A failed WMI
        /// query is logged and returns before anything is written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FetchInstalledApplications()
        {
                var productIdMapping = LoadProductIdMappings();
                var registryDataMappings = new Dictionary<string, string>();
                var pickSoftwareName = new Dictionary<string, string>(); ;
                try
                {
                    var searchQuery = new ManagementObjectSearcher($"select * from Win32_Product ");

                    foreach (ManagementObject m in searchQuery.Get())
                    {
                        var app_Name_Ver = m["Name"] as string;
                        // Names are compared in upper case with all spaces removed, the same shape
                        // as the space-free names loaded from the XML. Example: "Foo Bar 5.1"
                        // becomes FOOBAR5.1.
                        app_Name_Ver = app_Name_Ver.Replace(" ", "").ToUpper();
                        string app_Install_Location = m["InstallLocation"] as string;

                        string app_Install_Date = m["InstallDate"] as string;
                        try
                        {
                            // yyyyMMdd is rewritten as MM/dd/yyyy. A missing or malformed date
                            // throws and is logged, and the raw value is kept; a null value joins
                            // as empty text below.
                            app_Install_Date = DateTime.ParseExact(app_Install_Date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy");
                        }
                        catch (Exception ex)
                        {
                            Logger.DefaultInstance.TryLog(null, "Conveting date failed in Software name and install date picking from win32_product");
                            Logger.DefaultInstance.TryLog(null, ex);
                        }
                        // Location and date are joined by a comma;
                        // SendInstalledSoftwareNameToUpdateLibrary splits on that comma later.
                        string appInfo = app_Install_Location + "," + app_Install_Date;
                        app_Name_Ver = ReplaceApplicationName(app_Name_Ver);

                            foreach (KeyValuePair<string,string> item in productIdMapping)
                        {
                            string checkKey = item.Key;
                            // The XML product name must contain the normalised WMI name, not the
                            // other way round. Example: XML FooBarSuite, upper-cased to
                            // FOOBARSUITE, matches WMI FOOBAR but not FOOBARSUITEPRO.
                            if (item.Value.ToUpper().Contains(app_Name_Ver))
                            {
                                try
                                {
                                    // This one product name is stored under a fixed key chosen by
                                    // operating system bitness instead of the XML component key.
                                    if (app_Name_Ver.Contains("TORLALORVERIFICATIONSERVICES"))
                                    {                                       
                                        if (Environment.Is64BitOperatingSystem)
                                        {
                                            pickSoftwareName.Add("TorlalorVerificationServices64", appInfo.ToString());
                                        }
                                        else
                                        {
                                            pickSoftwareName.Add("TorlalorVerificationServices32", appInfo.ToString());
                                        }
                                    }
                                    else
                                    {
                                        pickSoftwareName.Add(checkKey.ToString(), appInfo.ToString());
                                    }
                                    // Breaks after a successful add, so one WMI product fills at
                                    // most one component. When Add throws on a duplicate key, the
                                    // catch moves on to the next component.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Logger.DefaultInstance.TryLog(null, "Dictionary Adding Key process is failed due to duplicate key exists in the dictionary.But it is working fine");
                                    Logger.DefaultInstance.TryLog(null, ex);
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }             
                    }

             
                    // Components without a WMI match go into registryDataMappings. The registry
                    // pass adds to pickSoftwareName in place, so its return value is not needed
                    // before sending.
                    registryDataMappings=MergeSoftwarenameToDictionary(productIdMapping,pickSoftwareName,registryDataMappings);
                    MergeRegistryDataMappingsToPickSoftwareName(PickInstalledApplicationsFromRegistryPath(), pickSoftwareName, registryDataMappings);
                // Everything matched by either pass is written in a single loop.
                SendInstalledSoftwareNameToUpdateLibrary(pickSoftwareName);
                }
                catch (ManagementException ex)
                {
                    Logger.DefaultInstance.TryLog(null, "Execution of Win32_product query have been failed.");
                    Logger.DefaultInstance.TryLog(null, ex);
                    return;
                }
        }

        /// <summary>
        /// Reads the support XML forward-only. Each UpdateComponent element gives a key, taken from
        /// its Name attribute. The value is the text of the next SoftwareProductName element with
        /// spaces removed. ReadToFollowing searches past the current element, so a component
        /// without its own SoftwareProductName takes the one from the component after it. A missing
        /// file, bad XML or a duplicate Name is logged, and whatever was gathered so far is
        /// returned; that may be empty, and then no product can match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string,string> LoadProductIdMappings()
        {
            Dictionary<string, string> productIdMapping = new Dictionary<string, string>();         
            try
            {
                // Load both registry checks and Win32 product names from the XML file
                var xmlPath = Path.Combine(UpdateManagerConstants.SettingsFolder, UpdateManagerConstants.Update_Manager_SupportFile);
                using (XmlReader reader = XmlReader.Create(xmlPath))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "UpdateComponent")
                        {
                            string guid = reader.GetAttribute("Name");

                            reader.ReadToFollowing("SoftwareProductName");
                            // Example: "Foo Bar Suite" is stored as FooBarSuite; case is kept here
                            // and upper-cased only when compared.
                            string productNameToCheck = reader.ReadElementContentAsString().Replace(" ", "");

                            productIdMapping.Add(guid, productNameToCheck);
                        }
                    }
                }
                return productIdMapping;
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(null, "Reading upadetmanager-support file is failed from ServiceCallingMethod / " + UpdateManagerConstants.Update_Manager_SupportFile);
                Logger.DefaultInstance.TryLog(null, ex);
                return productIdMapping;
            }

        }

        /// <summary>
        /// Maps normalised names to the form the XML names contain. Names containing the first long
        /// prefix lose that prefix and keep their suffix and version. Names containing one of the
        /// other literals collapse to a fixed literal, so version text no longer affects matching.
        /// The first matching branch wins, and other names pass through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReplaceApplicationName(string appNameversion)
        {
            // Example: the long prefix followed by LITE2.0 leaves LITE2.0, while the prefix
            // followed by only a version leaves just the version.
            if (appNameversion.Contains("TORLALORDESKTOPINNOVATIONCENTERLITE") || appNameversion.Contains("TORLALORDESKTOPINNOVATIONCENTER"))
            {
                appNameversion = appNameversion.Replace("TORLALORDESKTOPINNOVATIONCENTER", "");
            }
            else if (appNameversion.Contains("TORLALORVERIFICATIONSERVICES"))
            {
                appNameversion = "TORLALORVERIFICATIONSERVICES";
            }
            else if (appNameversion.Contains("TORLALORFACTORYSERVICEINFORMATIO"))
            {
                appNameversion = "TORLALORFACTORYSERVICEINFORMATIO";
            }
            else if (appNameversion.Contains("TORLALORINCORPORATEDTORLALORFACTORYSERVICEINFORMATIO"))
            {
                appNameversion = "TORLALORFACTORYSERVICEINFORMATIO";
            }
            return appNameversion;
        }

        /// <summary>
        /// Writes one record per matched component. Part 0 of the value is the install location, or
        /// the display version for registry matches. Part 1 is the date, and today's date replaces
        /// an empty or whitespace-only one. A failure on one entry is logged without stopping the
        /// rest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SendInstalledSoftwareNameToUpdateLibrary(Dictionary<string, string> pickSoftwareName)
        {
            foreach (KeyValuePair<string, string> item in pickSoftwareName)
            {
                string softwareKey = item.Key;
                string[] softwareInfo = item.Value.Split(new char[] { ',' });
                DateTime now = DateTime.Now;
                // TimeOfDay.ToString gives hours, minutes and seconds plus a seven-digit fraction
                // when it is non-zero, for example 14:03:07.1234567, and this text is appended
                // after the date.
                string currentTime = now.TimeOfDay.ToString();
                try
                {
                    JSONWriter jsonWriter = new JSONWriter();
                    if (string.IsNullOrEmpty(softwareInfo[1].Trim()))
                    {
                        softwareInfo[1] = DateTime.Now.ToString("MM/dd/yyyy");
                    }
                    jsonWriter.WriteInfo(softwareKey, softwareKey, softwareInfo[0], 1, 1, "Installed", softwareInfo[1] + " " + currentTime, "UpdateService");
                }
                catch (Exception ex)
                {
                    Logger.DefaultInstance.TryLog(null, "Writing installed software details failed.");
                    Logger.DefaultInstance.TryLog(null, ex);
                }
            }
        }

        /// <summary>
        /// Copies into registryDataMappings every component key that the WMI pass did not fill,
        /// together with its product name, so the registry pass only searches for components that
        /// are still missing. It fills and returns the same dictionary that was passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> MergeSoftwarenameToDictionary(Dictionary<string, string> productIdMapping, Dictionary<string, string> pickSoftwareName, Dictionary<string, string> registryDataMappings)
        {
            foreach (KeyValuePair<string, string> item in productIdMapping)
            {
                string checkKey = item.Key;
                if (!pickSoftwareName.ContainsKey(checkKey))
                {
                    registryDataMappings.Add(checkKey.ToString(),item.Value.ToString());
                }
            }
            return registryDataMappings;
        }

        /// <summary>
        /// Reads the HKLM uninstall key in both the 64-bit and the 32-bit registry view, so native
        /// and 32-bit installs both appear whatever the bitness of this process. Each kept entry
        /// maps its InstallLocation to "DisplayVersion,date". The 64-bit view is read first, and
        /// the first entry seen for a given location wins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> PickInstalledApplicationsFromRegistryPath()
        {
            Dictionary<string, string> registryData = new Dictionary<string, string>();
            string productDisplayName = "DisplayName";
            string productRegistryLocation = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            var x64RegistryLocation = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(productRegistryLocation, false);
            if (x64RegistryLocation != null)
            {
                foreach (string subKeyName in x64RegistryLocation.GetSubKeyNames())
                {
                    using (RegistryKey regKey = x64RegistryLocation.OpenSubKey(subKeyName))
                    {
                        string registry_DisplayName = regKey.GetValue("DisplayName") as string;
                        string registry_Path = regKey.GetValue("InstallLocation") as string;
                        string registry_Date = regKey.GetValue("InstallDate") as string;
                        string install_Path = regKey.GetValue("DisplayVersion") as string;
                        // Keeps only entries whose DisplayName value contains the text held in
                        // productDisplayName; entries without a DisplayName are skipped.
                        if (registry_DisplayName != null && registry_DisplayName.Contains(productDisplayName))
                        {
                            string reg_Date;
                            try
                            {
                                if (!string.IsNullOrEmpty(registry_Date))
                                {
                                    // Same yyyyMMdd to MM/dd/yyyy conversion as the WMI pass; an
                                    // unparsable date is logged and kept raw, and an empty one
                                    // stays empty.
                                    registry_Date = DateTime.ParseExact(registry_Date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.DefaultInstance.TryLog(null, "Conveting date failed in Software name and install date picking from win32_product");
                                Logger.DefaultInstance.TryLog(null, ex);
                            }
                            // DisplayVersion goes in the first slot, where the WMI pass puts the
                            // install location, and the writer receives it in that same position.
                            reg_Date = install_Path + "," + registry_Date;

                            if (!registryData.ContainsKey(registry_Path))
                            {
                                registryData.Add(registry_Path, reg_Date);
                            }
                        }
                    }
                }


            }

            // The 32-bit view is read after the 64-bit one, so a location already recorded from
            // the 64-bit view keeps its earlier value.
            var x86RegistryLocation = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(productRegistryLocation, false);
            if (x86RegistryLocation != null)
            {
                foreach (string subKeyName in x86RegistryLocation.GetSubKeyNames())
                {
                    using (RegistryKey regKey = x86RegistryLocation.OpenSubKey(subKeyName))
                    {
                        string registry_DisplayName = regKey.GetValue("DisplayName") as string;
                        string registry_Path = regKey.GetValue("InstallLocation") as string;
                        string registry_Date = regKey.GetValue("InstallDate") as string;
                        string install_Path = regKey.GetValue("DisplayVersion") as string;
                        if (registry_DisplayName != null && registry_DisplayName.Contains(productDisplayName))
                        {
                            string reg_Date;
                            try
                            {
                                if (!string.IsNullOrEmpty(registry_Date))
                                {
                                    registry_Date = DateTime.ParseExact(registry_Date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.DefaultInstance.TryLog(null, "Conveting date failed in Software name and install date picking from win32_product");
                                Logger.DefaultInstance.TryLog(null, ex);
                            }
                            reg_Date = install_Path + "," + registry_Date;
                            if (!registryData.ContainsKey(registry_Path))
                            {
                                registryData.Add(registry_Path, reg_Date);
                            }
                        }
                    }
                }
            }
            return registryData;
        }

        /// <summary>
        /// For each registry entry, upper-cases its install location and removes its spaces. It
        /// then finds a component still unmatched whose product name contains that text and records
        /// the registry value under the component key. Example: C:\Program Files\Foo becomes
        /// C:\PROGRAMFILES\FOO and matches only a product name containing that whole string.
        /// pickSoftwareName is filled in place and also returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> MergeRegistryDataMappingsToPickSoftwareName(Dictionary<string, string> registryData, Dictionary<string, string> pickSoftwareName, Dictionary<string, string> registryDataMappings)
        {
            foreach (KeyValuePair<string, string> registryItem in registryData)
            {
                string registryName = registryItem.Key.ToUpper().Replace(" ", "");
                string registryValue = registryItem.Value;
                foreach (KeyValuePair<string, string> item in registryDataMappings)
                {
                    string checkKey = item.Key;
                    if (item.Value.ToUpper().Contains(registryName))
                    {
                        try
                        {
                            // The break follows only a successful add; when the key is already
                            // taken, the loop goes on trying later components.
                            if (!pickSoftwareName.ContainsKey(checkKey))
                            {
                                pickSoftwareName.Add(checkKey.ToString(), registryValue.ToString());
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.DefaultInstance.TryLog(null, "Dictionary Adding Key process is failed due to duplicate key exists in the dictionary.But it is working fine");
                            Logger.DefaultInstance.TryLog(null, ex);
                        }
                    }
                }
            }
            return pickSoftwareName;
        }

        /// <summary>
        /// Runs a push tick unless the push manager is already processing. It checks the named
        /// mutex, empties the result file if it has content and moves finished result files. It
        /// then runs pushManager.Process and applies any frequency that call returns. Last, it runs
        /// the installed-software inventory when its interval has passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void pushScheduler_ScheduleElapsedCaller()
        {
            if (!pushManager.CurrentlyProcessing)
            {
                bool mutexCreated = false;
                // Uses the same mutex name as the update caller, so a push tick is skipped
                // whenever the mutex already exists.
                using (Mutex m = new Mutex(true, UpdateManagerConstants.UpdateManagerMutexString, out mutexCreated)) {
                // Ensure a single instance of the console app instance is launched.
                if (!mutexCreated)
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_52));
                }
                }
                if (mutexCreated)
                {
                    try
                    {
                                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_55));

                                string resultPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + UpdateManagerConstants.HmiCheckCustomFiledAppendPath;


                                // The file is truncated to zero length, not deleted, and only when
                                // it exists and has content.
                                if (File.Exists(resultPath) && new FileInfo(resultPath).Length > 0)
                                {
                                    File.WriteAllText(resultPath, string.Empty);
                                }
                      
                        ServiceCallingMethod();

                        // Process returns the next push frequency; the UndefinedPushFrequency
                        // sentinel means the current frequency is kept and nothing is saved.
                        TimeSpan frequency = pushManager.Process();

                        if (UpdateManagerConstants.UndefinedPushFrequency != frequency)
                        {
                            pushScheduler.Frequency = frequency;
                            pushScheduler.SaveSettings();
                        }

                        try
                        {
                            lastUpdated = Settings.Default.LastUpdateRunTime;
                            TimeSpan timeInterval = DateTime.Now - lastUpdated;
                            updateFrequency = Settings.Default.UpdateRunFrequency;
                            // Example: with a 60-day frequency and the last run 61 days ago, the
                            // inventory runs; after 59 days it does not. The new run time and
                            // interval are saved before FetchInstalledApplications, so a run that
                            // throws still counts.
                            if (timeInterval >= updateFrequency)
                            {
                                Settings.Default.LastUpdateRunTime = DateTime.Now;
                                Settings.Default.UpdateRunFrequency = TimeSpan.FromDays(60);
                                Settings.Default.Save();
                                FetchInstalledApplications();
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.DefaultInstance.TryLog(this, ex);
                            //Update to win32_product time for the upcoming immediate invoke of the win32_product
                            Settings.Default.LastUpdateRunTime = DateTime.Now;
                            // The failure path stores the same 60-day interval, so a failing
                            // inventory is not tried again until that interval has passed.
                            Settings.Default.UpdateRunFrequency = TimeSpan.FromDays(60);
                            Settings.Default.Save();
                        }
                    }
                    catch (NoActiveUserException ex)
                    {
                        // Only NoActiveUserException is handled here, and it pushes the next push
                        // tick back by ten minutes; any other exception from Process or the file
                        // steps leaves this method.
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_56));
                        Logger.DefaultInstance.TryLog(this, ex);
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_57));
                        pushScheduler.Delay = TimeSpan.FromMinutes(10);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the paths in the download directory whose names match the *_*.json pattern;
        /// Directory.GetFiles throws if the directory does not exist, and ServiceCallingMethod
        /// catches that.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] GetResultFilesMultiple()
        {
            string[] Resultfiles = null;
            Regex myRegex = null;
            myRegex = new Regex("[a-z]*_[a-z]*_[a-z]*.json$");
            if (myRegex != null)
            {
                Resultfiles =  System.IO.Directory.GetFiles(UpdateManagerConstants.DownloadDirectory, "*_*.json");
            }
            return Resultfiles;
        }

        /// <summary>
        /// Moves each non-empty result file that passes the writer's validity check from the
        /// download directory into the settings folder. Files that fail the check are deleted, and
        /// empty files are left in place. Any exception is logged with its message and ends the
        /// loop, so the remaining files wait for the next tick; that includes File.Move meeting an
        /// existing destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ServiceCallingMethod()
        {
            JSONWriter DTCWriteProgram = new JSONWriter();
            try
            {
                string[] HMIResultFiles = GetResultFilesMultiple();
                if (HMIResultFiles != null)
                {
                    foreach (string resultFile in HMIResultFiles)
                    {
                        if (File.Exists(resultFile))
                        {
                            if (!new FileInfo(resultFile).Length.Equals(0L))
                            {
                                // To check json file is valid or not 
                                if (DTCWriteProgram.Checkjsonvalidornot())
                                {
                                    // The destination path is the settings folder constant
                                    // followed directly by the file name; File.Move throws if a
                                    // file already exists there.
                                    File.Move(resultFile, UpdateManagerConstants.SettingsFolder + Path.GetFileName(resultFile));
                                    File.Delete(resultFile);
                                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.UTILITIES_89)+ resultFile);
                                }
                                else
                                {
                                    File.Delete(resultFile);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerMessageCodes.APPLICATION_75) + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when an assembly already loaded into this AppDomain has a location that
        /// contains the file name of filename, and its path also contains either the settings
        /// folder or the full filename, all compared in lower case. Example: for C:\Svc\A.dll, an
        /// assembly loaded from c:\svc\a.dll passes through the second test. One loaded from
        /// another folder passes only if its path contains the settings folder. Because the
        /// comparison is by substring, a file named xa.dll also matches a.dll.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsfileLoaded(string filename)
        {
            bool isValid = false;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var loadedPath = assembly.Location.ToLower().ToString();
                var loadedDLL = Path.GetFileName(filename);
                if (loadedPath.Contains(loadedDLL.ToLower()))
                {
                    if (loadedPath.Contains(UpdateManagerConstants.SettingsFolder.ToLower()) || loadedPath.Contains(filename.ToLower()))
                    {
                        isValid = true;
                        break;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Returning null gives this remoting object an unlimited lifetime, so a proxy the host
        /// holds is not disconnected when a default lease runs out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Disposes each component that is still referenced, and only on the first call. The
        /// finalizer passes false, which only sets the flag, because other managed objects may
        /// already have been finalised by then.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed objects
                    if (updateInstaller != null) updateInstaller.Dispose();
                    if (updateApplication != null) updateApplication.Dispose();
                    if (pushManager != null) pushManager.Dispose();
                    if (updateScheduler != null) updateScheduler.Dispose();
                    if (pushScheduler != null) pushScheduler.Dispose();

                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Set by the first Dispose(bool) call, so every later call does nothing.
        /// </summary>
        private bool _disposed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~UpdateService()
        {
            Dispose(false);
        }
    }
}
