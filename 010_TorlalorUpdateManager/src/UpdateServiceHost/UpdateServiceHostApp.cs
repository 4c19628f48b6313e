using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.IO;
using System.Security.Policy;
using System.Runtime.Remoting;
using System.Configuration.Install;
using System.ComponentModel;
using System.Security;
using System.Threading;
using Torlalor.UpdateManager.UpdateServiceShared;
using System.Diagnostics.CodeAnalysis;

namespace Torlalor.UpdateManager.UpdateServiceHost
{
	#region class UpdateServiceHostApp

    /// <summary>
    /// Defines a Windows Service that manages the lifetime of the Update Service, in the form of an AppDomain.
    /// </summary>
	public class UpdateServiceHostApp : ServiceBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateServiceHostApp()
        {
            this.actualUpdateService = null;
            this.actualAppDomain = null;

            this.ServiceName = UpdateManagerConstants.ServiceName;
        }

        #region main entry point

        /// <summary>
        /// The main entry point for the UpdateServiceHostApp.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Main(string[] args)
        {
            ServiceBase.Run(new UpdateServiceHostApp());

			return;
        }

        #endregion main entry point

        #region public methods

        #region System.ServiceProcess.ServiceBase overrides

        /// <summary>
        /// Supports sending custom commands to the service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnCustomCommand(
            int command)
        {
            // Custom commands are only valid while a component is hosted. After a failed start or
            // a stop the field is null, and this throws.
            if (this.actualUpdateService == null)
            {
                throw new InvalidOperationException(/* Invariant */ "actualUpdateService != null");
            }

            this.actualUpdateService.OnCustomCommand(command);

            return;
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="args">
        /// A collection of startup arguments to the service.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStart(
            string[] args)
        {
            this.Start(args);

            return;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStop()
        {
            if (this.actualUpdateService != null)
            {
                this.Stop();
            }

            return;
        }

        #endregion System.ServiceProcess.ServiceBase overrides

        #endregion public methods

        #region private methods

        /// <summary>
        /// Generates a new application domain that is capable of providing updates.
        /// </summary>
        /// <returns>
        /// The application domain that was generated as a result.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AppDomain CreateUpdateDomain()
        {
            // Figure out where our AppDomain is currently running.
            string executionPath = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;

            // Generate a cache path for the hosted update domain and do so in a way that prevents us from 
            // having to worry about having write permissions to the directory are running out of.
            string updateCachePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // ServiceName is appended so that each service name gets its own cache folder under
            // common application data.
            updateCachePath = Path.Combine(
                updateCachePath,
                "Torlalor/UpdateManager/" + ServiceName);

            // Make a clone of the security policy so that the newly created AppDomain has a copy (but not the same object).
            Evidence evidence = new Evidence(AppDomain.CurrentDomain.Evidence);

            // Make a clone of the AppDomainSetup because Microsoft designed this class to be inherited and not initialized
            // because we can't count on the CLR creating the same derived class as our current domain has (Evil, no?)
            AppDomainSetup appDomainSetup = new AppDomainSetup();

            appDomainSetup.ApplicationName = this.ServiceName;
            // Shadow copying loads copies of the assemblies from CachePath, so the files in
            // executionPath stay unlocked and can be replaced while the domain runs.
            appDomainSetup.ShadowCopyFiles = "true";
            // CachePath is the folder that CleanupAppDomain deletes recursively after unload, so
            // it must point only at data this host owns.
            appDomainSetup.CachePath = updateCachePath;
            appDomainSetup.ShadowCopyDirectories = executionPath;

            appDomainSetup.ApplicationBase = executionPath;
            appDomainSetup.PrivateBinPath = executionPath;

            // Create an AppDomain with the needed information to run Update Service properly.
            return AppDomain.CreateDomain("", evidence, appDomainSetup);
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="args">
        /// A collection of startup arguments to the service.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start(
            string[] args)
        {
            // Create the hosting context.
            this.actualAppDomain = this.CreateUpdateDomain();

            if (this.actualAppDomain == null)
            {
                throw new InvalidOperationException(/* Invariant */ "actualAppDomain != null");
            }

            // Free space is measured on the drive that holds the shadow-copy cache, since that is
            // where copies of the binaries are written, not the drive the executable runs from.
            if (this.CheckAppDomain(this.actualAppDomain.SetupInformation.CachePath))
            {
                // Need to find the assembly path so that we can tell it what it needs to load.
                string serviceTypeAssemblyPath = Path.Combine(
                    this.actualAppDomain.SetupInformation.ApplicationBase,
                    "UpdateManager.dll");

                string serviceTypeName = "Torlalor.UpdateManager.UpdateService.UpdateService";
                // The full assembly name is read from the file on disk so that
                // CreateInstanceAndUnwrap binds to exactly the version present in ApplicationBase.
                string serviceAssemblyName = AssemblyName.GetAssemblyName(serviceTypeAssemblyPath).FullName;

                // Get the proxy that will be used in communication with the host domain (and thus the service, pseudo-transparently).
                this.actualUpdateService = (IUpdateService)this.actualAppDomain.CreateInstanceAndUnwrap(
                    serviceAssemblyName,
                    serviceTypeName);

                // Create the proxy that is used by the service to communicate directly with this host.
                UpdateServiceCallbackProxy serviceCallbackProxy = new UpdateServiceCallbackProxy();

                // The handler is attached before OnStart, so a restart request raised during
                // startup is not lost.
                serviceCallbackProxy.RestartRequired += new EventHandler<RestartRequiredEventArgs>(serviceCallbackProxy_RestartRequired);

                try
                {
                    this.actualUpdateService.OnStart(args, serviceCallbackProxy);
                }
                catch (SecurityException)
                {
                    // Security or remoting failures while starting the hosted component stop this
                    // service instead of letting the exception escape OnStart. Other exception
                    // types still propagate.
                    base.Stop();
                }
                catch (RemotingException)
                {
                    base.Stop();
                }
            }
            else
            {
                // When space is too low the service stops itself instead of loading the component.
                // actualUpdateService stays null in that case.
                string updateCachePath = this.actualAppDomain.SetupInformation.CachePath;
                AppDomain.Unload(this.actualAppDomain);
                this.CleanupAppDomain(updateCachePath);
                this.actualAppDomain = null;
                base.Stop();
            }

            return;
        }

        /// <summary>
        /// Handles the RestartRequired event from the UpdateService class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void serviceCallbackProxy_RestartRequired(
            object sender,
            RestartRequiredEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                throw new ArgumentNullException(/* Invariant */ "eventArgs");
            }

            // The restart runs on its own thread because the event is raised from inside the
            // hosted domain. Stop unloads that domain, and doing that on the thread that is still
            // executing the callback would tear down the caller. As a background thread it does
            // not keep the process alive once the service has stopped.
            Thread restartThread = new Thread(
                new ParameterizedThreadStart(RestartUpdateService))
            {
                Priority = ThreadPriority.Highest,
                Name = "Update Service Restart Thread",
                IsBackground = true
            };

            // Command is boxed as object for ParameterizedThreadStart. RestartUpdateService casts
            // it straight back to int, so it must stay an int.
            restartThread.Start(eventArgs.Command);

            return;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Stop()
        {
            // actualUpdateService is checked here, but actualAppDomain is used below without a
            // check. Both fields are set and cleared together.
            if (this.actualUpdateService == null)
            {
                throw new InvalidOperationException(/* Invariant */ "actualUpdateService != null");
            }

            // Communicate the stop to the service.
            this.actualUpdateService.OnStop();

            // The cache path is read before the unload because SetupInformation cannot be reached
            // once the domain is gone.
            string updateCachePath = this.actualAppDomain.SetupInformation.CachePath;

            // Unload the service.
            AppDomain.Unload(this.actualAppDomain);

            // Remove any temporary files that might have been left behind.
            this.CleanupAppDomain(updateCachePath);

            // Clear out our field members.
            this.actualUpdateService = null;
            // Both fields are cleared so that a later Start builds a fresh domain and proxy.
            this.actualAppDomain = null;

            return;
        }

        /// <summary>
        /// Deletes any directories or file left behind by the AppDomain.
        /// </summary>
        /// <remarks>
        /// Note that this method is resilient to encountering errors when invoking delete so that
        /// we don't accidentally cause the service to fail just because we couldn't clean up after ourselves.
        /// </remarks>
        /// <param name="updateCachePath">
        /// The path at which the temporary files to be deleted reside.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanupAppDomain(
            string updateCachePath)
        {
            if (updateCachePath == null)
            {
                throw new ArgumentNullException(/* Invariant */ "updateCachePath");
            }

            if (Directory.Exists(updateCachePath))
            {
                try
                {
                    // The recursive delete removes the shadow copies only after AppDomain.Unload
                    // has released them. Failures are swallowed so that cleanup never fails the
                    // stop.
                    Directory.Delete(updateCachePath, true);
                }
                catch
                {
                    // Ignore errors; worst that happens is that we have directories left over (temporary files/application data).
                }
            }

            return;
        }

        /// <summary>
        /// Determines that the hosted service has appropriate disk space available to successfully operate.
        /// </summary>
        /// <param name="path">
        /// The path on which to evaluate the determination.
        /// </param>
        /// <returns>
        /// true if disk space to operate is available, false if not enough.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckAppDomain(
            string path)
        {
            // An empty path is rejected here as well as null, because DriveInfo cannot resolve a
            // drive from it.
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(/* Invariant */ "path");
            }

            bool retval = false;

            // Verify that there is space left on the drive to store the files we need.
            DriveInfo info = new DriveInfo(path);

            // DISK_SPACE_THRESHOLD is 15728640 bytes, which is 15 × 1024 × 1024, or 15 MiB. The
            // check is strict, so exactly 15 MiB free fails.
            if (info.AvailableFreeSpace > DISK_SPACE_THRESHOLD)
            {
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Restarts the Update Service and applies the supplied command to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RestartUpdateService(
            object command)
        {
            // Sleep for 100ms before restarting the update service.
            Thread.Sleep(100);
            
            // The command becomes the single startup argument of the new instance. For example, 5
            // is passed as args { "5" }.
            string serviceCommand = ((int)command).ToString();

            // Stop must finish before Start, because Start replaces both fields. Starting first
            // would leave the old domain loaded with no reference to unload it.
            this.Stop();
            this.Start(new string[] { serviceCommand });
        }

        #endregion private methods

        #region private fields

        // The minimum free disk space (in bytes) required to host the service.
        private const long DISK_SPACE_THRESHOLD = 15728640L;

        // The update service hosted within the AppDomain.
        private IUpdateService actualUpdateService;

        // The AppDomain that the external one is hosted within.
        private AppDomain actualAppDomain;

        #endregion private fields
    }

    #endregion class UpdateServiceHostApp

    #region class UpdateServiceHostInstaller

    /// <summary>
    /// Installs the Update Service host using InstallUtil.
    /// </summary>
	[RunInstaller(true)]
    public class UpdateServiceHostInstaller : Installer
    {
        /// <summary>
        /// Initializes a new instance of the UpdateServiceHostInstaller class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateServiceHostInstaller()
        {
            this.processInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            // LocalSystem needs no credentials, so Username and Password are left null.
            this.processInstaller.Account = ServiceAccount.LocalSystem;
            this.processInstaller.Password = null;
            this.processInstaller.Username = null;

            this.serviceInstaller.Description = "Provides the service interface to the Update Manager.";
            this.serviceInstaller.DisplayName = "Update Manager";
            // This must match the ServiceName set in the UpdateServiceHostApp constructor. The
            // service control manager looks the service up by this name, and it also names the
            // cache folder.
            this.serviceInstaller.ServiceName = UpdateManagerConstants.ServiceName;
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.Add(this.processInstaller);
            // The process installer is added before the service installer, which matches the usual
            // pairing of one account per service process.
            this.Installers.Add(this.serviceInstaller);
        }

        #region private fields

        private ServiceProcessInstaller processInstaller;
        private ServiceInstaller serviceInstaller;

        #endregion private fields
    }

    #endregion class UpdateServiceHostInstaller
}
