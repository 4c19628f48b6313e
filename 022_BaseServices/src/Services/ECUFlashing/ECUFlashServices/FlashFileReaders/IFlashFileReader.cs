using System.Collections.Generic;
using System.Linq;

namespace BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders
{
    /// <summary>
    /// Reads a flash file into erase range, size and blocks.
    /// </summary>
    public interface IFlashFileReader
    {

        /// <summary>
        /// Path to the flash file on disk
        /// </summary>
        string FlashFileFullPath { get; }

        /// <summary>
        /// EraseStart and EraseSize give the region erased before writing.
        /// </summary>
        ulong EraseStart { get; }
        /// <summary>
        /// Size of the region to erase.
        /// </summary>
        ulong EraseSize { get; }
        /// <summary>
        /// Total bytes of data in the file.
        /// </summary>
        ulong TotalDataSize { get; }
        /// <summary>
        /// Address of the index table.
        /// </summary>
        ulong IndexTableAddress { get; }
        /// <summary>
        /// Data blocks read from the file.
        /// </summary>
        List<FlashFileBlock> BlockData { get; }

        /// <summary>
        /// This method loads a flash file from the input filepath 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="forceStart"></param>
        /// <returns></returns>
        bool LoadFile(string filePath, bool forceStart = false);

    }
}
