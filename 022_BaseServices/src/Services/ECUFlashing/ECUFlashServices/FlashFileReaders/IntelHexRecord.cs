/*
 * Decodes one Intel HEX line into its byte count, 16-bit address, record type and data bytes by
 * reading fixed pairs of hex digits after the leading colon. A line that does not start with ':'
 * leaves Valid false, every field at zero and the data list empty. Characters after the data bytes
 * are not read.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders {
  public class IntelHexRecord {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IntelHexRecord(string ThisLine) {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      _data = new List<byte>();
      // ThisLine must be non-empty, because index 0 is read at once; the reader skips empty lines
      // before it constructs a record.
      if (ThisLine[0] == ':') {
        _valid = true;
        string hex = string.Empty;
        hex += ThisLine[1];
        hex += ThisLine[2];
        // Characters 1 and 2 give the data byte count: ":10..." means 16 bytes.
        _dataCount = (byte)System.Convert.ToInt32(hex, 16);
        hex = string.Empty;
        hex += ThisLine[3];
        hex += ThisLine[4];
        hex += ThisLine[5];
        hex += ThisLine[6];
        // Characters 3 to 6 give the address within the current base, from 0x0000 to 0xFFFF.
        _address = (ulong)System.Convert.ToInt32(hex, 16);
        hex = string.Empty;
        hex += ThisLine[7];
        hex += ThisLine[8];
        _type = (byte)System.Convert.ToInt32(hex, 16);
        Data.Clear();
        byte value;
        // Data begins at character 9 with two characters per byte, so byte i sits at 9 + 2i; a
        // count of 16 reads characters 9 through 40, and a shorter line throws.
        for (int i = 0; i < DataCount; i++) {
          hex = string.Empty;
          hex += ThisLine[9 + (i * 2)];
          hex += ThisLine[9 + (i * 2) + 1];
          value = (byte)System.Convert.ToInt32(hex, 16);
          Data.Add(value);
        }
      }
    }

    private readonly bool _valid;
    public bool Valid {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _valid;
      }
    }
    private readonly byte _type;
    public byte Type {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _type;
      }
    }
    private readonly ulong _address;
    public ulong Address {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _address;
      }
    }
    private readonly List<byte> _data;
    public List<byte> Data {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _data;
      }
    }
    private readonly int _dataCount;
    public int DataCount {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _dataCount;
      }
    }
  }
}
