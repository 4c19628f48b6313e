using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;

namespace EltaNia.Services.ECUCalibration
{
    /// <summary>
    /// The speed calibrations found on this machine: the production workspace and the drives.
    /// Each product keeps its package database in a folder named after the product; the queries
    /// on a package stand in SpeedCalDatabaseWrapper.
    /// </summary>
    internal class SpeedECUCalibrationLocalDBService : ISpeedECUCalibrationLocalDBService
    {
        /// <summary>The folder, under a drive's root, that holds its speed calibrations.</summary>
        internal const string DriveCalibrationFolder = "ZenvivanSpeedCalibrations";

        private readonly string calibrationDirectory;
        private readonly ICalFileDecrypter calFileDecrypter;
        private readonly Func<IEnumerable<DriveInfo>> drives;
        private readonly SpeedCalDatabaseWrapper database;

        public Guid Type { get; }

        internal SpeedECUCalibrationLocalDBService(Guid type, List<SupportedProductProperties> supportedProducts,
            ZenvivanCalPreferenceDBService preferenceService, ITranslationMetadataService translationService,
            string calibrationDirectory, ICalFileDecrypter calFileDecrypter, Func<IEnumerable<DriveInfo>> drives)
        {
            Type = type;
            this.calibrationDirectory = calibrationDirectory;
            this.calFileDecrypter = calFileDecrypter;
            this.drives = drives ?? DriveInfo.GetDrives;
            database = new SpeedCalDatabaseWrapper(supportedProducts, preferenceService, translationService);
        }

        public Task<List<ICalSelectionDataOM>> LoadProductionCalibrations()
        {
            return Task.Run(() =>
            {
                var record = new CalibrationRecord { DriveName = calibrationDirectory };
                LoadFolder(calibrationDirectory, record);
                return new List<ICalSelectionDataOM> { record };
            });
        }

        public Task<List<ICalSelectionDataOM>> LoadCalibrationsFromDrives()
        {
            return Task.Run(() =>
            {
                var records = new List<ICalSelectionDataOM>();
                foreach (var drive in ReadyDrives(d => d.DriveType != DriveType.Network))
                {
                    var record = NewRecord(drive);
                    LoadCalibrationDataForDrive(record, drive).Wait();
                    if (record.CalibrationReleases.Count > 0)
                    {
                        records.Add(record);
                    }
                }
                return records;
            });
        }

        public Task LoadNetworkDrives(Action onDriveScanStarted, Action<CalibrationRecord> onDriveProcessed)
        {
            return Task.Run(() =>
            {
                onDriveScanStarted?.Invoke();
                foreach (var drive in ReadyDrives(d => d.DriveType == DriveType.Network))
                {
                    var record = NewRecord(drive);
                    LoadCalibrationDataForDrive(record, drive).Wait();
                    onDriveProcessed?.Invoke(record);
                }
            });
        }

        public Task LoadCalibrationDataForDrive(CalibrationRecord calibrationRecord, DriveInfo drive)
        {
            return Task.Run(() => LoadFolder(Path.Combine(drive.RootDirectory.FullName, DriveCalibrationFolder), calibrationRecord));
        }

        public string GetReplacementCalibrationCode(CalibrationSelectionTableRecord calibrationSelectionTableRecord)
            => database.GetReplacementCalibrationCode(calibrationSelectionTableRecord);

        public CalibrationSelectionResultTable GetCalibrationSelectionResultTable(CalibrationPartNumberDetails calibrationPartNumberDetails)
            => database.GetCalibrationSelectionResultTable(calibrationPartNumberDetails);

        public Dictionary<string, string> GetCalibrationCertificationCodes(CalibrationPartNumberDetails calibrationPartNumberDetails)
            => database.GetCalibrationCertificationCodes(calibrationPartNumberDetails);

        public CalibrationHistoryDataOM GetCalibrationHistoryLocal(CalibrationPartNumberDetails calibrationPartNumberDetails, string scmCode)
            => database.GetCalibrationHistoryLocal(calibrationPartNumberDetails, scmCode);

        /// <summary>
        /// Looks for a package of the calibration (its file name starts with the code) in the
        /// product's folder: the workspace first, then the local drives, then the network drives.
        /// </summary>
        public Task<ZenvivanLocalCalAvailabilityCheckResultDataOM> IsLocalCalibrationCopyAvailable(string productID, string baseSCMCode)
        {
            return Task.Run(() =>
            {
                var places = new List<Tuple<Result, string, string>> { Tuple.Create(Result.ProductionCalibrationWorkspace, calibrationDirectory, calibrationDirectory) };
                places.AddRange(ReadyDrives(d => d.DriveType != DriveType.Network).Select(d => Tuple.Create(Result.LocalDrive, Path.Combine(d.RootDirectory.FullName, DriveCalibrationFolder), d.Name)));
                places.AddRange(ReadyDrives(d => d.DriveType == DriveType.Network).Select(d => Tuple.Create(Result.NetworkDrive, Path.Combine(d.RootDirectory.FullName, DriveCalibrationFolder), d.Name)));
                foreach (var place in places)
                {
                    // The screens ask with the product "*": the code's package in any product's folder.
                    string file = Directory.Exists(place.Item2) ? Directory.GetDirectories(place.Item2, productID ?? "*").SelectMany(folder => Directory.GetFiles(folder, baseSCMCode + "*")).FirstOrDefault() : null;
                    if (file != null)
                    {
                        string revision = Path.GetFileNameWithoutExtension(file).Substring(baseSCMCode.Length).TrimStart('_', '.');
                        return new ZenvivanLocalCalAvailabilityCheckResultDataOM(place.Item1, file, revision, place.Item3);
                    }
                }
                return new ZenvivanLocalCalAvailabilityCheckResultDataOM(Result.NotAvailable, null, null, null);
            });
        }

        private IEnumerable<DriveInfo> ReadyDrives(Func<DriveInfo, bool> which)
            => drives().Where(d => d.IsReady && which(d));

        private static CalibrationRecord NewRecord(DriveInfo drive) => new CalibrationRecord
        {
            DriveName = drive.Name,
            DriveType = drive.DriveType.ToString(),
            AvailableFreeSpace = drive.AvailableFreeSpace.ToString(),
            TotalSize = drive.TotalSize.ToString()
        };

        /// <summary>Adds the releases of every product folder under the folder.</summary>
        private void LoadFolder(string folder, CalibrationRecord record)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }
            foreach (var productFolder in Directory.GetDirectories(folder))
            {
                database.GetCalibrationReleaseData(productFolder, ref record);
            }
        }
    }
}
