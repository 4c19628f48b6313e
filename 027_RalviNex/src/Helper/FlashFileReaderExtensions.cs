// What TELMERIODataService.TransferSegments reads of a flash file beside IFlashFileReader: its format,
// and for EXO files the bootloader identifier with its feature segments.
using System;
using System.Collections.Generic;
using System.IO;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;

namespace RalviNex.Services
{
    internal enum FileFormat { BIN, EXO }

    internal class FlashFileFeatureSegment
    {
        public int ModuleId { get; set; }
        public ushort FeatureId { get; set; }
    }

    internal class FlashFileBootLoaderIdentifier
    {
        public int ModuleId { get; set; }
        public byte[] DownLoadData { get; set; }
        public int ErrorCode { get; set; }
        public List<FlashFileFeatureSegment> FeatureSegments { get; } = new List<FlashFileFeatureSegment>();
    }

    internal static class FlashFileReaderExtensions
    {
        extension(IFlashFileReader reader)
        {
            /// <summary>EXO for a file named *.exo, else a plain image.</summary>
            public FileFormat FileFormat => string.Equals(Path.GetExtension(reader.FlashFileFullPath ?? string.Empty), ".exo", StringComparison.OrdinalIgnoreCase) ? FileFormat.EXO : FileFormat.BIN;

            /// <summary>
            /// The bootloader identifier of an EXO file. No reader of the program parses EXO files, so
            /// there is none: TransferSegments then reports that no bootloader was found.
            /// </summary>
            public FlashFileBootLoaderIdentifier GetBootLoaderIdentifier() => null;
        }
    }
}
