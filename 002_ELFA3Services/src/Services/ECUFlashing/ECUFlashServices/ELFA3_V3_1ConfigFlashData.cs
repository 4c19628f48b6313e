namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    using ELFA3Services.Models;
    using BaseServices.Services.ECUFlashing.MemoryModels;
    using BaseServices.Services.ECUFlashing.Readers;
    using Common;
    using Common.Models;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// ELFA3 V3 Config Flash Data
    /// </summary>
    internal class ELFA3_V3_1ConfigFlashData 
    {
        private bool isCrcCheckRequired;
        private bool isFlashDriver;

        /// <summary>
        /// Configuration
        /// </summary>
        internal ConfigurationFile Configuration { get; private set; }

        /// <summary>
        /// Effective Flash Size
        /// </summary>
        internal ulong EffectiveFlashSize { get; private set; }

        /// <summary>
        /// Resize Required
        /// </summary>
        internal bool ResizeRequired { get; private set; }

        /// <summary>
        /// Applicable Blocks For Transfers
        /// </summary>
        internal IReadOnlyCollection<MemoryBlock> ApplicableBlocksForTransfer { get; private set; }

        /// <summary>
        /// Erase Start Address
        /// </summary>
        internal ulong EraseStartAddress { get; private set; }

        /// <summary>
        /// Erase Length
        /// </summary>
        internal ulong EraseLength { get; private set; }

        /// <summary>
        /// Program Start Address
        /// </summary>
        internal ulong ProgramStartAddress { get; private set; }

        /// <summary>
        /// Program Length
        /// </summary>
        internal ulong ProgramLength { get; private set; }

        /// <summary>
        /// Is Erase Applicable
        /// </summary>
        internal bool IsEraseApplicable { get; private set; }

        /// <summary>
        /// Is CRC Check Required
        /// </summary>
        internal bool IsCRCCheckRequired { get { return isCrcCheckRequired; } }

        /// <summary>
        /// Is Flash Driver
        /// </summary>
        internal bool IsFlashDriver { get { return isFlashDriver; } }

        /// <summary>
        /// Load Transfer Data
        /// </summary>
        /// <param name="configurationFile">Configuration File</param>
        /// <param name="intelHexFile">IntelHex File</param>
        internal bool Load(ConfigurationFile configurationFile, IntelHexFile intelHexFile)
        {
            // Both inputs are required. A null argument throws, while unusable content only
            // returns false.
            if (configurationFile == null)
            {
                throw new ArgumentNullException(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 99, 111, 110, 102, 105, 103, 117, 114, 97, 116,
                    105, 111, 110, 70, 105, 108, 101 }));
            }
            if (intelHexFile == null)
            {
                throw new ArgumentNullException(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 105, 110, 116, 101, 108, 72, 101, 120, 70, 105,
                    108, 101 }));
            }
            bool loadSuccessful = false;
                        // All four config values are parsed as hex without a prefix. Any parse
                        // failure, or an image with no contiguous blocks, returns false and leaves
                        // every property unset. The program range is inclusive: for example, start
                        // 0x8000 and length 0x400 request blocks from 0x8000 to 0x83FF. A length
                        // of 0 returns false.
                        if (intelHexFile.Memory != null && intelHexFile.Memory.ContiguousMemoryBlocks.Count > 0
                    && ulong.TryParse(configurationFile.EraseLength, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong eraseLength)
                    && ulong.TryParse(configurationFile.EraseStart, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong eraseStart)
                    && ulong.TryParse(configurationFile.ProgLength, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong flashLength)
                    && ulong.TryParse(configurationFile.ProgStart, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong flashStart)
                    && flashLength > 0
                    && intelHexFile.Memory.TryGetMemoryBlocksFromRange(flashStart, flashStart + flashLength - 1, out IReadOnlyCollection<MemoryBlock> memoryBlocks))
            {
                // The two flags are set only on the success path. A value that does not parse
                // leaves them as the parse call writes them.
                Conversions.TryParseToBoolean(configurationFile.CrcCheckRequired, out isCrcCheckRequired);
                Conversions.TryParseToBoolean(configurationFile.Flashdriver, out isFlashDriver);
                Configuration = configurationFile;
                EraseStartAddress = eraseStart;
                EraseLength = eraseLength;
                ProgramStartAddress = flashStart;
                ProgramLength = flashLength;
                // An erase length of 0 means no erase step is applicable, whatever the erase start
                // is.
                IsEraseApplicable = EraseLength > 0;
                ApplicableBlocksForTransfer = memoryBlocks;
                if (memoryBlocks != null)
                {
                    // EffectiveFlashSize is never reset, so calling Load twice on one instance
                    // adds the second image's size to the first.
                    foreach (MemoryBlock memoryBlock in memoryBlocks)
                    {
                        // The effective size adds up the block sizes only. Gaps between blocks in
                        // the program range are not counted.
                        EffectiveFlashSize += (ulong)memoryBlock.Size;
                    }
                    // Only for one configuration name is the data padded up to a minimum of 1024
                    // bytes. Callers check ResizeRequired to know the blocks hold less than
                    // EffectiveFlashSize.
                    if (Common.Models.Conversions.CreateStringFromBytes(new byte[] { 75, 80, 67, 45, 48, 50, 49, 65 }) == configurationFile.Name && 1024 > EffectiveFlashSize)
                    {
                        EffectiveFlashSize = 1024;
                        ResizeRequired = true;
                    }
                }
                loadSuccessful = true;
            }   
            return loadSuccessful;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ELFA3_V3_1ConfigFlashData()
        {
        }
    }
}
