/*
 * Holds one parsed Intel Hex line: byte count, address field, record type, checksum and data
 * bytes, all stored as passed to the constructor and read-only from outside. Enumerating a record
 * yields its data bytes in order, which lets IntelHexSegment flatten its records into one byte
 * stream.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.Readers
{
    /// <summary>
    /// Holds all information contained withing a single data record of an intel hex file.
    /// </summary>
    public class IntelHexRecord : IEnumerable<byte>
    {
        private byte mByteCount;
        private long mAddress;
        private IntelHexRecordType mType;
        private byte[] mData;
        private byte mChecksum;

        public byte ByteCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mByteCount; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mByteCount = value; }
        }

        /// <summary>
        /// The address exactly as written in the line; for mapped data records, IntelHexFile takes
        /// the upper 16 bits from the segment base instead.
        /// </summary>
        public long Address
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAddress; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mAddress = value; }
        }

        public IntelHexRecordType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mType = value; }
        }

        public byte[] Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mData = value; }
        }

        public byte Checksum
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mChecksum; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mChecksum = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntelHexRecord(byte byteCount, long address, IntelHexRecordType type, byte[] data, byte checksum)
        {
            ByteCount = byteCount;
            Address = address;
            Type = type;
            // Null data is replaced by an empty array, so Data is never null and enumeration
            // yields nothing instead of throwing.
            Data = data ?? new byte[0];
            Checksum = checksum;
        }

        /// <summary>
        /// Yields Data in index order, reading the array only when enumeration runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<byte> GetEnumerator()
        {
            foreach (var ele in Data)
            {
                yield return ele;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
