using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.MemoryModels
{
    //  An object of a memory block contains a set of contiguous memory map data, i.e. a merged grouping of memory map aligned entries into a one large area.
    public class MemoryBlock : IEnumerable<byte>
    {
        //  ==================================
        //  C O N S T R U C T O R S
        //  ==================================
        //  -----------------------------------
        //  Constructor: memory alignment size
        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryBlock(uint alignmentSize)
        {
            // Entries are keyed by start address, so enumeration and Values.Last() always follow
            // ascending address order.
            mcmMemoryMapData = new SortedDictionary<ulong, MemoryMapAlignedEntry>();
            CanAddNewEntry = true;
            if (alignmentSize == 0)
            {
                // A zero size is rejected because a full entry is recognised by its byte count
                // equalling this size, and a zero size would make every empty entry count as full.
                throw new ArgumentException($"Invalid parameter : {nameof(alignmentSize)} ", $"{nameof(alignmentSize)}");
            }
            MemoryAlignmentSize = alignmentSize;
        }

        //  ==================================
        //  P U B L I C   M E T H O D S
        //  ==================================
        //  -----------------------------------
        //  <summary>
        //  Tries adding a memory map aligned entry at the end of the block, provided that it is contiguous with the block.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryAddingMemoryAlignedEntry(MemoryMapAlignedEntry entry)
        {
            bool blAdded = false;
            if (CanAddNewEntry)
            {
                // Entries built for a different alignment are refused outright, so one block never
                // mixes entry sizes.
                if (entry != null && MemoryAlignmentSize == entry.MemoryAlignmentSize)
                {
                    if (mcmMemoryMapData.Count == 0)
                    {
                        //  Add first entry
                        blAdded = this.blmAddEntry(entry);
                        // The first entry fixes StartAddress; later entries can only extend the
                        // block at its end.
                        mcmStartAddressEntry = entry;
                    }
                    else if (mmeEndAddressEntry.Address + mmeEndAddressEntry.AccessibleBytesCount == entry.Address)
                    {
                        blAdded = this.blmAddEntry(entry);
                    }
                }
            }
            return blAdded;
        }

        //  -----------------------------------
        //  <summary>
        //  Gets the part of this memory block that lies within a given address range.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetSubBlock(ulong startAddress, ulong endAddress, out MemoryBlock subBlock)
        {
            subBlock = null;
            bool blFound = false;

            //  Is this block entirely contains the sub-block ?
            if (startAddress <= StartAddress && endAddress >= EndAddress)
            {
                subBlock = this;
                blFound = true;
            }
            //  If this block starting address is entirely inside the range of the block, then we need to figure out wether 
            //  or a part of its content falls in the required range.
            else if (startAddress >= StartAddress && startAddress <= EndAddress)
            {
                // The sub-block uses the same alignment so that the copied or trimmed entries pass
                // the alignment check on adding.
                MemoryBlock mbSubBlock = new MemoryBlock(MemoryAlignmentSize);
                foreach (MemoryMapAlignedEntry mmaEntry in AlignedEntries)
                {
                    MemoryMapAlignedEntry mma = null;
                    // Entries that end before the requested start are skipped; an entry that only
                    // partly precedes startAddress is not trimmed at its front.
                    if (startAddress <= (mmaEntry.Address + mmaEntry.AccessibleBytesCount))
                    {
                        // Entries are visited in ascending address order, so once one starts past
                        // endAddress no later entry can fall in range.
                        if (endAddress < mmaEntry.Address)
                        {
                            break;
                        }
                        // Only entries that begin at or after startAddress are taken, so a
                        // sub-block always starts on an entry boundary.
                        if (startAddress <= mmaEntry.Address)
                        {
                            if ((mmaEntry.Address + mmaEntry.AccessibleBytesCount - 1) <= endAddress)
                            {
                                //  We need the entire entry data
                                mma = mmaEntry;
                            }
                            else
                            {
                                //  The required number of bytes does not span the entire entry data, create a new partial entry from the entry
                                byte[] data = mmaEntry.Data.Take((int)(endAddress - mmaEntry.Address + 1)).ToArray();
                                // A trimmed entry is shorter than the alignment size, so the
                                // sub-block stops taking entries after it.
                                mma = new MemoryMapAlignedEntry(mmaEntry.Address, MemoryAlignmentSize) { Data = data };
                            }
                            if (mma == null)
                            {
                                break;
                            }
                            else
                            {
                                // Adding fails once the sub-block is closed by a short entry or
                                // meets a gap, and the scan ends there.
                                if (!mbSubBlock.TryAddingMemoryAlignedEntry(mma))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                //  Any large block would have at least one memory aligned entry, check if this requires any data to be added to the new sub-block
                if (0 < mbSubBlock.Size)
                {
                    subBlock = mbSubBlock;
                    blFound = true;
                }
            }
            return blFound;
        }

        //  -----------------------------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool blmAddEntry(MemoryMapAlignedEntry e)
        {
            bool blAdded = false;
            if (e != null)
            {
                // Dictionary.Add throws on a duplicate address; contiguity checks normally keep
                // duplicates out.
                mcmMemoryMapData.Add(e.Address, e);
                blAdded = true;
                mmeEndAddressEntry = e;
                // Only a full-sized entry leaves the block open; a shorter one marks the real end
                // of contiguous data, so nothing may follow it.
                CanAddNewEntry = mmeEndAddressEntry.AccessibleBytesCount == MemoryAlignmentSize;
            }
            return blAdded;
        }

        //  -----------------------------------
        //  <summary>
        //  Removes the last entry starting at a given address from this memory block.
        //  This method is used when a not fully contigous memory block is being added, i.e. some leading contiguous blocks are OK, even if the rest of the data is not completely contigous.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryRemovingMemoryAlignedEntry(ulong address)
        {
            bool blFound = false;
            // Only the current last entry can be removed, which keeps the block contiguous; calls
            // must undo additions in reverse order.
            if (mmeEndAddressEntry != null && address == mmeEndAddressEntry.Address)
            {
                mcmMemoryMapData.Remove(address);
                if (0 < mcmMemoryMapData.Count)
                {
                    // CanAddNewEntry is not recomputed here, so it keeps the value set by the most
                    // recently added entry.
                    mmeEndAddressEntry = mcmMemoryMapData.Values.Last();
                }
                else
                {
                    mcmStartAddressEntry = null;
                    mmeEndAddressEntry = null;
                }
                blFound = true;
            }
            return blFound;
        }

        //  -----------------------------------
        //  <summary>
        //  Gets an enumerator of the entire grouped content of this memory block, i.e. all blocks from the data collection enumerated as a one large block subsequently.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<byte> GetEnumerator()
        {
            // Bytes come out in ascending address order with no padding, since the entries are
            // contiguous.
            foreach (MemoryMapAlignedEntry entry in mcmMemoryMapData.Values)
            {
                foreach (byte dataByte in entry.Data)
                {
                    yield return dataByte;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        //  ==================================
        //  P U B L I C   P R O P E R T I E S
        //  ==================================
        //  -----------------------------------
        //  <summary>
        //  Gets a flag indicating whether or not a new entry may be added to the block.
        //  </summary>
        public bool CanAddNewEntry { get; private set; }

        //  -----------------------------------
        //  <summary>
        //  Gets the non-zero mount of memory alignment size.
        //  </summary>
        public uint MemoryAlignmentSize { get; private set; }

        //  -----------------------------------
        //  <summary>
        //  Gets the aligned entries, i.e. the original memory map data entries.
        //  </summary>
        public IEnumerable<MemoryMapAlignedEntry> AlignedEntries => mcmMemoryMapData.Values;

        //  -----------------------------------
        //  <summary>
        //  Gets the starting address of the memory block
        //  </summary>
        public ulong StartAddress => mcmStartAddressEntry == null ? 0 : (ulong)mcmStartAddressEntry.Address;

        //  -----------------------------------
        //  <summary>
        //  Gets the ending address of the memory block
        //  </summary>
        public ulong EndAddress => mmeEndAddressEntry == null ? 0 : (ulong)(mmeEndAddressEntry.Address + mmeEndAddressEntry.AccessibleBytesCount - 1);

        //  -----------------------------------
        //  <summary>
        //  Gets the size of the memory block.
        //  </summary>
        public long Size => (mcmStartAddressEntry == null && mmeEndAddressEntry == null) ? 0 : (long)(EndAddress - StartAddress) + 1;

        //  ==================================
        //  P R I V A T E   F I E L D S
        //  ==================================
        //  -----------------------------------
        //  A mapping of memory map aligned entries objects by its starting address.
        //  -----------------------------------
        private readonly SortedDictionary<ulong, MemoryMapAlignedEntry> mcmMemoryMapData;

        //  -----------------------------------
        //  The first and the last entries of the block.
        //  -----------------------------------
        private MemoryMapAlignedEntry mcmStartAddressEntry;
        /// <summary>
        /// Both ends stay null while the block is empty, and StartAddress, EndAddress and Size then
        /// read as 0.
        /// </summary>
        private MemoryMapAlignedEntry mmeEndAddressEntry;

        //  -----------------------------------
    }
}
