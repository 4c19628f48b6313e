/*
 * Turns a flash package's file list into prepared flash data. ReadPackage takes the first file
 * whose name ends with a resource suffix (ignoring case), deserializes it as ODX with
 * XmlSerializer, and asks FindWriteSession for a session and its ECU memory. These go into a
 * GTIS5FlashPackageData that must pass TryPrepare. Any missing piece yields null, and any
 * exception is logged at error level and also yields null, so callers get either prepared data or
 * null.
 */
using BaseServices.Services.ECUFlashing.Readers;
using Common;
using Common.Exceptions;
using Common.Models;
using GTIS5Services.Models;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace FlashPackages
{
    internal class OdxFlashPackageReader : FlashPackageReader
    {
        private readonly string _className;
        private readonly string _dataLinkLayerId;
        private readonly string _dataLinkLayerName;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal OdxFlashPackageReader(List<string> filesInFlashPackage, string dataLinkLayerId, string dataLinkLayerName)
            : base(filesInFlashPackage)
        {
            _dataLinkLayerId = string.Empty;
            _dataLinkLayerName = string.Empty;
            _dataLinkLayerId = dataLinkLayerId;
            _className = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4078);
            _dataLinkLayerName = dataLinkLayerName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IFlashPackageData ReadPackage()
        {
            string methodName = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4128);
            GTIS5FlashPackageData flashPackageData = null;

            // An empty file list returns null before any parsing is attempted.
            if (FilesInFlashPackage?.Count <= 0)
            {
                return flashPackageData;
            }

            try
            {
                // A missing data link layer id is raised as a DiagnosticException, which the catch
                // below logs and turns into a null result.
                if (string.IsNullOrEmpty(_dataLinkLayerId))
                {
                    throw new DiagnosticException(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4154));
                }

                // Only the first matching file is used. If none matches, the path is null,
                // File.Exists returns false and the method returns null.
                var odxFileFullPath = FilesInFlashPackage.FirstOrDefault(i => i.EndsWith(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(6972), StringComparison.OrdinalIgnoreCase));
                if (File.Exists(odxFileFullPath))
                {
                    string odxText = File.ReadAllText(odxFileFullPath);
                    XmlSerializer serializer = new XmlSerializer(typeof(ODX));

                    // Malformed XML makes Deserialize throw, which ends in the catch block and a
                    // null result.
                    ODX odxFile = (ODX)serializer.Deserialize(new StringReader(odxText));
                    var packageData = new GTIS5FlashPackageData(FilesInFlashPackage, _dataLinkLayerId, _dataLinkLayerName);

                    EcuMem targetEcu = null;
                    var sessionData = FindWriteSession(odxFile, out targetEcu);
                    // Both a session and its ECU memory are required; a session name that matched
                    // no memory leaves the result null.
                    if (sessionData != null && targetEcu != null)
                    {
                        packageData.CurrentDownloadSession = sessionData;
                        packageData.CurrentEcuMemory = targetEcu;
                        packageData.CurrentOdxfFilePath = odxFileFullPath;

                        // Data that fails preparation is dropped, so the caller never receives a
                        // half-prepared package.
                        if (packageData.TryPrepare())
                        {
                            flashPackageData = packageData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Discards any partial result so that an exception always yields null.
                flashPackageData = null;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4272) + methodName + TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4302) + _className, _className, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }
            return flashPackageData;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Session FindWriteSession(ODX odx, out EcuMem selectedEcuMem)
        {
            string sessionShortName = string.Empty;
            selectedEcuMem = null;
            Session retSession = null;
            if (odx == null
                || odx.Flash == null
                || odx.Flash.EcuMems == null
                || odx.Flash.EcuMems.EcuMemsList == null)
            {
                return null;
            }

            sessionShortName = string.Empty;
            // First pass: walks the connectors in order and takes the short name of the first
            // session description whose direction equals a resource string, compared
            // case-insensitively. The inner break leaves only the inner loop, so the check below
            // stops the outer loop once a name is found.
            foreach (EcuMemConnector item in odx.Flash.EcuMemConnectors.EcuMemConnectorsList)
            {
                foreach (SessionDescription SessionSNRefPos in item.SessionDescriptions.MemSessionDescriptions)
                {
                    if (SessionSNRefPos.Direction.Equals(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4318), StringComparison.InvariantCultureIgnoreCase))
                    {
                        sessionShortName = SessionSNRefPos.SessionSNRef.ShortName;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(sessionShortName))
                {
                    break;
                }

            }

            // Without a session name the memory search is skipped; the method returns null and
            // selectedEcuMem stays null.
            if (!string.IsNullOrEmpty(sessionShortName))
            {
                foreach (EcuMem methodItem in odx.Flash.EcuMems.EcuMemsList)
                {
                    if (methodItem.Mem?.Sessions?.SessionsList != null)
                    {
                        // The out value is set for each memory that has a session list, before its
                        // sessions are checked. If nothing matches, it keeps the last such memory
                        // while the method returns null. Example: memories A and B both have
                        // sessions and only B holds the name, so B and B's session are returned.
                        selectedEcuMem = methodItem;
                        // Unlike the direction test above, this name comparison is ordinal and
                        // case-sensitive.
                        Session FoundSessionName = methodItem.Mem.Sessions.SessionsList.FirstOrDefault(i => i.ShortName.Equals(sessionShortName));
                        if (FoundSessionName != null)
                        {
                            retSession = FoundSessionName;
                            break;
                        }
                    }
                }
            }
            return retSession;
        }
    }
}
