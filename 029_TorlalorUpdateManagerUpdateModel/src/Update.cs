/*
 * Models one software update: who it belongs to, which versions it fits, its files, and the flags
 * that steer download and install. A caller fills the properties, or copies another instance with
 * the copy constructor. TargetProductUpdateApplies and DependantVersionUpdateApplies then decide
 * whether the update fits the installed product and a dependant product. OnInstalling runs before
 * the install step: it clears every path a zip package will occupy under LocalDirectory and
 * extracts the package, taking the password from the file record or, for the app-files package,
 * from a native authentication library. OnInstalled runs afterwards and deletes the downloaded
 * files when the recorded result allows it. Equals and GetHashCode let two updates be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Utilities;
using System.Reflection;
using System.Diagnostics;
using Torlalor.UpdateManager.Unmanaged;
using System.Runtime.InteropServices;

namespace Torlalor.UpdateManager.UpdateModel
{
    /// Update class holds all the information necessary to resolve,download and install a particular update.
    [Serializable()]
    public class Update
    {

        /// Constructor of Update.
        public Update()
        {
            // Strings and lists start empty rather than null, so the Length, Split and foreach
            // calls in the methods below do not hit null on a fresh instance. DependantProductPath
            // and UpdateResult are not assigned here, so they keep their language defaults: null
            // and the enum's zero value.
            Product = ProductTypes.CCU;
            ProductId = string.Empty;
            UpdateId = string.Empty;
            TargetProductVersion = string.Empty;
            DependantVersion = string.Empty;
            LatestVersion = string.Empty;
            CurrentProductVersion = string.Empty;
            ProductSubVersion = string.Empty;
            Name = string.Empty;
            IsFreshInstallationSupported = false;
            IsPrerequisite = false;
            RestartRequired = false;
            Description = string.Empty;
            DownloadResult = DownloadResult.NotStarted;
            Type = UpdateType.DummyType;
            LocalDirectory = string.Empty;
            // Defaults to true, so OnInstalled removes the downloaded files after a successful
            // install unless a caller turns this off.
            DeleteAfterInstall = true;
            // PrimaryFile must be set before UnZipThePackages handles a zip marked IsPrimary,
            // because that method writes to PrimaryFile.FileName.
            PrimaryFile = null;
            RelativeFilePath = string.Empty;
            Files = new List<FileInformation>();
            Prerequisites = new List<Update>();
            PrerequisitesId = new List<string>();
            PrerequisitesVersion = new List<string>();
            UpdateVersion = string.Empty;
            PushUpdate = false;
            PushInformation = null;
            UpdateLocation = UpdateLocation.Internet;
            IsOnNetworkDrive = false;
            IsInstallForAllUsers = true;
            IsOSCompatible = true;
            VersionToBeInstalled = string.Empty;
            LowestSupportedVersion = string.Empty;
            BitBothVersion = false;
            Bit64Version = false;
            Bit32Version = false;
            AutomaticallyInstallUpdates = false;
            ApplicationWillCloseAfter = UpdateManagerConstants.ApplicationWillCloseAfter;
        }

        /// Constructor of Update.
        public Update(Update template)
        {
            // With a null template nothing is assigned, so every string, list and object property
            // stays null instead of taking the empty defaults of the parameterless constructor.
            if (template != null)
            {
                Product = template.Product;
                ProductId = template.ProductId;
                UpdateId = template.UpdateId;
                TargetProductVersion = template.TargetProductVersion;
                DependantVersion = template.DependantVersion;
                LowestSupportedVersion = template.LowestSupportedVersion;
                LatestVersion = template.LatestVersion;
                DependantProductPath = template.DependantProductPath;
                CurrentProductVersion = template.CurrentProductVersion;
                ProductSubVersion = template.ProductSubVersion;
                Name = template.Name;
                IsFreshInstallationSupported = template.IsFreshInstallationSupported;
                IsPrerequisite = template.IsPrerequisite;
                RestartRequired = template.RestartRequired;
                Description = template.Description;
                DownloadResult = template.DownloadResult;
                Type = template.Type;
                LocalDirectory = template.LocalDirectory;
                DeleteAfterInstall = template.DeleteAfterInstall;
                // PrimaryFile is assigned by reference, unlike PushInformation below, which goes
                // through its own copy constructor.
                PrimaryFile = template.PrimaryFile;
                RelativeFilePath = template.RelativeFilePath;
                // Each list is new, so adding or removing entries on the copy leaves the
                // template's list unchanged, but the entries themselves are carried over as they
                // are. A null list on the template makes the List constructor throw
                // ArgumentNullException.
                Files = new List<FileInformation>(template.Files);
                Prerequisites = new List<Update>(template.Prerequisites);
                PrerequisitesId = new List<string>(template.PrerequisitesId);
                PrerequisitesVersion = new List<string>(template.PrerequisitesVersion);
                UpdateVersion = template.UpdateVersion;
                PushUpdate = template.PushUpdate;
                UpdateLocation = template.UpdateLocation;
                IsOnNetworkDrive = template.IsOnNetworkDrive;
                IsInstallForAllUsers = template.IsInstallForAllUsers;
                IsOSCompatible = template.IsOSCompatible;
                VersionToBeInstalled = template.VersionToBeInstalled;
                BitBothVersion = template.BitBothVersion;
                Bit64Version = template.Bit64Version;
                Bit32Version = template.Bit32Version;
                AutomaticallyInstallUpdates = template.AutomaticallyInstallUpdates;
                ApplicationWillCloseAfter = template.ApplicationWillCloseAfter;

                // PushInformation is rebuilt through its own copy constructor when present, and
                // stays null when the template has none.
                if (template.PushInformation == null)
                {
                    PushInformation = null;
                }
                else
                {
                    PushInformation = new PushInformation(template.PushInformation);
                }
            }
        }

        /// <summary>
        /// This indicates whether the update files are deleted after installation.
        /// </summary>
        public bool DeleteAfterInstall { get; set; }

        /// This is Update Description.
        public string Description { get; set; }

        /// This indicates whether the update is supporting fresh Installation or not.
        public bool IsFreshInstallationSupported { get; set; }

        /// This indicates whether this update is a prerequisite update or not.
        public bool IsPrerequisite { get; set; }

        /// This indicates whether to restart the application after the update or not.
        public bool RestartRequired { get; set; }

        /// This is Name of the update.
        public string Name { get; set; }

        /// Product Id of the update.
        public string ProductId { get; set; }

        /// Update Id of the update.
        public string UpdateId { get; set; }

        /// This indictes whether the updates are of Offline type or Online type.
        public ProductTypes Product { get; set; }

        /// Result of the update.
        public UpdateResult UpdateResult { get; set; }

        /// Download Result of the update.
        public DownloadResult DownloadResult { get; set; }

        /// Type of the update.
        public UpdateType Type { get; set; }

        /// This is the update target version.
        public string TargetProductVersion { get; set; }

        /// This is the update Dependant Version..
        public string DependantVersion { get; set; }

        /// This is the path of the dependant product.
        public string DependantProductPath { get; set; }

        /// This is Current Product Version.
        public string CurrentProductVersion { get; set; }

        /// This is the Product Sub Version.
        public string ProductSubVersion { get; set; }

        /// This is the push update Latest Version.
        public string LatestVersion { get; set; }

        /// This indicates whether the update is a 32bit version.
        public bool Bit32Version { get; set; }

        /// This indicates whether the update is a 64bit version.
        public bool Bit64Version { get; set; }

        /// This indicates whether the update supports both 32bit and 64bit.
        public bool BitBothVersion { get; set; }

        /// This combines the information used automatically intalling the updates.
        public bool AutomaticallyInstallUpdates { get; set; }

        /// This combines the information used application closing.
        public string ApplicationWillCloseAfter { get; set; }

        /// This is Lowest Supporting Version.
        public string LowestSupportedVersion { get; set; }

        /// Primary file of the update.
        public FileInformation PrimaryFile { get; set; }

        /// Files that are effected by the update.
        public List<FileInformation> Files { get; set; }

        /// Relative file path of the primary file.
        public string RelativeFilePath { get; set; }

        /// Prerequisites to the update.
        public List<Update> Prerequisites { get; set; }

        /// Prerequisites ID to the update.
        public List<string> PrerequisitesId { get; set; }

        /// Prerequisites Version to the update.
        public List<string> PrerequisitesVersion { get; set; }

        /// Update version.
        public string UpdateVersion { get; set; }

        /// <summary>
        /// Size of the update.
        /// </summary>
        public long Size
        {
            get
            {
                // Adds up the Size of every entry in Files, so an empty list gives 0, and
                // PrimaryFile counts only if it also appears in Files. For example, two files with
                // sizes 100 and 250 give 350.
                long size = 0;
                foreach (FileInformation file in Files)
                {
                    size += file.Size;
                }

                return size;
            }
        }

        /// This is the absolute path of the local Dircetory.
        public string LocalDirectory { get; set; }

        /// True if this is a Push Update; false if it is manually checked
        public bool PushUpdate { get; set; }

        /// Datastructure to hold information pertaining to the push campaign
        public PushInformation PushInformation { get; set; }

        /// Information about update location
        public UpdateLocation UpdateLocation { get; set; }

        /// Information about update is in a network drive
        public bool IsOnNetworkDrive { get; set; }

        /// Information about update is installed for all users
        public bool IsInstallForAllUsers { get; set; }

        /// Information about whether OS is compatible
        public bool IsOSCompatible { get; set; }

        /// <summary>
        /// Version available to install
        /// </summary>
        public string VersionToBeInstalled { get; set; }

        /// <summary>
        /// This virtual function is invoked before installation.
        /// </summary>
        public virtual void OnInstalling()
        {
            // Only ZipFileInformation entries are handled, and only when the zip license key
            // constant is non-empty. Otherwise the method does nothing, and a caller with plain
            // files gets no extraction.
            foreach (FileInformation fileInfo in Files)
            {
                if (fileInfo is ZipFileInformation zipFileInfo && !string.IsNullOrEmpty(UpdateManagerConstants.XceedZipLicenseKey))
                {
                    // The Xceed license key has to be set before the archive object is created.
                    // The stored constant is passed through Cryption.Crypt with 13 first.
                    Xceed.Zip.Licenser.LicenseKey = Cryption.Crypt(UpdateManagerConstants.XceedZipLicenseKey, 13);
                    Xceed.Zip.ZipArchive l_objArchive = new Xceed.Zip.ZipArchive(new Xceed.FileSystem.DiskFile(LocalDirectory + zipFileInfo.FileName));

                    // Folders listed in the archive are deleted recursively under LocalDirectory
                    // before extraction, so no old content from those folders survives next to the
                    // new files. Paths are built by plain concatenation, so LocalDirectory must
                    // end with a path separator.
                    foreach (Xceed.FileSystem.AbstractFolder folder in l_objArchive.GetFolders(true))
                    {
                        string folderFullPath = LocalDirectory + folder.FullName;
                        if (Directory.Exists(folderFullPath))
                        {
                            Directory.Delete(folderFullPath, true);
                        }
                    }
                    // A second pass removes files that sit outside any deleted folder, such as
                    // files at the archive root. The Exists check skips files the folder pass
                    // already removed.
                    foreach (Xceed.FileSystem.AbstractFile file in l_objArchive.GetFiles(true))
                    {
                        string filePath = LocalDirectory + file.FullName;
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }

                    // Extraction runs only after both cleanup passes, so the package lands on
                    // paths that are now free.
                    UnZipThePackages(zipFileInfo);
                }
            }
        }

        /// <summary>
        /// This virtual function is invoked after installation.
        /// </summary>
        public virtual void OnInstalled()
        {
            // Downloaded files are deleted only when deletion is enabled and the result is
            // Successful or DigitalSignatureInvalid. Any other UpdateResult leaves them in place.
            if (DeleteAfterInstall)
            {
                if (UpdateResult == UpdateResult.Successful || UpdateResult.DigitalSignatureInvalid == UpdateResult)
                {
                    foreach (FileInformation fileInfo in Files)
                    {
                        if (File.Exists(LocalDirectory + fileInfo.FileName))
                        {
                            try
                            {
                                FileInfo fileInfoObj = new FileInfo(LocalDirectory + fileInfo.FileName);
                                // The read-only flag is cleared first because File.Delete refuses
                                // read-only files with UnauthorizedAccessException.
                                if ((fileInfoObj.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    fileInfoObj.Attributes &= ~FileAttributes.ReadOnly;
                                }

                                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage($"Deleting file: ") + LocalDirectory + fileInfo.FileName);
                                File.Delete(LocalDirectory + fileInfo.FileName);
                                // Waits 500 ms after each deletion, so removing four files adds
                                // about two seconds to OnInstalled.
                                Thread.Sleep(500);
                            }
                            catch (Exception exceptionObj)
                            {
                                // Ordinary file-system failures are logged and the loop moves on
                                // to the next file, so one locked file does not stop the rest from
                                // being removed. Any other exception is rethrown with `throw;`,
                                // which keeps the original stack trace.
                                if ((exceptionObj is IOException) || (exceptionObj is ArgumentException) ||
                                    (exceptionObj is DirectoryNotFoundException) || (exceptionObj is NotSupportedException) ||
                                    (exceptionObj is UnauthorizedAccessException) || (exceptionObj is PathTooLongException))
                                {
                                    Logger.DefaultInstance.TryLog(this, exceptionObj);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function determines if a given product version is supported by the update.
        /// </summary>
        /// <param name="targetProductVersion"> This is the target version of the update.</param>
        /// <param name="installedProductVersion"> This is the version of the installed product.</param>
        public bool TargetProductUpdateApplies(string targetProductVersion, string installedProductVersion)
        {
            // Starts as false. An entry that is neither an exact match, a range nor a wildcard
            // pattern leaves it unchanged, so such entries never make the update apply.
            bool targetVersionApplies = false;

            // The update applies when its list is empty, the installed version is unknown (empty) or an entry of the list equals it; ranges and wildcards are checked below.
            if (targetProductVersion.Length == 0 || installedProductVersion.Length == 0 || Array.Exists(targetProductVersion.Split(','), v => v.Trim() == installedProductVersion))
            {
                targetVersionApplies = true;
            }
            else
            {
                // Entries are tried in list order, and the first range or wildcard entry that
                // matches ends the loop with true. The result is false only if no entry matched.
                foreach (string version in targetProductVersion.Split(','))
                {
                    if (version.Contains(UpdateManagerConstants.UpdateToAllVersions))
                    {
                        // A range entry splits at '-' into a lower and an upper end. A wildcard
                        // inside either end becomes PackageVersionMin or PackageVersionMax, so an
                        // open end reaches down to the lowest or up to the highest version.
                        var limits = version.Split('-');
                        string minimumVersion = limits[0];
                        string maximumVersion = limits[1];

                        minimumVersion = minimumVersion.Replace(UpdateManagerConstants.PackageVersionAll, UpdateManagerConstants.PackageVersionMin);
                        maximumVersion = maximumVersion.Replace(UpdateManagerConstants.PackageVersionAll, UpdateManagerConstants.PackageVersionMax);

                        try
                        {
                            // A non-numeric part makes System.Version throw FormatException. That
                            // is caught, the entry counts as not applying, and the loop goes on
                            // with the next entry.
                            Version minVersion = new Version(minimumVersion);
                            Version maxVersion = new Version(maximumVersion);
                            Version installedVersion = new Version(installedProductVersion);

                            // Both ends are inclusive and compared as System.Version. With ends
                            // 1.0 and 2.5, installed 2.5 applies, but installed 2.5.1 does not,
                            // because a version with a missing part compares lower than the same
                            // version with that part present.
                            if (installedVersion >= minVersion && installedVersion <= maxVersion)
                            {
                                targetVersionApplies = true;
                                break;
                            }
                            else
                            {
                                targetVersionApplies = false;
                            }
                        }
                        catch (FormatException)
                        {
                            targetVersionApplies = false;
                        }
                    }
                    else if (version.Contains(UpdateManagerConstants.PackageVersionAll))
                    {
                        // A wildcard entry is compared part by part, for as many parts as the
                        // installed version has. Reaching a wildcard part accepts the entry, and
                        // any differing part rejects it. For example, an entry of 3, then
                        // PackageVersionAll, matches installed 3.1.7: part 0 is equal and part 1
                        // is the wildcard. An entry 3.1 followed by the wildcard also matches
                        // installed 3.1, because both of its parts are equal before the loop ends.
                        string[] targetVersionSplit = version.Split('.');
                        string[] productVersionSplit = installedProductVersion.Split('.');

                        for (int index = 0; index < productVersionSplit.Length; index++)
                        {
                            if (targetVersionSplit[index] == UpdateManagerConstants.PackageVersionAll)
                            {
                                targetVersionApplies = true;
                                break;
                            }

                            if (productVersionSplit[index] == targetVersionSplit[index])
                            {
                                targetVersionApplies = true;
                            }
                            else
                            {
                                targetVersionApplies = false;
                                break;
                            }
                        }

                        // Stops at the first wildcard entry that matched, so later entries cannot
                        // set the result back to false.
                        if (targetVersionApplies == true)
                        {
                            break;
                        }
                    }
                }
            }

            return targetVersionApplies;
        }

        /// <summary>
        /// This function determines if the version of the dependant product is supported by the update.
        /// </summary>
        /// <param name="dependantVersion"> This is the dependant version of the update.</param>
        /// <param name="DependantProductpath"> This is the path of the dependant product.</param>
        public bool DependantVersionUpdateApplies(string dependantVersion, string DependantProductpath)
        {
            // Follows the same matching rules as TargetProductUpdateApplies, but the version comes
            // from the file at DependantProductpath. Unlike the target check, an unknown version
            // means the update does not apply, and there is no shortcut for an empty version list.
            bool dependantVersionApplies = false;

            // isinstalled returns an empty string when no file exists at the path, and that empty
            // result is what the check below treats as not installed.
            string productVersion = isinstalled(DependantProductpath);

            if (productVersion.Length == 0)
            {
                dependantVersionApplies = false;
            }
            else
            {
                // Entries are trimmed before the exact comparison, so a list like "1.0, 2.0" still
                // matches an installed 2.0.
                if (Array.Exists(dependantVersion.Split(','), v => v.Trim() == productVersion))
                {
                    dependantVersionApplies = true;
                }
                else
                {
                    foreach (string version in dependantVersion.Split(','))
                    {
                        if (version.Contains(UpdateManagerConstants.UpdateToAllVersions))
                        {
                            var limits = version.Split('-');
                            string minimumVersion = limits[0];
                            string maximumVersion = limits[1];

                            minimumVersion = minimumVersion.Replace(UpdateManagerConstants.PackageVersionAll, UpdateManagerConstants.PackageVersionMin);
                            maximumVersion = maximumVersion.Replace(UpdateManagerConstants.PackageVersionAll, UpdateManagerConstants.PackageVersionMax);

                            try
                            {
                                Version minVersion = new Version(minimumVersion);
                                Version maxVersion = new Version(maximumVersion);
                                Version installedVersion = new Version(productVersion);

                                if (installedVersion >= minVersion && installedVersion <= maxVersion)
                                {
                                    dependantVersionApplies = true;
                                    break;
                                }
                                else
                                {
                                    dependantVersionApplies = false;
                                }
                            }
                            catch (FormatException)
                            {
                                dependantVersionApplies = false;
                            }
                        }
                        else if (version.Contains(UpdateManagerConstants.PackageVersionAll))
                        {
                            string[] targetVersionSplit = version.Split('.');
                            string[] productVersionSplit = productVersion.Split('.');

                            for (int index = 0; index < productVersionSplit.Length; index++)
                            {
                                if (targetVersionSplit[index] == UpdateManagerConstants.PackageVersionAll)
                                {
                                    dependantVersionApplies = true;
                                    break;
                                }

                                if (productVersionSplit[index] == targetVersionSplit[index])
                                {
                                    dependantVersionApplies = true;
                                }
                                else
                                {
                                    dependantVersionApplies = false;
                                    break;
                                }
                            }

                            if (dependantVersionApplies == true)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return dependantVersionApplies;
        }
        /// <summary>
        /// This function returns the product version of the given file.
        /// </summary>
        /// <returns> the product version if the file exists; empty string otherwise.</returns>
        public string isinstalled(string productpath)
        {
            // Returns the file's ProductVersion cut at the first space, so a value such as "5.2.1
            // (build x)" becomes "5.2.1". A missing file gives an empty string, which both
            // applicability checks rely on.
            string productVersion = string.Empty;
            if (File.Exists(productpath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(productpath);
                if (versionInfo.ProductVersion.Contains(" "))
                {
                    productVersion = versionInfo.ProductVersion.Substring(0, versionInfo.ProductVersion.IndexOf(' '));
                }
                else
                {
                    productVersion = versionInfo.ProductVersion;
                }
            }
            return productVersion;
        }

        /// <summary>
        /// Picks a password, extracts the zip into LocalDirectory, then, for a primary package,
        /// points PrimaryFile at the extracted file. The password from the record goes through
        /// Cryption.Crypt with 15. For the app-files package it is then replaced by whatever
        /// AuthToken_Desktop returns, which is empty on any authentication failure. The record's
        /// password is kept only if building the request arguments throws.
        /// </summary>
        private void UnZipThePackages(ZipFileInformation zipInformation)
        {
            string password = string.Empty;
            if (!string.IsNullOrEmpty(zipInformation.ZipPassword))
            {
                password = Cryption.Crypt(zipInformation.ZipPassword, 15);
            }
            // The file name is upper-cased before the Contains test, so AppFilesZip is matched
            // against the upper-case form of the name.
            if (zipInformation.FileName.ToUpper().Contains(UpdateManagerConstants.AppFilesZip))
            {
                try
                {
                    // The release version is the first match of SuperUserVersionRegex in the
                    // primary file name without its extension, or an empty string if nothing
                    // matches. The software version comes from the running assembly's version.
                    string version = Regex.Match(Path.GetFileNameWithoutExtension(zipInformation.ZipPrimaryFileName), UpdateManagerConstants.SuperUserVersionRegex).Value;
                    string softwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                    // Product ID and endpoint ID are always passed empty here.
                    password = AuthToken_Desktop(UpdateManagerConstants.AppFilesZip, version, softwareVersion, "", "");
                }
                catch (Exception x)
                {
                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage($"UnZipping the file: ") + x.Message);
                }
            }

            // The package is extracted straight into LocalDirectory, the same root whose paths
            // OnInstalling cleared.
            string zippedFile = LocalDirectory + zipInformation.FileName;
            string destinationFolder = LocalDirectory;
            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage($"UnZipping the file: ") + zippedFile + LogMessages.GetLogMessage($" to folder ") + destinationFolder);

            ZipUtils.UnZipReturnTypes result = ZipUtils.Unzip(zippedFile, destinationFolder, password);

            // Any result other than Success throws: LongPath as ErrorException carrying the
            // long-path install error code, and everything else as ExecutionNotCompleted. In
            // either case PrimaryFile is left unchanged.
            if (result == ZipUtils.UnZipReturnTypes.Success)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage($"Package Unzipped successfully"));
            }
            else
            {
                if (result == ZipUtils.UnZipReturnTypes.LongPath)
                {
                    throw new ErrorException(UpdateManagerErrors.ErrorLongPathDuringInstall, result.ToString());
                }                
                else
                {
                    throw new ExecutionNotCompleted($"something else [LongPath _32]");
                }
            }

            // After a successful extraction, a primary package makes PrimaryFile name the file
            // from inside the archive instead of the archive itself. PrimaryFile must not be null
            // at this point.
            if (zipInformation.IsPrimary)
            {
                PrimaryFile.FileName = zipInformation.ZipPrimaryFileName;
            }
        }

        public static string PtrToUtf8String(IntPtr ptr)
        {
            // A zero pointer gives null. Otherwise bytes are counted up to the first zero byte,
            // copied, and decoded as UTF-8, with the terminator left out. For example, bytes 0x41
            // 0x42 0x00 give a length of 2 and the string "AB".
            if (ptr == IntPtr.Zero)
                return null;
            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0) len++;
            byte[] buffer = new byte[len];
            Marshal.Copy(ptr, buffer, 0, len);
            return System.Text.Encoding.UTF8.GetString(buffer);
        }
        /// <summary>
        /// Initializes the native authentication library, fetches the encrypted password, converts
        /// it to a managed string and has the library decrypt it. Every failure, including any
        /// exception, is logged and yields an empty string, so callers never see an exception from
        /// this method.
        /// </summary>
        private string AuthToken_Desktop(string softwareName, string softwareReleaseVersion, string softwareVersion, string productID, string endpointId)
        {
            string password = "";
            try
            {
                // The native integer result is cast to AuthStatus. A value with no named member
                // goes to the default branch, which logs its number.
                DllImports.AuthStatus status = (DllImports.AuthStatus)DllImports.InitializeWithTokenAndPassword(softwareName, softwareReleaseVersion, softwareVersion, productID, endpointId);
                switch (status)
                {
                    case DllImports.AuthStatus.Success:
                        Logger.DefaultInstance.TryLog(null, "Authentication Success");
                        break;
                    case DllImports.AuthStatus.AuthUrlParseFailed:
                        Logger.DefaultInstance.TryLog(null, "Authentication URL Parse Failed");
                        break;
                    case DllImports.AuthStatus.AuthConnectionFailed:
                        Logger.DefaultInstance.TryLog(null, "Authentication Connection Failed");
                        break;
                    case DllImports.AuthStatus.AuthRequestFailed:
                        Logger.DefaultInstance.TryLog(null, "Authentication Request Failed");
                        break;
                    case DllImports.AuthStatus.AuthRequestSendFailed:
                        Logger.DefaultInstance.TryLog(null, "Authentication Request Send Failed");
                        break;
                    case DllImports.AuthStatus.AuthResponseReceiveFailed:
                        Logger.DefaultInstance.TryLog(null, "Authentication Response Receive Failed");
                        break;
                    case DllImports.AuthStatus.AuthPasswordIsEmpty:
                        Logger.DefaultInstance.TryLog(null, "Authentication Password is Empty");
                        break;
                    case DllImports.AuthStatus.UnknownError:
                    default:
                        Logger.DefaultInstance.TryLog(null, $"Unknown Error {status}");
                        break;
                }

                // Any non-Success status stops here with an empty password, before GetPassword is
                // called.
                if (status != DllImports.AuthStatus.Success)
                {
                    Logger.DefaultInstance.TryLog(null, "JWT authentication status not successful, falling back on defaults.");
                    return string.Empty;
                }

                IntPtr encryptedPasswordPtr = DllImports.GetPassword();
                if (encryptedPasswordPtr == IntPtr.Zero)
                {
                    Logger.DefaultInstance.TryLog(null, "Failed to get encrypted password.");
                    return string.Empty;
                }

                // The encrypted password is read as UTF-8 through PtrToUtf8String. The decrypted
                // result is then read with Marshal.PtrToStringAnsi, and a zero pointer at either
                // step returns an empty string.
                IntPtr decryptedPasswordPtr = DllImports.DecryptData(PtrToUtf8String(encryptedPasswordPtr));
                if (decryptedPasswordPtr == IntPtr.Zero)
                {
                    Logger.DefaultInstance.TryLog(null, "Failed to decrypt password.");
                    return string.Empty;
                }
                password = Marshal.PtrToStringAnsi(decryptedPasswordPtr);
            }
            catch (Exception exceptionObj)
            {
                Logger.DefaultInstance.TryLog(null, "AuthToken_Desktop failed: " + exceptionObj.Message);
            }
            return password;
        }

        /// 
        /// This will check the equality of two updates, this == obj
        /// 
        public override bool Equals(Object obj)
        {
            //Do faster comparison first
            if (obj == this)
            {
                return true;
            }

            // The `is` test is false for null, so comparing with null or with a different type
            // returns false.
            if (!(obj is Update))
            {
                return false;
            }

            Update updateObj = obj as Update;
            //Do faster comparison first...
            if (updateObj.DeleteAfterInstall == DeleteAfterInstall && updateObj.Description == Description &&
                updateObj.IsFreshInstallationSupported == IsFreshInstallationSupported &&
                updateObj.RestartRequired == RestartRequired && updateObj.Name == Name && updateObj.Product == Product &&
                updateObj.ProductId == ProductId && updateObj.ProductSubVersion == ProductSubVersion &&
                updateObj.TargetProductVersion == TargetProductVersion && updateObj.DependantVersion == DependantVersion && updateObj.LatestVersion == LatestVersion && updateObj.DependantProductPath == DependantProductPath &&
                updateObj.CurrentProductVersion == CurrentProductVersion && updateObj.LowestSupportedVersion == LowestSupportedVersion && updateObj.Type == Type 
                && updateObj.LocalDirectory == LocalDirectory && updateObj.PushUpdate == PushUpdate && updateObj.UpdateLocation == UpdateLocation &&
                updateObj.IsOnNetworkDrive == IsOnNetworkDrive && updateObj.IsInstallForAllUsers == IsInstallForAllUsers &&
                updateObj.IsOSCompatible == IsOSCompatible && updateObj.VersionToBeInstalled == VersionToBeInstalled)
            {
                // PushInformation counts as equal when both are null, or when the other's value is
                // non-null and its Equals accepts this one.
                if ((updateObj.PushInformation == null && PushInformation == null) || (updateObj.PushInformation != null && updateObj.PushInformation.Equals(PushInformation)))
                {
                    // Each of this update's files must find a match in the other's Files. The hash
                    // used is the first one the candidate has, in the order MD5, SHA1, SHA2, and
                    // Size and Location must also be equal. A candidate with none of the three
                    // hashes never matches.
                    bool IsEqual = true;

                    //Then compare each file one by one to make sure the files are same..
                    foreach (FileInformation file in Files)
                    {
                        bool fileFound = false;
                        foreach (FileInformation foundFile in updateObj.Files)
                        {
                            if (foundFile.MD5Hash != null)
                            {
                                if (file.MD5Hash == foundFile.MD5Hash && file.Size == foundFile.Size && file.Location == foundFile.Location)
                                {
                                    fileFound = true;
                                }
                            }
                            else if (foundFile.SHA1Hash != null)
                            {
                                if (file.SHA1Hash == foundFile.SHA1Hash && file.Size == foundFile.Size && file.Location == foundFile.Location)
                                {
                                    fileFound = true;
                                }
                            }
                            else if (foundFile.SHA2Hash != null)
                            {
                                if (file.SHA2Hash == foundFile.SHA2Hash && file.Size == foundFile.Size && file.Location == foundFile.Location)
                                {
                                    fileFound = true;
                                }
                            }
                        }

                        //if any one of the file is not same.. then the objects are not equal..
                        if (!fileFound)
                        {
                            // One unmatched file makes the result false, though the loop still
                            // walks the remaining files.
                            IsEqual = false;
                        }
                    }

                    return IsEqual;
                }
                return false;
            }

            return false;
        }

        /// 
        /// Generates a Hash code that can be used to compare two updates.
        /// 
        public override int GetHashCode()
        {
            //Using Description and Primary file as a unique key for each update
            int GeneratedHashCode = Description.GetHashCode();

            // The hash is the Description hash plus PrimaryFile's size hash plus the hash of its
            // first non-null digest, tried as MD5, SHA1, then SHA2. Description must not be null
            // here. The sums wrap on overflow because C# arithmetic is unchecked by default.
            if (PrimaryFile != null)
            {
                GeneratedHashCode = GeneratedHashCode + PrimaryFile.Size.GetHashCode();
            }

            if (PrimaryFile != null && PrimaryFile.MD5Hash != null)
            {
                GeneratedHashCode = GeneratedHashCode + PrimaryFile.MD5Hash.GetHashCode();
            }
            else if (PrimaryFile != null && PrimaryFile.SHA1Hash != null)
            {
                GeneratedHashCode = GeneratedHashCode + PrimaryFile.SHA1Hash.GetHashCode();
            }
            else if (PrimaryFile != null && PrimaryFile.SHA2Hash != null)
            {
                GeneratedHashCode = GeneratedHashCode + PrimaryFile.SHA2Hash.GetHashCode();
            }

            return GeneratedHashCode;
        }

    }
}
