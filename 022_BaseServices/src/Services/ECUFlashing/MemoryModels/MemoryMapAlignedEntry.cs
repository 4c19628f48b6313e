using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.MemoryModels
{
    //  An entity representing a memory aligned block content, i.e. the original starting address and length of the block.
    //  Some tools, like may dismantle the memory into pieces, groups and seperate addresses, these entities may after be reconstructed into one large memory block.
    //  Only instances of these entities may be merge into a larger contiguous memory block.
    public sealed class MemoryMapAlignedEntry : IEnumerable<byte>
    {
        //  ==================================
        //  C O N S T R U C T O R S
        //  ==================================
        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryMapAlignedEntry(ulong address, uint memoryAlignmentBytesCount)
        {
            // A new entry starts empty; AccessibleBytesCount stays 0 until Data is assigned.
            qmmData = new byte[0];
            //  save for comparision in later time
            Address = address;
            MemoryAlignmentSize = memoryAlignmentBytesCount;
        }

        //  ==================================
        //  P U B L I C   M E T H O D S
        //  ==================================
        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(Object obj)
        {
            MemoryMapAlignedEntry mre = obj as MemoryMapAlignedEntry;
            if (mre != null)
            {
                // Two entries count as equal when they share an address, whatever their data or
                // size.
                return mre.Address.Equals(this.Address);
            }
            else
            {
                return false;
            }
        }

        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode() => Address.GetHashCode();

        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<byte> GetEnumerator() => Data.AsEnumerable().GetEnumerator();

        //  -----------------------------------
        //      <summary>
        //  Gets an enumerator over the collection of bytes that hold the data of this entity.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator() => Data.AsEnumerable().GetEnumerator();

        //  ==================================
        //  P U B L I C   P R O P E R T I E S
        //  ==================================
        //  -----------------------------------
        //  <summary>
        //  Gets the memory address (absolute) where this entry's memory block begins. There is no zero index taken into account, meaning that addressing is physical.
        //  </summary>
        public ulong Address { get; private set; }

        //  -----------------------------------
        //  <summary>
        //  Gets the data that are represented by this entry. The count of memory accessible bytes may be alis obtained from the count of this collection of instances of the byte type.
        //  </summary>
        public byte[] Data
        {
            get => qmmData;
            internal set
            {
                if (value != null)
                {
                    // Data may be shorter than the alignment size but never longer; a shorter
                    // length marks a partial entry.
                    if (value.Length <= MemoryAlignmentSize)
                    {
                        qmmData = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("aby", $"The provided accessible bytes size is out of memory bounds i.e. input is larger than {MemoryAlignmentSize} bytes");
                    }
                }
                else
                {
                    // A null value is stored as an empty array, so Data itself is never null.
                    qmmData = new byte[0];
                }
                // The count is taken again on every assignment, so it always matches the current
                // array length.
                AccessibleBytesCount = Convert.ToUInt32(qmmData.Length);
            }
        }

        //  -----------------------------------
        //  <summary>
        //  Gets the maligned number of bytes that are actually accessible, i.e. may contain user data.
        //  </summary>
        public uint AccessibleBytesCount { get; private set; }

        //  -----------------------------------
        public uint MemoryAlignmentSize { get; private set; }

        //  ==================================
        //  P R I V A T E   F I E L D S
        //  ==================================
        //  -----------------------------------
        private byte[] qmmData;

        //  -----------------------------------
    }
}
