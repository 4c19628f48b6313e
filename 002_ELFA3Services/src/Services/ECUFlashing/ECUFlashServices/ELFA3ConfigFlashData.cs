using System;
using System.Collections.Generic;
using System.Globalization;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.MemoryModels;
using BaseServices.Services.ECUFlashing.Readers;
using Common;
using Common.Models;
using ELFA3Services.Models;
using MetadataServices.Metadata;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// File to be exposed for Configuration.
    /// </summary>
    internal class ELFA3ConfigFlashData
    {
        private bool _isCRCCheckRequired;
        private bool _isFlashDriver;

        #region Properties
        /// <summary>
        /// Gets the <see cref="ConfigurationFile"/>.
        /// </summary>
        internal ConfigurationFile Configuration { get; private set; }

        /// <summary>
        /// Gets the flash size.
        /// If resize required is true, this flash size is modified as per requirement else defined at configuration level.
        /// </summary>
        internal ulong EffectiveFlashSize { get; private set; }

        /// <summary>
        /// Gets a value indicating whether resize required.
        /// </summary>
        internal bool ResizeRequired { get; private set; }

        /// <summary>
        /// Gets the programmable memory blocks for transfer.
        /// </summary>
        internal IReadOnlyCollection<MemoryBlock> ApplicableBlocksForTransfer { get; private set; }

        /// <summary>
        /// Gets the erase start address.
        /// </summary>
        internal ulong EraseStartAddress { get; private set; }

        /// <summary>
        /// Gets the erase length.
        /// </summary>
        internal ulong EraseLength { get; private set; }

        /// <summary>
        /// Gets the program start address.
        /// </summary>
        internal ulong ProgramStartAddress { get; private set; }

        /// <summary>
        /// Gets the program length.
        /// </summary>
        internal ulong ProgramLength { get; private set; }

        /// <summary>
        /// Gets a value indicating whether is erase applicable.
        /// </summary>
        internal bool IsEraseApplicable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether crc check required.
        /// </summary>
        internal bool IsCRCCheckRequired => _isCRCCheckRequired;

        /// <summary>
        /// Gets a value indicating whether is flash driver.
        /// </summary>
        internal bool IsFlashDriver => _isFlashDriver;
        #endregion

        #region Methods
        /// <summary>
        /// Load the data from configuration file and hex file
        /// </summary>
        /// <param name="configurationFile">The configuration file.</param>
        /// <param name="intelHexFile">The intel hex file.</param>
        /// <returns>
        /// returns true if the data loaded successfully
        /// </returns>
        /// <exception cref="System.ArgumentNullException">The configuration file should not be null or the intel hex file should not be null</exception>
        internal bool Load(ConfigurationFile configurationFile, IntelHexFile intelHexFile)
        {
            if (configurationFile == null)
            {
                // The text is passed as the parameter name, not as the message.
                throw new ArgumentNullException("The configuration file should not be null.");
            }

            if (intelHexFile == null)
            {
                throw new ArgumentNullException("The intel hex file should not be null.");
            }

            var loaded = false;
            // Every value must parse as hexadecimal, for example "8000" is 32768, or Load returns
            // false and leaves all properties unchanged. A program length of 0 returns false.
            if (intelHexFile.Memory != null
                && 0 < intelHexFile.Memory.ContiguousMemoryBlocks.Count
                && ulong.TryParse(configurationFile.EraseLength, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var eraseLength)
                && ulong.TryParse(configurationFile.EraseStart, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var eraseStart)
                && ulong.TryParse(configurationFile.ProgLength, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var programLength)
                && ulong.TryParse(configurationFile.ProgStart, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var programStart)
                && 0 < programLength
                && intelHexFile.Memory.TryGetMemoryBlocksFromRange(programStart, programStart + programLength - 1, out var applicableBlocksForTransfer))
            {
                // Unparsable flag text leaves the field at its previous value, false on first
                // load.
                if (Conversions.TryParseToBoolean(configurationFile.CrcCheckRequired, out bool crcCheckRequired)) this._isCRCCheckRequired = crcCheckRequired;
                if (Conversions.TryParseToBoolean(configurationFile.Flashdriver, out bool flashDriver)) this._isFlashDriver = flashDriver;

                this.Configuration = configurationFile;
                this.EraseStartAddress = eraseStart;
                this.EraseLength = eraseLength;
                this.ProgramStartAddress = programStart;
                this.ProgramLength = programLength;
                // An erase length of zero means the erase step is skipped.
                this.IsEraseApplicable = this.EraseLength > 0;
                this.ApplicableBlocksForTransfer = applicableBlocksForTransfer;

                if (applicableBlocksForTransfer != null)
                {
                    foreach (var memoryBlock in applicableBlocksForTransfer)
                    {
                        // EffectiveFlashSize is never reset, so calling Load again adds to the
                        // earlier total.
                        this.EffectiveFlashSize += (ulong)memoryBlock.Size;
                    }

                    // An ELF application smaller than 1K (1024) is resized to 1K.
                    if (InternalLiterals.DmfCommandTypeElfApplication == configurationFile.Name && 1024UL > this.EffectiveFlashSize)
                    {
                        this.EffectiveFlashSize = 1024UL;
                        this.ResizeRequired = true;
                    }
                }

                loaded = true;
            }

            return loaded;
        }
        #endregion
    }
}
