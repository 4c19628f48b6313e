/*
 * One contiguous run of bytes read from a flash file, with its start address, its size and the
 * bytes themselves. The constructor gives each block its own empty list, so Data is not null until
 * a caller replaces it. Size is set separately by the reader and is not derived from Data.Count.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders {
  public class FlashFileBlock {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FlashFileBlock() {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      Data = new List<byte>();
    }

    private ulong _start;
    public ulong Start {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _start;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        _start = value;
      }
    }

    private ulong _size;
    public ulong Size {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _size;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        _size = value;
      }
    }

    private List<byte> _data;
    public List<byte> Data {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _data;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        _data = value;
      }
    }
  }
}
