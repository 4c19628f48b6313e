/*
 * Reads a GTIS5 flash package by parsing its ODX-F file and locating the memory session used for
 * download. ReadPackage deserializes the first .odx-f in the file list and asks
 * FindMatchingDownloadSession for a download session and the ECU memory that holds it. It stores
 * both, with the file path, in a new GTIS5FlashPackageData. That data is returned only when its
 * TryPrepare succeeds; every other outcome, including a missing system type or a thrown exception,
 * ends in null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BaseServices.Services.ECUFlashing.Readers;
using Common.Exceptions;
using Applications.Core;
using Common.Models;
using Common;
using GTIS5Services.Models;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices
{
    internal class GTIS5FlashPackageReader : FlashPackageReader
    {
        private readonly string _className;
        /// <summary>
        /// The system type and calibration folder are passed unchanged into each
        /// GTIS5FlashPackageData; ReadPackage refuses to run when the system type is empty.
        /// </summary>
        private readonly string _systemType = string.Empty;
        private readonly string _calibrationFolderPath = string.Empty;

        internal GTIS5FlashPackageReader(List<string> filesInFlashPackage, string systemType, string calibrationFolderPath) 
            : base(filesInFlashPackage)
        {
            _systemType = systemType;
            _className = nameof(GTIS5FlashPackageReader);
            _calibrationFolderPath = calibrationFolderPath;
        }

        public override IFlashPackageData ReadPackage()
        {
            string methodName = nameof(ReadPackage);
            GTIS5FlashPackageData packageData = null;
            // A null or empty file list returns null without logging anything.
            if (FilesInFlashPackage?.Count > 0)
            {
                try
                {
                    if (string.IsNullOrEmpty(_systemType))
                    {
                        throw new DiagnosticException("System Type not set, cannot proceed with reading-package.");
                    }

                    // Only the first .odx-f (case-insensitive) is read; when there is none,
                    // odxffile is null, File.Exists returns false and null is returned.
                    string odxffile = FilesInFlashPackage.FirstOrDefault(file => file.EndsWith(".odx-f", StringComparison.OrdinalIgnoreCase));
                    if (File.Exists(odxffile))
                    {
                        string odxData = File.ReadAllText(odxffile);
                        XmlSerializer xs = new XmlSerializer(typeof(ODX));
                        ODX odx = (ODX)xs.Deserialize(new StringReader(odxData));

                        var newPackageData = new GTIS5FlashPackageData(FilesInFlashPackage, _systemType, _calibrationFolderPath);

                        EcuMem correspondingEcuMemory = null;
                        var downloadSession = FindMatchingDownloadSession(odx, out correspondingEcuMemory);
                        // Both values must be found; the memory can be set while the session is
                        // still null, so checking only one of them is not enough.
                        if (downloadSession != null && correspondingEcuMemory != null)
                        {
                            newPackageData.CurrentDownloadSession = downloadSession;
                            newPackageData.CurrentEcuMemory = correspondingEcuMemory;
                            newPackageData.CurrentOdxfFilePath = odxffile;

                            // TryPrepare decides the final outcome; a false result discards the
                            // populated data.
                            if (newPackageData.TryPrepare())
                            {
                                packageData = newPackageData;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including the one for a missing system type, is logged and
                    // turned into a null result.
                    packageData = null;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Exception in {methodName} for ${_className}", _className, methodName, null, null, e), LogLevel.ERROR);
                }
            }
            return packageData;
        }

        /// <summary>
        /// Returns the memory session whose short name equals the SN-REF of the first Download
        /// session description, and through the out parameter the ECU memory that contains it.
        /// </summary>
        private Session FindMatchingDownloadSession(ODX odx, out EcuMem correspondingEcuMemory)
        {
            correspondingEcuMemory = null;
            Session downloadSession = null;

            if (odx == null || odx.Flash == null || odx.Flash.EcuMems == null || odx.Flash.EcuMems.EcuMemsList == null)
            {
                 // ECU is  not flashable. So, cannot proceed!  
                return null;
            }

            // Find Session SN_REF and find the session in ecu memories which matches the short name
            string sessionSnRef = string.Empty;
            foreach (var memConnector in odx.Flash.EcuMemConnectors.EcuMemConnectorsList)
            {
                foreach (var sessionDescription in memConnector.SessionDescriptions.MemSessionDescriptions)
                {
                    // Direction is compared case-insensitively; this break stops at the first
                    // Download description of the connector, and the outer break stops at the
                    // first connector that yielded a non-empty short name.
                    if (sessionDescription.Direction.Equals("Download", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sessionSnRef = sessionDescription.SessionSNRef.ShortName;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(sessionSnRef))
                {
                    break;
                }
            }

            if (!string.IsNullOrEmpty(sessionSnRef))
            {
                foreach (EcuMem ecuMem in odx.Flash.EcuMems.EcuMemsList)
                {
                    if (ecuMem.Mem?.Sessions?.SessionsList != null)
                    {
                        // The memory is recorded before a match is known. If no memory holds the
                        // session, it ends as the last memory with a session list while the
                        // returned session stays null.
                        correspondingEcuMemory = ecuMem;
                         // Short names are compared ordinally and case-sensitively.
                         Session matchingSession = ecuMem.Mem.Sessions.SessionsList.FirstOrDefault(session => session.ShortName.Equals(sessionSnRef));
                        if (matchingSession != null)
                        {
                            downloadSession = matchingSession;
                            break;
                        }
                    }
                }
            }

            return downloadSession;
        }
    }
}
