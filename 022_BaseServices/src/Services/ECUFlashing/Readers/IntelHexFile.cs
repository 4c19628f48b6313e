/*
 * Parses an Intel Hex text file line by line into records, groups the data records into segments,
 * and builds a memory map from data records that follow an extended linear address record. Load on
 * the FlashFile base calls the overridden OnLoad, which resets all state first, so one instance
 * can be reloaded. Lines that do not parse go to two overridable hooks: one per line while
 * reading, and one with all of them at the end. Memory is set only on a successful load that fed
 * the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using BaseServices.Services.ECUFlashing.MemoryModels;

namespace BaseServices.Services.ECUFlashing.Readers
{
    public class IntelHexFile : FlashFile
    {
        //Containers to record data in a manner that doesn't overwrite repeated values in Intel Hex records.
        private readonly List<IntelHexRecord> mRecords;
        /// <summary>
        /// Segments in the order they are closed: at each extended linear address record if the
        /// segment holds data, and the last active one at the end of reading even if it is empty.
        /// </summary>
        private readonly List<IntelHexSegment> mSegments;
        private IEnumerable<IntelHexRecord> mRecordsView;
        private IEnumerable<IntelHexSegment> mSegmentsView;
        private MemoryMap mMemory;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntelHexFile()
            : base()
        {
            mRecords = new List<IntelHexRecord>();
            mSegments = new List<IntelHexSegment>();

            //Expose in a way that the end-user of this class can't alter the members of the container.
            Records = mRecords;
            Segments = mSegments;
        }

        public IEnumerable<IntelHexRecord> Records
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRecordsView; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRecordsView = value; }
        }

        public IEnumerable<IntelHexSegment> Segments
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSegmentsView; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mSegmentsView = value; }
        }

        /// <summary>
        /// If present, holds the memory configuration for the file.
        /// </summary>
        public MemoryMap Memory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mMemory; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mMemory = value; }
        }

        /// <summary>
        /// Hook called once for each line that fails the pattern or a field parse, with its 1-based
        /// line number; the default ignores it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleUnprocessedLine(int lineNumber, string line)
        {

        }

        /// <summary>
        /// Hook called once after reading, with every unparsed line joined, each ending in a line
        /// break, or an empty string if all lines parsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleUnprocessedContent(string content)
        {

        }

        /// <summary>
        /// Unlike the base OnLoad, a missing file makes the FileStream constructor throw instead of
        /// returning ErrorWhileReading.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override FlashFileLoadResult OnLoad(string filePath)
        {
            mSegments.Clear();
            mRecords.Clear();
            Memory = null;

            FlashFileLoadResult loadResult;

            StringBuilder rawDataNotParsed = new StringBuilder();

            // Segment that data records are currently appended to; null until the first data
            // record or extended linear address record.
            IntelHexSegment activeDataSegment = null;
            bool readFinished = false;
            int lineNumber = 0;
            // Set only when a data record opens the first segment. Data in that segment stays out
            // of the memory map, while any segment opened by an extended linear address record
            // differs from it and is mapped.
            IntelHexSegment previousDataSegment = null;


            //There is an inherit issue with these files. The data records only contain the least significant 16-bits of the current address.
            // In order to set the most significant 16 bits, then extended linear address records have to be used to set the upper 16 bits of the current
            //address being written.
            //As such, we need a way to track these values.
            HashSet<long> foundAddresses = new HashSet<long>();
            // The two masks combine a segment base with a record's 16-bit address: the base keeps
            // its upper 16 bits and the record supplies the lower 16.
            long currentAddressMask = 0xFFFF0000;
            long linearAddressMask = 0xFFFF;
            Guid writeSessionId = Guid.Empty;
            MemoryMap mm = null;

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader readStream = new StreamReader(fileStream))
                {
                    string line = string.Empty;
                    // ReadLine runs before the readFinished check, so after the end-of-file record
                    // one more line is read and dropped, and any later lines are never read.
                    while ((line = readStream.ReadLine()) != null && !readFinished)
                    {
                        // The match is not anchored, so text before the colon is skipped, and the
                        // type must be two decimal digits. Data is greedy but gives back the final
                        // hex pair to checksum: ':0300100011223344' yields byteCount 03, addr
                        // 0010, type 00, data 112233 and checksum 44.
                        Match lineMatches = Regex.Match(line, @"\:(?<byteCount>[0-9a-fA-F]{2})(?<addr>[0-9a-fA-F]{4})(?<type>\d{2})((?<data>([0-9a-fA-F]{2})*)|$)(?<checksum>[0-9a-fA-F]{2})");
                        lineNumber++;
                        byte numDataBytes;
                        long addr;
                        int type;
                        IntelHexRecordType recordType;
                        byte checksum;

                        // A type number with no named enum member still passes Enum.TryParse and
                        // lands in the default case.
                        if (lineMatches != null && lineMatches.Success && byte.TryParse(lineMatches.Groups["byteCount"].Value, System.Globalization.NumberStyles.HexNumber, null, out numDataBytes) &&
                            long.TryParse(lineMatches.Groups["addr"].Value, System.Globalization.NumberStyles.HexNumber, null, out addr) &&
                            int.TryParse(lineMatches.Groups["type"].Value, System.Globalization.NumberStyles.HexNumber, null, out type) &&
                            byte.TryParse(lineMatches.Groups["checksum"].Value, System.Globalization.NumberStyles.HexNumber, null, out checksum) &&
                            Enum.TryParse<IntelHexRecordType>(type.ToString(), out recordType))
                        {
                            byte[] can = null;
                            if (lineMatches.Groups["data"].Success)
                            {
                                can = ConvertHexStringToByteArray(lineMatches.Groups["data"].Value);
                            }

                            IntelHexRecord ihexRecord = new IntelHexRecord(numDataBytes, addr, recordType, can, checksum);
                            mRecords.Add(ihexRecord);

                            switch (ihexRecord.Type)
                            {
                                case IntelHexRecordType.StartLinearAddress:

                                    break;
                                case IntelHexRecordType.Data:

                                    // With no extended linear address record seen yet, the first
                                    // data record opens a segment at its own 16-bit address.
                                    if (activeDataSegment == null)
                                    {
                                        activeDataSegment = new IntelHexSegment(ihexRecord.Address);
                                        previousDataSegment = activeDataSegment;
                                    }
                                    else if (previousDataSegment != activeDataSegment)
                                    {
                                        // The map is created lazily, with an alignment size equal
                                        // to the first mapped record's data length, for example 16
                                        // for records of 16 data bytes.
                                        if (mm == null)
                                        {
                                            mm = new MemoryMap((uint)ihexRecord.Data.Length);
                                            writeSessionId = mm.InitializeWriteSession();
                                        }

                                        // Each segment base gets one empty entry in the map the
                                        // first time a record of that segment is mapped;
                                        // foundAddresses keeps a repeated base from adding it
                                        // again.
                                        if (!foundAddresses.Contains(activeDataSegment.StartAddress))
                                        {
                                            foundAddresses.Add(activeDataSegment.StartAddress);
                                            mm.TryAddingMemoryAlignedData(writeSessionId,
                                                new MemoryMapAlignedEntry((ulong)activeDataSegment.StartAddress, mm.MemoryAlignmentSize)
                                                { Data = new byte[0] });
                                        }

                                        // The & operator binds tighter than |, so with base
                                        // 0x01F00000 and record address 0x1234 the mapped address
                                        // is 0x01F01234.
                                        long actualStartAddress = activeDataSegment.StartAddress & currentAddressMask | ihexRecord.Address & linearAddressMask;

                                        mm.TryAddingMemoryAlignedData(writeSessionId,
                                            new MemoryMapAlignedEntry((ulong)actualStartAddress, mm.MemoryAlignmentSize)
                                            { Data = ihexRecord.Data });
                                    }

                                    activeDataSegment.AddRecord(ihexRecord);
                                    break;
                                case IntelHexRecordType.EndOfFile:
                                    readFinished = true;
                                    break;
                                // Closes the current segment if it has data, then opens one whose
                                // base takes the two data bytes as address bits 31..24 and 23..16,
                                // ORed with the record's own address: data 01 F0 at address 0000
                                // gives 0x01F00000.
                                case IntelHexRecordType.ExtendedLinearAddress:
                                    if (activeDataSegment != null && 0 < activeDataSegment.Size)
                                    {
                                        mSegments.Add(activeDataSegment);
                                    }

                                    // A record without exactly two data bytes opens no segment, so
                                    // the previous active segment keeps receiving data records.
                                    if (ihexRecord.Data == null || 2 != ihexRecord.Data.Length)
                                    {
                                        //This is an error in the file. 
                                        break;
                                    }

                                    //Set the Most Significant bits of subsequent addresses for the data records.
                                    currentAddressMask = 0xFFFF0000;
                                    linearAddressMask = 0xFFFF;

                                    //The Least significant bits of address are set by the data segments. As such, we can throw them away safely, and just keep the base for the data segments.
                                    activeDataSegment = new IntelHexSegment(ihexRecord.Address | (uint)(ihexRecord.Data.ElementAt(0) << 24) | (uint)(ihexRecord.Data.ElementAt(1) << 16));
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            rawDataNotParsed.AppendLine(line);
                            HandleUnprocessedLine(lineNumber, line);
                        }
                    }
                }
            }

            HandleUnprocessedContent(rawDataNotParsed.ToString());

            // The last segment is added even when empty, unlike segments closed by extended linear
            // address records.
            if (activeDataSegment != null)
            {
                mSegments.Add(activeDataSegment);
            }

            // Having no segments means no data or extended linear address record parsed; that
            // takes precedence over a missing end-of-file record, which gives InvalidData.
            if (mSegments.Count == 0)
            {
                loadResult = FlashFileLoadResult.UnsupportedFileFormat;
            }
            else if (!readFinished)
            {
                loadResult = FlashFileLoadResult.InvalidData;
            }
            else
            {
                loadResult = FlashFileLoadResult.Success;

                // The map exists only if some data record was mapped; a successful load without
                // one leaves Memory null.
                if (mm != null)
                {
                    Guid nullGuid = Guid.Empty;
                    // Memory is set only after the write session is finalized, and only on a
                    // successful load. Otherwise it stays null.
                    if (!nullGuid.Equals(writeSessionId))
                    {
                        mm.FinalizeWrite(writeSessionId);
                        Memory = mm;
                    }
                }
            }

            return loadResult;
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, so 'A1FF' gives 0xA1, 0xFF; an odd length
        /// throws ArgumentException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] ConvertHexStringToByteArray(string hexString)
        {
            if ((hexString.Length % 2) != 0)
                throw new ArgumentException("hexToParse should have an even length", "hexString");

            byte[] parsedBytes = new byte[hexString.Length / 2];
            for (int index = 0; index < parsedBytes.Length; index++)
            {
                parsedBytes[index] = (byte)System.Convert.ToInt32(hexString.Substring(index * 2, 2), fromBase: 16);
            }
            return parsedBytes;
        }
    }
}
