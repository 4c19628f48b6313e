using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.MemoryModels
{
    //  Represents the map (groups) of contiguous ECU memory addresses ready to be than transmitted over by means of the 
    //  Request Download service.
    public class MemoryMap
    {
        //  ==================================
        //  C O N S T R U C T O R S
        //  ==================================
        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryMap(uint alignmentSizeInBytes)
        {
            // Guid.Empty marks that no write session is open.
            guiSessionId = Guid.Empty;
            mcmMemoryMapData = new SortedDictionary<ulong, MemoryMapAlignedEntry>();
            dicDataBlocksMemory = new SortedDictionary<ulong, MemoryBlock>();
            MemoryAlignmentSize = alignmentSizeInBytes;
            // Callers get a live read-only view, so blocks merged by later finalization show up
            // without a new lookup.
            ContiguousMemoryBlocks = new ReadOnlyDictionary<ulong, MemoryBlock>(dicDataBlocksMemory);
        }
        
        //  ==================================
        //  P U B L I C   M E T H O D S
        //  ==================================
        //  -----------------------------------
        //  <summary>
        //  Initializes a write session.
        //  At each starting of a write session a new sesion id is created, 
        //  therefore a call to this function must always contain the last received session id.
        //  By this way internal write data state is granted for every new session.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Guid InitializeWriteSession()
        {
            // Only one session may be open at a time; this map has no step that closes one.
            Guid guidNullId = Guid.Empty;

            //  Has memory write for another session already started ?
            if (!guidNullId.Equals(guiSessionId))
            {
                throw new InvalidOperationException("Cannot initialize a new session because an active session is already running");
            }
            //  Initialize a new write session
            guiSessionId = Guid.NewGuid();
            return guiSessionId;
        }

        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetMemoryBlocksFromRange(ulong startAddress, ulong endAddress, out IReadOnlyCollection<MemoryBlock> memoryBlocks)
        {
            // The result is always a new list, so the out value is never null, even when nothing
            // matches.
            memoryBlocks = new List<MemoryBlock>();

            if (ContiguousMemoryBlocks != null && 0 < ContiguousMemoryBlocks.Count)
            {
                if (memoryBlocks is ICollection<MemoryBlock> colMemoryBlocks)
                {
                    ulong ulStartAddr = startAddress;
                    bool blStartFound = false;
                    foreach (MemoryBlock mbBlock in ContiguousMemoryBlocks.Values)
                    {
                        // Blocks that end before the current start address are skipped; after the
                        // first hit the start moves to each later block's own start.
                        if (ulStartAddr <= mbBlock.EndAddress)
                        {
                            //  Start address has been located already
                            if (blStartFound)
                            {
                                //  Start address has been located in a block
                                ulStartAddr = mbBlock.StartAddress;
                                // Blocks are sorted by start address, so a block starting past
                                // endAddress means no later block can overlap the range.
                                if (ulStartAddr > endAddress)
                                {
                                    //  Already passed the end address, break;
                                    break;
                                }
                            }
                            MemoryBlock mbBlockPart;
                            if (mbBlock.TryGetSubBlock(ulStartAddr, endAddress, out mbBlockPart))
                            {
                                blStartFound = true;
                                colMemoryBlocks.Add(mbBlockPart);
                                // Once a part reaches endAddress the range is covered and the
                                // remaining blocks are not examined.
                                if (mbBlockPart.EndAddress >= endAddress)
                                {
                                    //  Have reached the end address
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return 0 < memoryBlocks.Count;
        }

        //  -----------------------------------
        //  <summary>
        //  Writes data into the memory map beginning at the given address.
        //  The data are split into memory aligned entries; bytes already present in an existing entry before the
        //  start offset are kept, the later written bytes replace the earlier ones.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryWritingData(Guid sessionId, ulong address, IEnumerable<byte> data)
        {
            bool blSuccess = false;
            // Writes are refused while finalization is in progress, so the entry set cannot change
            // while blocks are being built.
            if (blBeingFinalized)
            {
                throw new InvalidOperationException("Foreign thread attempted to write memory data to a being finalized map");
            }

            Guid guidNullId = Guid.Empty;
            //  Has memory write session been started ?

            if (guidNullId.Equals(guiSessionId))
            {
                throw new InvalidOperationException("Memory map has not been properly initialized, need to invoke start first");
            }
            //  Can this caller continue ?
            if (guiSessionId != sessionId)
            {
                throw new InvalidOperationException("Memory map input data, the session identifier is invalid");
            }
            int iDataIndex = 0;
            // The address is split into its aligned entry start and an offset, e.g. 0x1005 with
            // size 16 gives entry 0x1000 and offset 5.
            ulong ulOffset = (address % MemoryAlignmentSize);
            ulong ulAddressIndex = address - ulOffset;
            // An empty write still records an empty entry at the aligned address when none exists
            // there; finalization skips entries without bytes.
            if (0 == data.Count())
            {
                //  Partition for 0 entries
                if (!mcmMemoryMapData.TryGetValue(ulAddressIndex, out MemoryMapAlignedEntry entry))
                {
                    MemoryMapAlignedEntry mmeEntry = new MemoryMapAlignedEntry(ulAddressIndex, MemoryAlignmentSize);
                    mmeEntry.Data = new byte[0];
                    blSuccess = this.TryAddingMemoryAlignedData(sessionId, mmeEntry);
                }
            }
            else
            {
                // The data is counted and indexed through ElementAt on every pass, so a lazily
                // built sequence is read again each time.
                while (iDataIndex < data.Count())
                {
                    //  Create a new entry from the data
                    byte[] bytData = new byte[MemoryAlignmentSize];
                    int i = 0;
                    if (mcmMemoryMapData.TryGetValue(ulAddressIndex, out MemoryMapAlignedEntry entry) && null != entry)
                    {
                        //  Handle previously read bytes
                        for (i = 0; i < Convert.ToInt32(ulOffset) && (ulong)i < entry.AccessibleBytesCount; ++i)
                        {
                            bytData[i] = entry.Data[i];
                        }
                    }
                    //  Fix the buffer with new bytes
                    for (i = Convert.ToInt32(ulOffset); i < MemoryAlignmentSize && iDataIndex < data.Count(); ++i)
                    {
                        bytData[i] = data.ElementAt(iDataIndex++);
                    }
                    if (entry != null)
                    {
                        // Replacing the data of the stored entry lets the newer write win over
                        // earlier bytes at the same address.
                        entry.Data = bytData;
                    }
                    else
                    {
                        //  This way we achieve a "last in wins" behabior, meaning that later we may intentionally restructure
                        //  the memory map, cutting or extending contiguous blocks.
                        TryAddingMemoryAlignedData(sessionId, new MemoryMapAlignedEntry(ulAddressIndex, MemoryAlignmentSize) { Data = bytData });
                    }
                    ulAddressIndex += MemoryAlignmentSize;
                    ulOffset = 0;
                    this.IsInDirtyState = true;
                }
                blSuccess = true;
            }
            // The return value is true for non-empty data once every entry was written.
            return blSuccess;
        }

        //  -----------------------------------
        //  <summary>
        //  Requests the memory map to add a memory aligned entry to itself.
        //  </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryAddingMemoryAlignedData(Guid sessionId, MemoryMapAlignedEntry entry)
        {
            bool blAdded = false;
            if (blBeingFinalized)
            {
                throw new InvalidOperationException("Foreign thread attempted to write memory data to a being finalized map");
            }
            Guid guidNullId = Guid.Empty;

            //  Has memory write session been started ?
            if (guidNullId.Equals(guiSessionId))
            {
                throw new InvalidOperationException("Memory map has not been properly initialized, need to invoke start first");
            }

            //  Can this caller continue ?
            if (guiSessionId != sessionId)
            {
                throw new InvalidOperationException("Memory map input data, the session identifier is invalid");
            }

            // Entries that are null, misaligned or built for another size are ignored silently and
            // the map is not marked dirty.
            if (null != entry && 0 == entry.Address % (MemoryAlignmentSize) && entry.MemoryAlignmentSize == MemoryAlignmentSize)
            {
                //  We must make sure that we re-write the entry's data, if it already exists
                if(mcmMemoryMapData.TryGetValue(entry.Address, out MemoryMapAlignedEntry memoryMapAlignedEntry))
                {
                    // An existing entry keeps its object and only takes the new data, so
                    // references already held by blocks see the change.
                    memoryMapAlignedEntry.Data = entry.Data;
                }
                else
                {
                    mcmMemoryMapData.Add(entry.Address, entry);
                }
                this.IsInDirtyState = true;
                blAdded = true;
            }
            // This method returns true when the entry was stored or updated.
            return blAdded;
        }

        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FinalizeWrite(Guid sessionId)
        {
            bool blCommited = false;
            Guid guidNullId = Guid.Empty;
            //  Has memory write session been started ?
            if (guidNullId.Equals(guiSessionId))
            {
                throw new InvalidOperationException("Memory map has not been properly initialized, need to invoke start first");
            }
            //  Can this caller continue ?
            if (guiSessionId != sessionId)
            {
                // A session id that does not match is rejected before any finalization work
                // starts.
                throw new InvalidOperationException("Another session is already running finalization");
            }

            // A map with no writes since the last finalization is not rebuilt, and the call
            // returns false.
            if (IsInDirtyState && !blBeingFinalized)
            {
                // The flag blocks writes for the whole merge, and it is cleared only if the merge
                // completes without an exception.
                blBeingFinalized = true;
                //  Finalize the memory map
                this.mthFinalizeWriting();
                // The session id is not cleared here, so the same session can keep writing and
                // finalize again.
                this.IsInDirtyState = false;
                blBeingFinalized = false;
                blCommited = true;
            }
            return blCommited;
        }

        //  -----------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void mthFinalizeWriting()
        {
            dicDataBlocksMemory.Clear();
            // Entries are handled in ascending address order, so each one can only extend an
            // existing block at its end.
            foreach (MemoryMapAlignedEntry mmaEntry in mcmMemoryMapData.Values)
            {
                if (mmaEntry != null && 0 < mmaEntry.AccessibleBytesCount)
                {
                    // When no existing block can take the entry, it starts a new block keyed by
                    // its own address.
                    if(!this.asgbmTryAddingEntryToContiguousBlock(mmaEntry))
                    {
                        MemoryBlock mbTemp = new MemoryBlock(MemoryAlignmentSize);
                        if (mbTemp.TryAddingMemoryAlignedEntry(mmaEntry))
                        {
                            dicDataBlocksMemory.Add(mbTemp.StartAddress, mbTemp);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool asgbmTryAddingEntryToContiguousBlock(MemoryMapAlignedEntry e)
        {
            // The first block that accepts the entry takes it, and then the block that follows it
            // is checked for merging.
            bool blAdded = false;

            //  locate the block matching this entry else create a new one
            int iBlockFoundAtIdx = -1;
            MemoryBlock mbContiguos = null;
            Stack<ulong> stkRemoveMemoryAlignedBlocks = new Stack<ulong>();

            for (int i = 0; i < dicDataBlocksMemory.Count; ++i)
            {
                MemoryBlock mb = dicDataBlocksMemory.Values.ElementAt(i);
                if (mb.TryAddingMemoryAlignedEntry(e))
                {
                    mbContiguos = mb;
                    iBlockFoundAtIdx = i;
                    blAdded = true;
                    break;
                }
            }
            
            // There is only something to merge when the extended block is not the last one.
            if (-1 < iBlockFoundAtIdx && iBlockFoundAtIdx < (dicDataBlocksMemory.Count - 1))
            {
                //  Are the next from this (contiguos block # i) one contiguous with this one ?
                MemoryBlock mbNextBlock = dicDataBlocksMemory.Values.ElementAt(1 + iBlockFoundAtIdx);
                if (mbNextBlock.AlignedEntries != null)
                {
                    //  get the first address of the next block and test that the addresses in contiguous
                    ulong nStartAddr = mbNextBlock.StartAddress;
                    // Merging happens only when the next block begins right after the extended
                    // block's new end byte.
                    if (nStartAddr == mbContiguos?.EndAddress + 1)
                    {
                        //  Add all next block's address into the block that holds this entry
                        bool blAllAdded = true;
                        for (int i = 0; i < mbNextBlock.AlignedEntries.Count(); ++i)
                        {
                            MemoryMapAlignedEntry mme = mbNextBlock.AlignedEntries.ElementAt(i);
                            // The extended block may close partway through, for example after a
                            // short entry, and then the merge is undone.
                            if (mbContiguos.TryAddingMemoryAlignedEntry(mme))
                            {
                                //  Mark successfully added entries
                                stkRemoveMemoryAlignedBlocks.Push(mme.Address);
                            }
                            else
                            {
                                //  One or more aligned entries are missing from the memory block
                                blAllAdded = false;
                                break;
                            }
                        }
                        if (blAllAdded)
                        {
                            //  We can safely remove the block since all required blocks were added into this block
                            dicDataBlocksMemory.Remove(mbNextBlock.StartAddress);
                        }
                        else
                        {
                            //  Aligned entry block is missing in the memory block, rollback the entire transaction.
                            while (0 < stkRemoveMemoryAlignedBlocks.Count)
                            {
                                // Entries are popped in reverse order of addition, which is the
                                // only order in which the block accepts removals.
                                mbContiguos.TryRemovingMemoryAlignedEntry(stkRemoveMemoryAlignedBlocks.Pop());
                            }
                        }
                    }
                }
            }
            return blAdded;
        }

        //  ==================================
        //  P U B L I C   P R O P E R T I E S
        //  ==================================
        //  -----------------------------------
        //  <summary>
        //  Gets the memory alignment size.
        //  </summary>
        public uint MemoryAlignmentSize { get; private set; }

        //  -----------------------------------
        public bool IsInDirtyState { get; private set; } = false;

        //  --------------------------------------
        public IReadOnlyDictionary<ulong, MemoryBlock> ContiguousMemoryBlocks { get; private set; }

        //  ==================================
        //  P R I V A T E   P R O P E R T I E S
        //  ==================================
        //  -----------------------------------
        //  Backing fields
        //  -----------------------------------
        private readonly SortedDictionary<ulong, MemoryMapAlignedEntry> mcmMemoryMapData;
        /// <summary>
        /// Blocks are keyed by start address, which is the order that range lookups depend on.
        /// </summary>
        private readonly SortedDictionary<ulong, MemoryBlock> dicDataBlocksMemory;


        //  -----------------------------------
        //  ==================================
        //  P R I V A T E   F I E L D S
        //  ==================================
        //  -----------------------------------
        private Guid guiSessionId;
        /// <summary>
        /// Stays true only while mthFinalizeWriting is running.
        /// </summary>
        bool blBeingFinalized = false;

        //  -----------------------------------
    }
}
