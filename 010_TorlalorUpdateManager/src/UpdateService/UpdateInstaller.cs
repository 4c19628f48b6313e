/*
 * Installs product updates for remote clients and also runs the service's own self-update.
 * InstallUpdate is the entry point for ordinary updates. It raises UpdateInstalling, then either
 * copies a file or runs an installer process depending on the update type, turns any failure into
 * an UpdateResult, and always raises UpdateInstalled. When an executable update reaches its
 * completed path, its secondary files are then copied into an install folder read from the
 * registry. Self-update runs in two steps on background threads: StartSelfUpdate waits for the
 * client process to exit and then launches the new installer, and OnSelfUpdateCompleted later
 * waits for a process to exit before raising SelfUpdateFinished. All five events share one lock
 * for subscription and are raised on whichever thread does the work.
 */
namespace Torlalor.UpdateManager.UpdateService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using Torlalor.UpdateManager.Errors;
    using Torlalor.UpdateManager.Remoting;
    using Torlalor.UpdateManager.Utilities;
    using Torlalor.UpdateManager.UpdateModel;
    using Microsoft.Win32;
    using UpdateManager.UpdateService.Properties;

    /// <summary>
    ///     Used to control Product Updates installation.
    /// </summary>
    internal sealed class UpdateInstaller : DisposableMarshalByRefObject, IUpdateInstaller
    {
        /// <summary>
        ///     Mutex locking object.
        /// </summary>
        private readonly object lockingObject = new object();

        /// <summary>
        /// Backing delegate for SelfUpdateInstalling, raised once the self-update installer process
        /// has been started.
        /// </summary>
        private EventHandler selfUpdateInstalling;

        /// <summary>
        /// Backing delegate for SelfUpdateFailed, raised when the self-update installer cannot be
        /// launched or when StartSelfUpdate throws.
        /// </summary>
        private EventHandler selfUpdateFailed;

        /// <summary>
        /// Backing delegate for UpdateInstalling, raised at the start of every InstallUpdate call.
        /// </summary>
        private EventHandler<UpdateInstallingEventArgs> updateInstalling;

        /// <summary>
        /// Backing delegate for UpdateInstalled, raised from InstallUpdate's finally block, so it
        /// follows every UpdateInstalling.
        /// </summary>
        private EventHandler<UpdateInstalledEventArgs> updateInstalled;

        /// <summary>
        /// Backing delegate for SelfUpdateFinished, raised once the process watched by
        /// CheckSelfUpdateIsInstalled has exited.
        /// </summary>
        private EventHandler selfUpdateFinished;

        /// <summary>
        ///     Raised whenever the <see cref="UpdateInstaller" /> installing a self update.
        /// </summary>
        /// <remarks>The event will be marshaled back to the client bound to this server.</remarks>
        public event EventHandler SelfUpdateInstalling
        {
            add
            {
                // The lock makes the read-modify-write of the delegate field atomic when clients
                // subscribe from several remoting threads. The raising side never takes it.
                lock (lockingObject)
                {
                    selfUpdateInstalling += value;
                }
            }

            remove
            {
                lock (lockingObject)
                {
                    selfUpdateInstalling -= value;
                }
            }
        }

        /// <summary>
        ///     Raises the <see cref="SelfUpdateInstalling" /> event.
        /// </summary>
        /// <param name="e">
        ///     An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        private void OnSelfUpdateInstalling(EventArgs e)
        {
            // The field is copied first, so a subscriber removed on another thread after the null
            // check cannot cause a NullReferenceException. Handlers run synchronously on the
            // raising thread.
            EventHandler handler = selfUpdateInstalling;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        ///     Raised whenever the <see cref="UpdateInstaller" /> encounters the failure when installing a self update.
        /// </summary>
        /// <remarks>The event will be marshaled back to the client bound to this server.</remarks>
        public event EventHandler SelfUpdateFailed
        {
            add
            {
                lock (lockingObject)
                {
                    selfUpdateFailed += value;
                }
            }

            remove
            {
                lock (lockingObject)
                {
                    selfUpdateFailed -= value;
                }
            }
        }

        /// <summary>
        ///     Raises the <see cref="SelfUpdateFailed" /> event.
        /// </summary>
        /// <param name="e">
        ///     An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        private void OnSelfUpdateFailed(EventArgs e)
        {
            EventHandler handler = selfUpdateFailed;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        ///     Raised whenever the <see cref="UpdateInstaller" /> installs an update.
        /// </summary>
        /// <remarks>
        ///     The event will be marshaled back to the client bound to this server.
        /// </remarks>
        public event EventHandler<UpdateInstallingEventArgs> UpdateInstalling
        {
            add
            {
                lock (lockingObject)
                {
                    updateInstalling += value;
                }
            }

            remove
            {
                lock (lockingObject)
                {
                    updateInstalling -= value;
                }
            }
        }

        /// <summary>
        ///     Raises the <see cref="UpdateInstalling" /> event.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="Update" /> being installed.
        /// </param>
        private void OnUpdateInstalling(Update e)
        {
            // Make a temporary copy of the event to avoid a possibility of
            // a race condition if the last subscriber unsubscribes
            // immediately after the null check and before the event is raised.
            EventHandler<UpdateInstallingEventArgs> handler = updateInstalling;

            if (handler != null)
            {
                handler(this, new UpdateInstallingEventArgs(e));
            }
        }

        /// <summary>
        /// Raised when InstallUpdate is done with an update, whether it succeeded, failed or was of
        /// an unsupported type. Subscription uses the same lock as the other events.
        /// </summary>
        public event EventHandler<UpdateInstalledEventArgs> UpdateInstalled
        {
            add
            {
                lock (lockingObject)
                {
                    updateInstalled += value;
                }
            }

            remove
            {
                lock (lockingObject)
                {
                    updateInstalled -= value;
                }
            }
        }

        /// <summary>
        /// Raises UpdateInstalled with the update wrapped in UpdateInstalledEventArgs, using the
        /// same local-copy pattern as OnUpdateInstalling.
        /// </summary>
        private void OnUpdateInstalled(Update e)
        {
            EventHandler<UpdateInstalledEventArgs> handler = updateInstalled;

            if (handler != null)
            {
                handler(this, new UpdateInstalledEventArgs(e));
            }
        }

        /// <summary>
        ///     Raised after the <see cref="UpdateInstaller" /> downloaded a self update and will start installing it.
        /// </summary>
        /// <remarks>The event will be marshaled back to the client bound to this server.</remarks>
        public event EventHandler SelfUpdateFinished
        {
            add
            {
                lock (lockingObject)
                {
                    selfUpdateFinished += value;
                }
            }

            remove
            {
                lock (lockingObject)
                {
                    selfUpdateFinished -= value;
                }
            }
        }

        /// <summary>
        ///     Raises the <see cref="SelfUpdateFinished" /> event.
        /// </summary>
        /// <param name="e">
        ///     An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        private void OnSelfUpdateFinished(EventArgs e)
        {
            EventHandler handler = selfUpdateFinished;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        ///     Install the passed <see cref="Update" /> via remoting.
        ///     The remoting interface forces a synchronous call with regards
        ///     to <see cref="UpdateInstaller" /> because there is no concept
        ///     of asynchronous delegates over remoting.  This single call will
        ///     generate a single return call passing along the updated <see cref="Update" />.
        /// </summary>
        /// <param name="update">
        ///     An <see cref="Update" />.
        /// </param>
        /// <param name="returnCode">
        ///     An <see cref="int" />.
        /// </param>
        /// <returns>
        ///     An <see cref="UpdateResult" /> that signifies the update installed successfully or failed.
        /// </returns>
        public UpdateResult InstallUpdate(Update update, out int returnCode)
        {
            // The result starts as UnspecifiedError, so any path that does not set it reports a
            // generic failure.
            UpdateResult result = UpdateResult.UnspecifiedError;
            // int.MinValue stays visible to the caller whenever no exit code is obtained,
            // including for every file update.
            returnCode = int.MinValue;

            try
            {
                // Raised before the type check, so subscribers are told even about updates that
                // turn out to be unsupported.
                OnUpdateInstalling(update);

                // An update that is neither FileUpdate nor ExecutableUpdate throws and ends in the
                // catch block with UnspecifiedError.
                if (update is FileUpdate)
                {
                    result = InstallFileUpdate(update);
                }
                else if (update is ExecutableUpdate)
                {
                    // The returnCode produced by InstallExecutableUpdate flows straight through to
                    // the caller.
                    result = InstallExecutableUpdate(update, out returnCode);

                    // InstallExecutableUpdate returns ILSTAHInstallerError on the path where the
                    // installer ran to completion, or for active-user installs after the fixed
                    // wait. Secondary files are copied only then. GetInstallDirectory catches its
                    // own exceptions and its return value is not used, so this call does not
                    // change result.
                    if (result == UpdateResult.ILSTAHInstallerError)
                    {
                        // Copy the secondary files of the update into the product's install directory.
                        GetInstallDirectory(update);
                    }
                }
                else
                {
                    // Thrown so the catch below logs it. Because ArgumentException is not an
                    // ErrorException, it maps to UnspecifiedError.
                    throw new ArgumentException(Resources.UpdateNotSupportedExceptionMessage);
                }
            }
            catch (Exception e)
            {
                // Any exception lands here and becomes a result instead of being thrown back to
                // the remote caller. This includes one from an UpdateInstalling handler.
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallMessageFailedId));
                Logger.DefaultInstance.TryLog(this, e);

                if (e is ErrorException)
                {
                    try
                    {
                        // An ErrorException carries its own error number, which is cast straight
                        // to UpdateResult.
                        result = ((UpdateResult)((ErrorException)e).ErrorNumber);
                    }
                    catch (InvalidCastException)
                    {
                        result = UpdateResult.UnspecifiedError;
                    }
                }
                else
                {
                    // Every other exception type reports UnspecifiedError, whatever its cause.
                    result = UpdateResult.UnspecifiedError;
                }
            }
            finally
            {
                // Placed in finally so UpdateInstalled fires on every path. An exception from one
                // of its handlers would replace the returned result and propagate to the caller.
                OnUpdateInstalled(update);
            }

            return result;
        }

        /// <summary>
        ///     Installs the executable update.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="ExecutableUpdate" />.
        /// </param>
        /// <param name="returnCode">
        ///     The return code to be returned.
        /// </param>
        /// <returns>
        ///     An <see cref="UpdateResult" /> that signifies the update installed successfully or failed.
        /// </returns>
        private UpdateResult InstallExecutableUpdate(Update e, out int returnCode)
        {
            UpdateResult result = UpdateResult.UnspecifiedError;
            // The same sentinel as in InstallUpdate; it stays when the launch fails or a timeout
            // kills the installer.
            returnCode = int.MinValue;

            // The path is built by plain concatenation, so LocalDirectory must already end with a
            // separator. For example, "C:\Updates\" and "setup.exe" give "C:\Updates\setup.exe".
            string filePath = e.LocalDirectory + e.PrimaryFile.FileName;
            // The as-cast is non-null here because InstallUpdate only calls this for an
            // ExecutableUpdate.
            var executableUpdate = e as ExecutableUpdate;

            Process p = null;

            // All-users installs are started by this process and watched through the Process
            // object. Otherwise ProcessSpawner starts the installer as the active user, its return
            // value becomes returnCode, and no Process handle is kept.
            if (e.IsInstallForAllUsers)
            {
                try
                {
                    // Only Arguments is set, so the installer runs under this process's own
                    // account.
                    ProcessStartInfo startInfo = new ProcessStartInfo(filePath)
                    {
                        Arguments = executableUpdate.InstallArguments
                    };

                    Logger.DefaultInstance.TryLog(
                        this, LogMessages.GetLogMessage(Resources.LaunchInstallerMessage) + filePath + "; Arguments: " + startInfo.Arguments);

                    p = Process.Start(startInfo);

                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.UpdateLaunchedMessage));
                }
                catch (Win32Exception e1)
                {
                    // Every launch failure returns InstallerLaunchFailed at once, skipping the
                    // wait, permission and settings steps below.
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallerLaunchFailedMessage));
                    Logger.DefaultInstance.TryLog(this, e1);
                    result = UpdateResult.InstallerLaunchFailed;
                    return result;
                }
                catch (IOException e2)
                {
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallerLaunchFailedInvalidExeMessage));
                    Logger.DefaultInstance.TryLog(this, e2);
                    result = UpdateResult.InstallerLaunchFailed;
                    return result;
                }
                catch (Exception e3)
                {
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallerLaunchFailedInvalidExeMessage));
                    Logger.DefaultInstance.TryLog(this, e3);
                    result = UpdateResult.InstallerLaunchFailed;
                    return result;
                }
            }
            else
            {
                // p stays null on this branch. That makes the code below sleep instead of waiting
                // on a process, and keeps this returnCode as the one reported.
                returnCode = ProcessSpawner.SpawnProcessAsActiveUser(filePath, executableUpdate.InstallArguments);
            }

            try
            {
                var countInstallCompleted = 0;

                // The wait is polled in steps of 300000 ms (five minutes). After 8 unfinished
                // steps, about 40 minutes, the installer is killed and InstallTimeout is returned.
                // An installer that takes 12 minutes needs three WaitForExit calls: the first two
                // time out, and the third sees it exit.
                if (p != null)
                {
                    while (!p.HasExited)
                    {
                        if (countInstallCompleted >= 8)
                        {
                            try
                            {
                                // Close is in finally so the handle is released even when Kill
                                // throws. The exception then still reaches the catch below.
                                p.Kill();
                            }
                            finally
                            {
                                p.Close();
                            }

                            result = UpdateResult.InstallTimeout;
                            return result;
                        }

                        // Logs how many five-minute waits have already been spent, 0 on the first
                        // pass.
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallerHasNotExitedMessage) + countInstallCompleted);
                        p.WaitForExit(300000);
                        countInstallCompleted++;
                    }

                    // After the installer exits, the WMI query from resources, formatted with the
                    // installer's process id, lists more processes, and each one is opened and
                    // waited on too. If one has already exited, GetProcessById throws and the
                    // catch logs it. The rest of the list is then not collected, but the processes
                    // already found are still waited on.
                    var childProceses = new List<Process>();
                    try
                    {
                        var searcher = new ManagementObjectSearcher(
                            string.Format(Resources.GetProcessParentIdWmiQuery, p.Id));

                        foreach (var mo in searcher.Get())
                        {
                            // Each row's id is read through the property named by
                            // Resources.ProcessId and converted to int.
                            childProceses.Add(Process.GetProcessById(Convert.ToInt32(mo[Resources.ProcessId])));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.FailedToGetChildProcessesMessage) + ex.Message);
                    }

                    foreach (var childProcess in childProceses)
                    {
                        // Each listed process gets its own fresh budget of 8 five-minute waits. A
                        // timeout on any of them kills it and returns InstallTimeout.
                        countInstallCompleted = 0;
                        while (!childProcess.HasExited)
                        {
                            if (countInstallCompleted >= 8)
                            {
                                try
                                {
                                    childProcess.Kill();
                                }
                                finally
                                {
                                    childProcess.Close();
                                }

                                result = UpdateResult.InstallTimeout;
                                return result;
                            }

                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallerHasNotExitedMessage) + countInstallCompleted);
                            childProcess.WaitForExit(300000);
                            countInstallCompleted++;
                        }
                    }
                }
                else
                {
                    // With no Process handle to watch, the active-user installer is given a fixed
                    // 180000 ms (three minutes), after which the method carries on as if it had
                    // finished.
                    Thread.Sleep(180000);
                }
            }
            catch (Exception e4)
            {
                // Failures while waiting are logged and rethrown, so InstallUpdate's catch turns
                // them into a result.
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.LaunchInstallerFailedMessage));
                Logger.DefaultInstance.TryLog(this, e4);
                throw;
            }

            if (p != null)
            {
                // In the all-users case the installer's exit code becomes returnCode. It is passed
                // back but does not decide the result.
                returnCode = p.ExitCode;
            }

            // The same value is returned whatever the exit code, and InstallUpdate keys the
            // secondary-file copy on it.
            result = UpdateResult.ILSTAHInstallerError;
            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallationSucceeded));

            // For an InstallScriptUpdate, the setup log file gets a Read allow rule for the World
            // SID, translated into a local account name. Errors here are only logged and leave the
            // result unchanged.
            var installScriptUpdate = e as InstallScriptUpdate;
            if (installScriptUpdate != null)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.TrySetPosAccessControlForUpdateLog));
                try
                {
                    var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null)
                        .Translate(typeof(NTAccount)) as NTAccount;
                    if (everyone != null)
                    {
                        var everyoneAccount = everyone.Value;
                        // SetupLogFilename is used as given, and a missing file is skipped without
                        // logging.
                        var fileInfoDetails = new FileInfo(installScriptUpdate.SetupLogFilename);
                        if (fileInfoDetails.Exists)
                        {
                            var updateAccess = fileInfoDetails.GetAccessControl();
                            updateAccess.AddAccessRule(
                                new FileSystemAccessRule(everyoneAccount, FileSystemRights.Read, AccessControlType.Allow));
                            fileInfoDetails.SetAccessControl(updateAccess);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.DefaultInstance.TryLog(this, ex);
                }
            }

            // A restart-required update sets UMLaunchRequired and saves settings. Nothing in this
            // class reads that setting back.
            if (e.RestartRequired)
            {
                Settings.Default.UMLaunchRequired = true;
                Settings.Default.Save();
            }

            return result;
        }

        /// <summary>
        ///     Installs the file update.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="FileUpdate" />.
        /// </param>
        /// <returns>
        ///     An <see cref="UpdateResult" /> that signifies the update installed successfully or failed.
        /// </returns>
        private UpdateResult InstallFileUpdate(Update e)
        {
            UpdateResult result = UpdateResult.UnspecifiedError;
            try
            {
                // As in the executable case, the source path is LocalDirectory plus the primary
                // file name. It is empty only when both parts are null or empty.
                var update = e as FileUpdate;
                string srcFileName = update.LocalDirectory + update.PrimaryFile.FileName;
                if (String.IsNullOrEmpty(srcFileName))
                {
                    result = UpdateResult.SourceFileNotSpecified;
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SourceFileMissing));
                }
                else if (String.IsNullOrEmpty(update.DestinationFileName))
                {
                    result = UpdateResult.DestinationFileNotSpecified;
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationPathMissing));
                }
                else
                {
                    var sourceFile = new FileInfo(srcFileName);

                    // A missing source file is reported as DestinationFileNotFound, the same code
                    // a FileNotFoundException produces below.
                    if (!sourceFile.Exists)
                    {
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SecondarySourceFileMissing));
                        return result = UpdateResult.DestinationFileNotFound;
                    }

                    var destFileInfo = new FileInfo(update.DestinationFileName);
                    // DirectoryName is null for a root path such as "C:\", which leaves no folder
                    // to put the file in, so this is reported like a missing destination.
                    if (destFileInfo.DirectoryName == null)
                    {
                        result = UpdateResult.DestinationFileNotSpecified;
                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationPathMissing));
                    }
                    else
                    {
                        var destDirInfo = new DirectoryInfo(destFileInfo.DirectoryName);

                        // Create also builds any missing parent directories, so a deep destination
                        // path works on a machine that lacks it.
                        if (!destDirInfo.Exists)
                        {
                            // Create the base direcory for creation of its sub directories and destination file.
                            destDirInfo.Create();
                        }

                        // Check to see if the file already exists
                        var isReadOnly = false;
                        // Whether the old file was read-only is remembered so the flag can be
                        // restored on the new copy after it is written.
                        if (destFileInfo.Exists)
                        {
                            // Tested bit-wise so other attributes such as Hidden or Archive do not
                            // affect the check.
                            isReadOnly = (destFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                        }
                        else
                        {
                            isReadOnly = false;
                        }

                        // If the file already exists and it IS set to ReadOnly, remove the
                        // ReadOnly flag, or we won't be able to copy the new file over the old one.
                        if (isReadOnly)
                        {
                            // To remove ReadOnly, we get the current attributes and use a
                            // bitwise AND with the inverse of FileAttributes.ReadOnly.
                            destFileInfo.Attributes = destFileInfo.Attributes & ~FileAttributes.ReadOnly;
                        }

                        // INSITE Rule Generator fails to recompile "Generate New INSITE Rules File" if its previous version exists on target diretory
                        // Remove existing FIRSTRules.dat first if its name is "FIRSTRulesX.dat" where 1 < X < 9
                        if (e.Type == UpdateType.RulesFile)
                        {
                            // Given the security consideration, this change proposes to have Users to be able to modify, delete and add to the FIRST folders.
                            var dirInfo = Directory.GetAccessControl(UpdateManagerConstants.FIRSTFolder);
                            // Grants the World SID read, write, append, attribute, execute, delete
                            // and read-permission rights on UpdateManagerConstants.FIRSTFolder,
                            // inherited by subfolders and files. It does not grant
                            // ChangePermissions or TakeOwnership. The rule is added to the
                            // existing ones each time a rules file is installed.
                            dirInfo.AddAccessRule(new FileSystemAccessRule(
                                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                FileSystemRights.ReadData | FileSystemRights.WriteData |
                                FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes |
                                FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile |
                                FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes |
                                FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize,
                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                PropagationFlags.None, AccessControlType.Allow));
                            Directory.SetAccessControl(UpdateManagerConstants.FIRSTFolder, dirInfo);

                            // The files cleared are those in the destination's own directory,
                            // which need not be FIRSTFolder. Names are matched by substring on the
                            // name without extension, so every match is deleted except the single
                            // exact name kept for each generic name. The destination file itself
                            // may be deleted here, and the copy below recreates it.
                            foreach (var fileNameWithPath in Directory.GetFiles(destFileInfo.DirectoryName))
                            {
                                string fileName = Path.GetFileNameWithoutExtension(fileNameWithPath);

                                // Rules FIRSTRulesX.DAT 
                                if ((fileName.Contains(UpdateManagerConstants.INSITE_RulesFileGenericName)) &&
                                    (fileName != UpdateManagerConstants.INSITE_RulesFile_9))
                                {
                                    var fi = new FileInfo(fileNameWithPath);
                                    // The read-only flag is cleared first because File.Delete
                                    // throws UnauthorizedAccessException on a read-only file. That
                                    // would end the whole install as DestinationFileAccessDenied.
                                    fi.IsReadOnly = false;
                                    File.Delete(fileNameWithPath);
                                }
                                else if ((fileName.Contains(UpdateManagerConstants.INSITE_ChineseRulesFileGenericName)) &&
                                         (fileName != UpdateManagerConstants.INSITE_ChineseRulesFile_1))
                                {
                                    var fi = new FileInfo(fileNameWithPath);
                                    fi.IsReadOnly = false;
                                    File.Delete(fileNameWithPath);
                                }
                            }
                        }

                        // Copy the new file over the old file or new file if the old one isn't there.
                        File.Copy(srcFileName, update.DestinationFileName, true);

                        // Need to refresh or the attribute won't delete on the new file
                        destFileInfo.Refresh();

                        // File.Copy carries over the source's attributes, so the read-only flag is
                        // cleared on the new file whatever the old file's state. It is restored
                        // below only if the old file had it.
                        if ((destFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            destFileInfo.Attributes = destFileInfo.Attributes & ~FileAttributes.ReadOnly;
                        }

                        // Exists reflects the Refresh above. A copy that left no file returns
                        // DestinationFileCopyFailure.
                        if (destFileInfo.Exists)
                        {
                            // Don't need to check for an update because if there isn't one we would have aborted before we got to this point.
                            // To see if the destination file is stamped read only.
                            result = UpdateResult.Success;
                            // The as-cast is null for a plain FileUpdate, which keeps the times
                            // File.Copy produced.
                            var metadata = e as MetadataFileUpdate;
                            if (metadata != null)
                            {
                                // Metadata updates set the copy's creation time to the update's
                                // CreatedDate and its last-write time to exactly one day later.
                                destFileInfo.CreationTime = metadata.CreatedDate;
                                destFileInfo.LastWriteTime = metadata.CreatedDate + TimeSpan.FromDays(1);
                            }

                            if (isReadOnly)
                            {
                                // Re-applied only when the replaced file was read-only, so a newly
                                // created destination stays writable.
                                destFileInfo.Attributes = destFileInfo.Attributes | FileAttributes.ReadOnly;
                            }
                        }
                        else
                        {
                            result = UpdateResult.DestinationFileCopyFailure;
                        }
                    }
                }
            }
            catch (FileNotFoundException e2)
            {
                // The specific exception types are caught before IOException because
                // FileNotFoundException, DirectoryNotFoundException and PathTooLongException
                // derive from it. Moving IOException first would map them all to FileCopyFailure.
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFileNotFound) + e2);
                result = UpdateResult.DestinationFileNotFound;
            }
            catch (UnauthorizedAccessException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFileAccessDenied) + e2);
                result = UpdateResult.DestinationFileAccessDenied;
            }
            catch (DirectoryNotFoundException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFileDirectoryNotFound) + e2);
                result = UpdateResult.DestinationFileDirectoryNotFound;
            }
            catch (PathTooLongException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFilePathTooLong) + e2);
                result = UpdateResult.DestinationFilePathTooLong;
            }
            catch (IOException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.CopyFileFailedMessage) + e2);
                result = UpdateResult.FileCopyFailure;
            }
            catch (Exception e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.CopyFileFailedMessage) + e2);
                // Any other failure is reported as FileCopyFailure rather than thrown, for example
                // a null PrimaryFile.
                result = UpdateResult.FileCopyFailure;
            }

            return result;
        }

        /// <summary>
        ///     Thread function to install a self update.
        /// </summary>
        /// <param name="e">
        ///     A <see cref="ParameterizedThreadStart" /> that contains the parameters passed to the thread.
        /// </param>
        private void InstallSelfUpdate(object e)
        {
            // The array layout is fixed by StartSelfUpdate: installer path, arguments, then the
            // client's process id. These casts and the flag write sit outside the try below, on a
            // background thread.
            object[] parameters = (object[])e;
            string cmd = (string)parameters[0];
            string param = (string)parameters[1];
            int procId = (int)parameters[2];

            string workingDir = Path.GetDirectoryName(cmd);

            if (!string.IsNullOrEmpty(workingDir))
            {
                // The flag file is written next to the installer before the wait, so it exists the
                // whole time the client is closing. It is written only when the path has a
                // directory part.
                File.WriteAllText(Path.Combine(workingDir, UpdateManagerConstants.UM_SELF_UPDATE_flag), @"UM is in the middle of Self Update");
            }

            // Wait for the process specified by procId to exit.
            WaitForProcessExit(procId);

            // The installer path is saved before the launch, so it is recorded even if the launch
            // fails.
            Settings.Default.SelfUpdateInstallFilename = cmd;
            Settings.Default.Save();

            // The installer starts only after WaitForProcessExit returns, and only Arguments is
            // set.
            ProcessStartInfo startInfo = new ProcessStartInfo(cmd)
            {
                Arguments = param
            };

            try
            {
                Process.Start(startInfo);
                // Process.Start does not wait, so SelfUpdateInstalling means only that the
                // installer was started, not that it finished.
                OnSelfUpdateInstalling(EventArgs.Empty);
            }
            catch (Win32Exception e1)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SelfUpdateProcessLaunchFailedMessage) + e1);
                // Each launch failure type is logged and raised as SelfUpdateFailed. None is
                // rethrown.
                OnSelfUpdateFailed(EventArgs.Empty);
            }
            catch (IOException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SelfUpdateProcessLaunchFailedMessage) + e2);
                OnSelfUpdateFailed(EventArgs.Empty);
            }
            catch (Exception e3)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SelfUpdateProcessLaunchFailedMessage) + e3);
                OnSelfUpdateFailed(EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Thread function to check self update is installed successfully.
        /// </summary>
        /// <param name="e">
        ///     A <see cref="ParameterizedThreadStart" /> that contains the parameters passed to the thread.
        /// </param>
        private void CheckSelfUpdateIsInstalled(object e)
        {
            // Wait for the process specified by procId to exit.
            WaitForProcessExit(Convert.ToInt32(e));

            try
            {
                // Runs only after the watched process ends. Only a Win32Exception from a handler
                // is caught and logged here.
                OnSelfUpdateFinished(EventArgs.Empty);
            }
            catch (Win32Exception e1)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SelfUpdateProcessLaunchFailedMessage) + e1);
            }
        }

        /// <summary>
        ///     Wait for process to exit by process id.
        /// </summary>
        /// <param name="processId">The process id.</param>
        private void WaitForProcessExit(int processId)
        {
            // -1 means there is no process to wait for. Otherwise WaitForExit has no timeout and
            // blocks this thread for as long as the process runs.
            if (-1 != processId)
            {
                try
                {
                    Process process = Process.GetProcessById(processId);
                    process.WaitForExit();
                }
                catch (ArgumentException e)
                {
                    // GetProcessById throws ArgumentException when no process has that id, which
                    // is treated as the process having already exited.
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.ParentProcessExitedAlready) + e);
                }
            }
        }

        /// <summary>
        ///     Retrieve the Install Directory value from the registry to perform update to the correct install directory of Insite
        /// </summary>
        /// <param name="e">
        ///     The <see cref="Update" />.
        /// </param>
        /// <returns>
        ///     An <see cref="UpdateResult" /> that signifies the update installed successfully or failed.
        /// </returns>
        private UpdateResult GetInstallDirectory(Update e)
        {
            // Returns UnspecifiedError for products other than ProductTypes.PosMax and when no
            // file is handled. Otherwise it holds the outcome of the last secondary file handled.
            UpdateResult result = UpdateResult.UnspecifiedError;
            string installDir = string.Empty;

            try
            {
                if (e.Product == ProductTypes.PosMax)
                {
                    // Retrieve the Insite install directory from the registry.                  
                    RegistryKey posMaxLocation =
                            RegistryKey.OpenBaseKey(
                                RegistryHive.LocalMachine,
                                RegistryView.Registry64).
                                OpenSubKey(@"SOFTWARE\Torlalor\Pos", false);

                    // The 64-bit registry view is tried first and the 32-bit view is the fallback,
                    // so the key is found under either view.
                    if (posMaxLocation == null)
                    {
                        posMaxLocation =
                       RegistryKey.OpenBaseKey(
                           RegistryHive.LocalMachine,
                           RegistryView.Registry32).
                           OpenSubKey(@"SOFTWARE\Torlalor\Pos", false);
                    }

                    if (posMaxLocation != null)
                    {
                        // Read the default value.
                        installDir = posMaxLocation.GetValue("InstallDir") as String;

                        // A missing InstallDir value ends the method with UnspecifiedError and no
                        // files copied.
                        if (installDir == null)
                        {
                            installDir = String.Empty;
                        }
                        else
                        {
                            // Index 0 is skipped; only Files from index 1 onward are copied here.
                            for (int i = 1; i < e.Files.Count; i++)
                            {
                                string destIFileName = e.LocalDirectory + e.Files[i].FileName;
                                // The target path is InstallDir plus the file name by
                                // concatenation, so the registry value must end with a separator.
                                // "C:\App\" and "a.dll" give "C:\App\a.dll", while "C:\App" would
                                // give "C:\Appa.dll".
                                string destIDir = installDir + e.Files[i].FileName;

                                if (String.IsNullOrEmpty(destIFileName))
                                {
                                    result = UpdateResult.SourceFileNotSpecified;
                                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SourceFileMissing));
                                }
                                else if (String.IsNullOrEmpty(destIDir))
                                {
                                    result = UpdateResult.SourceFileNotSpecified;
                                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationPathMissing));
                                }
                                else
                                {
                                    var sourceFile = new FileInfo(destIFileName);

                                    if (!sourceFile.Exists)
                                    {
                                        Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.SecondarySourceFileMissing) + destIFileName);
                                        // A missing source file is logged with its path, and the
                                        // loop moves on to the next file.
                                        result = UpdateResult.DestinationFileNotFound;
                                    }
                                    else
                                    {
                                        var destDirInfo = new FileInfo(destIDir);

                                        if (destDirInfo.DirectoryName == null)
                                        {
                                            result = UpdateResult.DestinationFileNotSpecified;
                                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationPathMissing) + destIDir);
                                        }
                                        else
                                        {
                                            var destIDirInfo = new DirectoryInfo(destDirInfo.DirectoryName);

                                            // A file whose target directory does not exist is
                                            // skipped without logging and leaves result unchanged.
                                            // InstallFileUpdate, by contrast, creates the
                                            // directory.
                                            if (!destIDirInfo.Exists)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // Copy the new file over the old file or new file if the old one isn't there.
                                                    if (destDirInfo.Exists)
                                                    {
                                                        // An existing target is deleted before the copy. If
                                                        // it is read-only, the delete throws and ends the
                                                        // loop.
                                                        File.Delete(destIDir);
                                                        File.Copy(destIFileName, destIDir, true);
                                                    }
                                                    else
                                                    {
                                                        File.Copy(destIFileName, destIDir, true);
                                                    }

                                                    // Success is set per file, so a later skipped file
                                                    // leaves it in place. A later missing source
                                                    // overwrites it with DestinationFileNotFound.
                                                    result = UpdateResult.Success;
                                                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.UpdateLaunchedMessage) + e.Files[i].FileName);
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.CopyFileFailedMessage) + e3);
                                                    result = UpdateResult.DestinationFileCopyFailure;
                                                    // Rethrown to the outer catches, which map it to a
                                                    // result by exception type, so the first copy
                                                    // failure stops the remaining files.
                                                    throw;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no product key, nothing is copied and the result stays
                        // UnspecifiedError.
                        Logger.DefaultInstance.TryLog(this, Resources.NoProductRegistryKeyMessage);
                    }
                }
            }
            catch (FileNotFoundException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFileNotFound) + e2);
                result = UpdateResult.DestinationFileNotFound;
            }
            catch (UnauthorizedAccessException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFileAccessDenied) + e2);
                result = UpdateResult.DestinationFileAccessDenied;
            }
            catch (DirectoryNotFoundException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFileDirectoryNotFound) + e2);
                result = UpdateResult.DestinationFileDirectoryNotFound;
            }
            catch (PathTooLongException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.DestinationFilePathTooLong) + e2);
                result = UpdateResult.DestinationFilePathTooLong;
            }
            catch (IOException e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.CopyFileFailedMessage) + e2);
                result = UpdateResult.FileCopyFailure;
            }
            catch (Exception e2)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.CopyFileFailedMessage) + e2);
                result = UpdateResult.FileCopyFailure;
            }

            return result;
        }

        /// <summary>
        ///     Install the self update.
        /// </summary>
        /// <param name="update">
        ///     An <see cref="Update" />.
        /// </param>
        /// <param name="procId">
        ///     The process id of the client.
        /// </param>
        /// <returns>
        ///     true if the self update processed successfully. Otherwise, false.
        /// </returns>
        public bool StartSelfUpdate(Update update, int procId)
        {
            try
            {
                // Only an ExecutableUpdate can be a self-update. Other types are marked
                // NotInstallerError on the update object, and false is returned without raising
                // SelfUpdateFailed.
                if (update is ExecutableUpdate)
                {
                    string filePath = update.LocalDirectory + update.PrimaryFile.FileName;
                    var executableUpdate = update as ExecutableUpdate;

                    object[] parameters = { filePath, executableUpdate.InstallArguments, procId };

                    // A background thread does not keep the process alive at shutdown. Returning
                    // true means only that the thread started; the outcome arrives later through
                    // SelfUpdateInstalling or SelfUpdateFailed.
                    var t = new Thread(InstallSelfUpdate) { Name = "InstallSelfUpdate", IsBackground = true };
                    t.Start(parameters);
                }
                else
                {
                    update.UpdateResult = UpdateResult.NotInstallerError;
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallMessageFailedId));
                Logger.DefaultInstance.TryLog(this, e);
                // Exceptions thrown before the thread starts raise SelfUpdateFailed as well as
                // returning false.
                OnSelfUpdateFailed(EventArgs.Empty);
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Install the self update.
        /// </summary>
        /// <param name="selfUpdateFilenameToDelete">
        ///     The file name of fully qualified self update file.
        /// </param>
        /// <param name="procId">
        ///     The process id of the client.
        /// </param>
        /// <returns>
        ///     true if the self update processed successfully. Otherwise, false.
        /// </returns>
        public bool OnSelfUpdateCompleted(string selfUpdateFilenameToDelete, int procId)
        {
            try
            {
                // The file name is saved before the watcher thread starts. The thread converts
                // procId back with Convert.ToInt32, and -1 makes it raise SelfUpdateFinished right
                // away.
                Settings.Default.SelfUpdateInstallFilename = selfUpdateFilenameToDelete;
                Settings.Default.Save();

                var t = new Thread(CheckSelfUpdateIsInstalled) { Name = "CheckSelfUpdateIsInstalled", IsBackground = true };
                t.Start(procId);
                return true;
            }
            catch (Exception e)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(Resources.InstallMessageFailedId));
                Logger.DefaultInstance.TryLog(this, e);
                // Only failures saving settings or starting the thread reach here, and no event is
                // raised for them.
                return false;
            }
        }

        /// <summary>
        /// Obtains a lifetime service object to control the lifetime policy for this instance.
        /// </summary>
        /// <returns>
        /// null, so that this instance never expires.
        /// </returns>
        public override object InitializeLifetimeService()
        {
            // Must not expire.
            return null;
        }
    }
}
