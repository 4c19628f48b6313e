#region usings

using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using Applications.Core;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.Readers;
using GTIS5Services.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

#endregion usings

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    ///     Contains the data from a reflash package.
    /// </summary>
    public class GTIS5FlashPackageData : ObservableObject, IFlashPackageData
    {
        #region Properties

        /// <summary>
        ///     Gets the Flash File for the Reflash package.
        /// </summary>
        /// <value>The Flash File.</value>
        public FlashFile FlashFileData { get; internal set; }

        /// <summary>
        ///     Gets the file paths used to create the FlashPackageData.
        /// </summary>
        /// <value>The source file paths.</value>
        public IReadOnlyCollection<string> SourceFilePaths { get; private set; }

        /// <summary>
        ///     Gets the Hex files referenced by the FlashFile member of FlashPackageData.
        /// </summary>
        /// <value>The hex files.</value>
        public ReadOnlyDictionary<string, IntelHexFile> HexFiles { get; private set; }

        /// <summary>
        ///     Gets the currently selected ECU memory.
        /// </summary>
        /// <value>The currently selected ECU memory.</value>
        public EcuMem CurrentEcuMemory { get; internal set; }

        /// <summary>
        ///     Gets the current download session.
        /// </summary>
        /// <value>The current download session.</value>
        public Session CurrentDownloadSession { get; internal set; }

        /// <summary>
        ///     Gets the Identifiers from the selected Download Session.
        /// </summary>
        /// <value>The identifiers.</value>
        public ReadOnlyDictionary<string, string> Identifiers { get; private set; }

        /// <summary>
        ///     Gets the data blocks within the current download session.
        /// </summary>
        /// <value>The ordered data blocks.</value>
        public ReadOnlyCollection<DataBlock> OrderedDataBlocks { get; private set; }

        /// <summary>
        /// Gets or sets the current ODXF file path.
        /// </summary>
        /// <value>
        /// The current ODXF file path.
        /// </value>
        public string CurrentOdxfFilePath { get; internal set; }
        #endregion Properties

        #region Ctors

        #endregion Ctors

        #region Methods

        /// <summary>
        /// Builds an empty package for the given files; nothing is loaded until TryPrepare is
        /// called with the session and memory set.
        /// </summary>
        public GTIS5FlashPackageData(List<string> sorceFilePaths, string systemType, string calibrationFolderPath)
        {
            _targetPackageDirectory = string.Empty;
            _intelHexFilesByFilePath = new Dictionary<string, IntelHexFile>();
            _identDict = new Dictionary<string, string>();
            _listDataBlock = new List<DataBlock>();
            _targetPackageDirectory = calibrationFolderPath;
            _reflashType = systemType;
            // The read-only views wrap the private collections rather than copying them, so later
            // loads show through these properties without reassigning them.
            SourceFilePaths = new ReadOnlyCollection<string>(sorceFilePaths);
            Identifiers = new ReadOnlyDictionary<string, string>(_identDict);
            OrderedDataBlocks = new ReadOnlyCollection<DataBlock>(_listDataBlock);
            HexFiles = new ReadOnlyDictionary<string, IntelHexFile>(_intelHexFilesByFilePath);
        }

        /// <summary>
        /// Links each data block referenced by the session, in session order, to its loaded image.
        /// All or nothing: one unresolved reference leaves the list empty and returns false.
        /// </summary>
        private bool LoadDataBlockRefs()
        {
            bool status = false;
            _listDataBlock.Clear();
            if ((CurrentDownloadSession != null) && (CurrentEcuMemory != null) && (CurrentDownloadSession.DataBlockRefs != null)
                && (CurrentDownloadSession.DataBlockRefs.DataBlockRefsList != null))
            {
                for (int i = 0; i < CurrentDownloadSession.DataBlockRefs.DataBlockRefsList.Count; i++)
                {
                    string dataBlockId = CurrentDownloadSession.DataBlockRefs.DataBlockRefsList[i].IdRef;
                    // Matched by Id against the memory's block list; with duplicate Ids the first
                    // one wins.
                    DataBlock dataBlockMatch = CurrentEcuMemory.Mem?.DataBlocks?.DataBlocksList?.FirstOrDefault(o => o.Id == dataBlockId);
                    if ((dataBlockMatch != null) && (LoadMemory(dataBlockMatch)))
                    {
                        _listDataBlock.Add(dataBlockMatch);
                    }
                    else
                    {
                        // Cleared so a partly linked session is never exposed through
                        // OrderedDataBlocks.
                        _listDataBlock.Clear();
                        break;
                    }
                }

                // A session with no block references also fails here.
                status = (0 < _listDataBlock.Count);
                // The first block's image; the install state sets each block's image in turn.
                FlashFileData = _listDataBlock.FirstOrDefault()?.Flash;
            }

            return status;
        }

        /// <summary>
        /// Order matters: images must be loaded before blocks are linked, since LoadMemory looks
        /// them up by path. The &amp;&amp; chain stops at the first failing step.
        /// </summary>
        internal bool TryPrepare()
        {
            // An empty package directory fails at once because block paths are built from it.
            return (!string.IsNullOrEmpty(_targetPackageDirectory) && LoadFlashFile() && LoadIDs() && LoadDataBlockRefs());
        }
        /// <summary>
        ///     Loads the hex files from the source path list and constructs read only
        ///     dictionary. Also populates the Intel Hex File collection.
        /// </summary>
        /// <returns>True if successful; false otherwise.</returns>
        private bool LoadFlashFile()
        {
            bool status = false; ;
            _intelHexFilesByFilePath.Clear();
            if (SourceFilePaths != null)
            {
                FlashFileReaderProvider flashFileReaderProvider = new EltaNia.Services.ECUFlashServices.FlashFileReaders.AcceleraFlashFileReaderProvider();
                foreach (string filePath in SourceFilePaths)
                {
                    // Only files ending in .H3h, in any letter case, are read; other paths are
                    // skipped without error.
                    if (filePath.EndsWith(".H3h", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Missing files and repeated paths are skipped, so the first copy of a
                        // path is kept.
                        if ((File.Exists(filePath)) && (!_intelHexFilesByFilePath.ContainsKey(filePath)))
                        {
                            // A new reader is fetched per file from the reflash type; if it is not
                            // an IntelHexFile the file is skipped.
                            if (flashFileReaderProvider.GetFlashFileReader(_reflashType) is IntelHexFile intelHexFile)
                            {
                                intelHexFile.Load(filePath);
                                // An image with no segments is not stored and so cannot back a
                                // data block.
                                if (0 < (intelHexFile?.Segments?.Count() ?? 0))
                                {
                                    _intelHexFilesByFilePath.Add(filePath, intelHexFile);
                                }
                            }
                        }
                    }
                }

                // True if at least one image loaded, even when others in the list were skipped.
                status = (0 < _intelHexFilesByFilePath.Count);
            }

            return status;
        }

        /// <summary>
        /// Attaches to the block the image named by its flash data entry. False if the type is
        /// unset, no flash data exists, the entry has no file name, or that file was not loaded.
        /// </summary>
        private bool LoadMemory(DataBlock dataBlock)
        {
            bool status = false;
            if ((!string.IsNullOrEmpty(_reflashType)) && (dataBlock != null))
            {
                int flashDataCount = CurrentEcuMemory?.Mem?.FlashDatas?.FlashDataCollection?.Count ?? 0;
                if (0 < flashDataCount)
                {
                    FlashData flashData = CurrentEcuMemory.Mem.FlashDatas.FlashDataCollection.FirstOrDefault(o => o.Id == dataBlock.FlashDataRef.IdRef);

                    if ((flashData != null) && (!string.IsNullOrEmpty(flashData?.DataFile?.Value)))
                    {
                        // The key must equal the source path exactly, e.g. directory "C:\pkg" and
                        // file "a.H3h" give "C:\pkg\a.H3h"; the same file given by another path
                        // spelling is not found.
                        string blockKey = Path.Combine(_targetPackageDirectory, flashData.DataFile.Value);
                        if (_intelHexFilesByFilePath.TryGetValue(blockKey, out IntelHexFile flashFile))
                        {
                            dataBlock.Flash = flashFile;
                            status = true;
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Keeps only the first value of each expected identifier. Entries that are null, unnamed
        /// or have no value are skipped.
        /// </summary>
        private bool LoadIDs()
        {
            bool status = false;
            _identDict.Clear();
            if ((CurrentDownloadSession != null) && (CurrentDownloadSession.ExpectedIdents != null))
            {
                foreach (var identifer in CurrentDownloadSession.ExpectedIdents.ExpectedIdentsList)
                {
                    if ((identifer != null) && (!string.IsNullOrEmpty(identifer.ShortName)))
                    {
                        IdentValue identVal = identifer.IdentValues.IdentValuesList.FirstOrDefault();
                        if (identVal != null)
                        {
                            // A repeated ShortName makes Add throw rather than replace the earlier
                            // value.
                            _identDict.Add(identifer.ShortName, identVal.Value);
                        }
                    }
                }

                // True even when no identifier was added; only a missing session or ident list
                // fails.
                status = true;
            }

            return status;
        }
        #endregion Methods

        #region Data

        private string _reflashType;
        private string _targetPackageDirectory;
        private readonly Dictionary<string, IntelHexFile> _intelHexFilesByFilePath;
        private readonly Dictionary<string, string> _identDict;
        private readonly List<DataBlock> _listDataBlock;

        #endregion Data
    }
}
