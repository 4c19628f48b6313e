/*
 * Collects data records under one start address and keeps a running byte count, from which the
 * inclusive end address is derived; enumerating the segment returns the data bytes of all records
 * in insertion order. IntelHexFile opens one segment per extended linear address record with two
 * data bytes, or at the first data record, and appends each following data record through
 * AddRecord.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.Readers
{
    /// <summary>
    /// Thin wrapper class that handles any domain specific parsing required to process a contiguous section of an Intel Hex File (thus the name 'Segment').
    /// </summary>
    public class IntelHexSegment : IEnumerable<byte>
    {
        private readonly List<IntelHexRecord> mRecords;
        /// <summary>
        /// Sum of the data lengths of all added records; only AddRecord changes it.
        /// </summary>
        private long mSize;
        private long mStartAddress;
        private IEnumerable<IntelHexRecord> mRecordsView;

        public long Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSize; }
        }

        public long StartAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mStartAddress; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mStartAddress = value; }
        }

        /// <summary>
        /// Assumes the bytes are contiguous from StartAddress, ignoring each record's own address:
        /// start 0x1000 with size 0x20 gives 0x101F, and an empty segment gives StartAddress.
        /// </summary>
        public long EndAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                long result = StartAddress;
                if (0 < Size)
                {
                    result = StartAddress + Size - 1;
                }

                return result;
            }
        }

        public IEnumerable<IntelHexRecord> Records
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRecordsView; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRecordsView = value; }
        }

        /// <summary>
        /// Passes a null record, which AddRecord skips, so the segment starts empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntelHexSegment(long startAddress)
            :this(startAddress, null)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntelHexSegment(long startAddress, IntelHexRecord record)
        {
            mRecords = new List<IntelHexRecord>();
            Records = mRecords;

            StartAddress = startAddress;
            AddRecord(record);
        }

        /// <summary>
        /// Primarily for testing, Adds data record entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRecord(IntelHexRecord record)
        {
            bool result = false;

            // Null records and records with null data are skipped and leave Size unchanged.
            if (record != null && record.Data != null)
            {
                mRecords.Add(record);
                mSize += record.Data.Length;
            }

            return result;
        }

        /// <summary>
        /// Records of 2 and 3 bytes yield 5 bytes, with the first record's bytes coming first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<byte> GetEnumerator()
        {
            foreach (IntelHexRecord record in Records)
            {
                foreach (byte element in record)
                {
                    yield return element;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
