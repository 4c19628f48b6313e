using System;
using System.IO;
using Ionic.Zip;

namespace Torlalor.UpdateManager.UpdateModel
{
    public enum ProductTypes
    {
        CCU,
        PosMax,
        Prism
    }

    public enum UpdateType
    {
        DummyType,
        RulesFile,
        McmConfig,
        DigitalConfig,
        AglaConfig
    }

    public enum UpdateLocation
    {
        Internet,
        Web,
        Network,
        External,
        UNCPath
    }

    public enum DownloadResult
    {
        NotStarted,
        Downloading,
        Downloaded,
        Failed
    }

    /// <summary>
    /// Outcome of installing an update; an ErrorException's number converts to it.
    /// </summary>
    public enum UpdateResult
    {
        UnspecifiedError = 0,
        Success = 1,
        Successful = Success,
        DigitalSignatureInvalid,
        SourceFileNotSpecified,
        DestinationFileNotSpecified,
        DestinationFileNotFound,
        DestinationFileAccessDenied,
        DestinationFileDirectoryNotFound,
        DestinationFilePathTooLong,
        DestinationFileCopyFailure,
        FileCopyFailure,
        InstallerLaunchFailed,
        InstallTimeout,
        ILSTAHInstallerError,
        NotInstallerError
    }

    /// <summary>
    /// One file of an update: where it is fetched from, its local name, size and hashes.
    /// </summary>
    [Serializable]
    public class FileInformation
    {
        public string FileName { get; set; }
        public string Location { get; set; }
        public long Size { get; set; }
        public string MD5Hash { get; set; }
        public string SHA1Hash { get; set; }
        public string SHA2Hash { get; set; }
    }

    /// <summary>
    /// A zipped file of an update, unpacked before installation.
    /// </summary>
    [Serializable]
    public class ZipFileInformation : FileInformation
    {
        public string ZipPassword { get; set; }
        public string ZipPrimaryFileName { get; set; }
        public bool IsPrimary { get; set; }
    }

    /// <summary>
    /// The push campaign that an update belongs to.
    /// </summary>
    [Serializable]
    public class PushInformation
    {
        public PushInformation()
        {
        }

        public PushInformation(PushInformation template)
        {
            CampaignId = template.CampaignId;
            StartDate = template.StartDate;
            EndDate = template.EndDate;
        }

        public string CampaignId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public override bool Equals(object obj)
        {
            return obj is PushInformation other && other.CampaignId == CampaignId && other.StartDate == StartDate && other.EndDate == EndDate;
        }

        public override int GetHashCode()
        {
            return (CampaignId ?? string.Empty).GetHashCode();
        }
    }

    /// <summary>
    /// Unpacks update packages.
    /// </summary>
    public static class ZipUtils
    {
        public enum UnZipReturnTypes
        {
            Success,
            LongPath,
            Failure
        }

        public static UnZipReturnTypes Unzip(string zipFile, string destinationFolder, string password)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }
                    zip.ExtractAll(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
                }
                return UnZipReturnTypes.Success;
            }
            catch (PathTooLongException)
            {
                return UnZipReturnTypes.LongPath;
            }
            catch (Exception)
            {
                return UnZipReturnTypes.Failure;
            }
        }
    }
}
