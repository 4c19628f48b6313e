/*
 * Parses an Intel HEX text file into contiguous FlashFileBlock entries and an erase range.
 * LoadFile first lets the base check that the file exists. It then turns each non-empty line into
 * an IntelHexRecord and adds the bytes of data records to the current block, starting a new block
 * whenever a record's computed address does not follow on from the previous one. Extended address
 * records shift the addresses of later data records, and the end-of-file record closes the last
 * block and stops parsing.
 */
using System.Runtime.CompilerServices;
using System.IO;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders {
  internal class IntelHexFlashFileReader : FlashFileReader {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IntelHexFlashFileReader() {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
    }

    public override ulong EraseStart {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _eraseStart;
      }
    }
    public override ulong EraseSize {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _eraseSize;
      }
    }
    public override ulong TotalDataSize {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _totalDataSize;
      }
    }
    public override ulong IndexTableAddress {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _indexTableAddress;
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool LoadFile(string filePath, bool forceStart = false) {
      bool loaded = base.LoadFile(filePath, forceStart);
      if (loaded) {
        bool baseAddressChanged = false;
        bool endOfFile = false;
        bool isFirstDataRecord = true;
        ulong linearBase = 0;
        ulong expectedAddress = 0;
        ulong blockSize = 0;
        ulong segmentBase = 0;
        ulong recordAddress;
        FlashFileBlock block = new FlashFileBlock();
        // The whole file is read into memory at once; empty lines are skipped, and once the end
        // record is seen every later line is ignored.
        foreach (string line in File.ReadAllLines(filePath)) {
          if (line.Length > 0 && !endOfFile) {
            IntelHexRecord record = new IntelHexRecord(line);
            if (record.Valid) {
              if (record.Type == 4) {
                // Type 4 gives the upper 16 bits of a linear address: bytes 0x08 0x00 give 0x0800,
                // which the shift below turns into 0x08000000.
                linearBase = ((ulong)(record.Data[0] << 8)) + record.Data[1];
                baseAddressChanged = true;
              } else if (record.Type == 2) {
                // Type 2 gives a segment base that is multiplied by 16 below: bytes 0x12 0x00 add
                // 0x12000 to later addresses. Each base stays in effect until another record of
                // the same type replaces it.
                segmentBase = ((ulong)(record.Data[0] << 8)) + record.Data[1];
                baseAddressChanged = true;
              } else if (record.Type == 0) {
                // Example: linearBase 0x0800, segmentBase 0 and record address 0x0010 give
                // 0x08000010.
                recordAddress = record.Address + (linearBase << 16) + segmentBase * 16;
                if (isFirstDataRecord) {
                  block.Start = recordAddress;
                  // The first data record fixes the erase start; later blocks at lower addresses
                  // do not move it.
                  _eraseStart = recordAddress;
                  isFirstDataRecord = false;
                }
                // A gap or overlap starts a new block, and with forceStart an extended address
                // record also does, even when addresses continue. Because expectedAddress starts
                // at 0, the first record usually comes here too, but with blockSize 0 only its
                // start is set.
                if (recordAddress != expectedAddress || forceStart & baseAddressChanged) {
                  if (blockSize > 0) {
                    block.Size = blockSize;
                    _totalDataSize += blockSize;
                    BlockData.Add(block);
                    // The erase size runs from EraseStart to the end of the block just closed,
                    // gaps included: blocks of 0x200 bytes at 0x1000 and 0x100 bytes at 0x1400
                    // give 0x1500 - 0x1000 = 0x500.
                    _eraseSize = block.Start;
                    _eraseSize += blockSize;
                    _eraseSize -= EraseStart;
                    block = new FlashFileBlock();
                    blockSize = 0;
                  }
                  block.Start = recordAddress;
                }
                baseAddressChanged = false;
                for (int i = 0; i < record.DataCount; i++) {
                  block.Data.Add(record.Data[i]);
                }
                // This is the address just past this record; a next record at exactly this address
                // extends the same block.
                expectedAddress = recordAddress + ((ulong)record.DataCount);
                blockSize += ((ulong)record.DataCount);
              } else if (record.Type == 1 && blockSize > 0) {
                block.Size = blockSize;
                _totalDataSize += blockSize;
                BlockData.Add(block);
                _eraseSize = block.Start;
                _eraseSize += blockSize;
                _eraseSize -= EraseStart;
                endOfFile = true;
              }
            } else {
              // A line that does not start with ':' fails the whole load, but blocks closed before
              // it stay in BlockData and the totals keep their values.
              loaded = false;
              break;
            }
          }
        }
        // A file without an end record still has its last open block closed and counted here.
        if (blockSize > 0 && !endOfFile) {
          block.Size = blockSize;
          _totalDataSize += blockSize;
          BlockData.Add(block);
          _eraseSize = block.Start;
          _eraseSize += blockSize;
          _eraseSize -= EraseStart;
        }
      }
      return loaded;
    }
  }
}
