/*
 * Decodes a histogram record, held as a byte list, into a dictionary of string keys and values.
 * ConvertReadData picks one of two layouts by comparing pidId with 0x105. Each layout is a fixed,
 * ordered series of row-adding calls that share one offset cursor passed by reference, so every
 * call starts where the previous one stopped. Any exception raised while rows are added is logged
 * as a warning and swallowed, and the dictionary is returned as it stands. ToWordValues and
 * ToSignedValues are separate helpers: one packs byte pairs into unsigned 16-bit values, high byte
 * first, and the other reads those values as two's-complement numbers.
 */
using EltaNia.Services.DTSF;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;

namespace BMSServices.Services.Features.DTSF
{
  internal partial class Histograms : DTSFService
  {
      /// <summary>
      /// Packs consecutive byte pairs from data into unsigned 16-bit values, high byte first.
      /// uiSize is an end position within data, not a byte count: the method produces (uiSize -
      /// iDataStartPos) / 2 words. Integer division drops a trailing odd byte, and uiSize at or
      /// below iDataStartPos + 1 gives an empty array. If uiSize runs past data.Count, the List
      /// indexer throws ArgumentOutOfRangeException. NoInlining stops the JIT from inlining this
      /// method into its callers.
      /// </summary>
      [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private uint[] ToWordValues(List<byte> data, int iDataStartPos, int uiSize)
      {
          // Collects words in input order and is turned into an array at the end, so the result
          // length matches the loop count exactly.
          List<uint> uintList = new List<uint>();
          // Worked bounds: with iDataStartPos 2 and uiSize 7, (7 - 2) / 2 = 2 iterations read
          // bytes 2–3 and 4–5, and byte 6 is never touched. A negative difference also ends the
          // loop at once, because 0 is not below a negative bound.
          for (int index = 0; index < (uiSize - iDataStartPos) / 2; ++index)
          {
              // The first byte of each pair is the high-order byte. Casting a byte to uint gives
              // 0..255 with no sign extension.
              uint word = (uint)data[iDataStartPos + index * 2];
              // Moves the high byte into bits 8–15 and leaves bits 0–7 zero, ready for the low
              // byte.
              word <<= 8;
              // The low byte fills the zeroed bits 0–7, so this addition acts as a bitwise OR and
              // never carries. Example: bytes 0xAB, 0xCD give 0xAB00 + 0xCD = 0xABCD (43981).
              // Every result lies in 0..65535.
              word += (uint)data[iDataStartPos + 1 + index * 2];
              // Word k of the result comes from bytes iDataStartPos + 2k and iDataStartPos + 2k +
              // 1.
              uintList.Add(word);
          }
          // Empty when the range holds no whole pair. The caller gets an array, not the working
          // list.
          return uintList.ToArray();
      }

      /// <summary>
      /// Reads each value as a 16-bit two's-complement number and returns signed ints of the same
      /// length and in the same order. Example: [0x0005, 0xFFFF, 0x8000] becomes [5, -1, -32768].
      /// An empty input gives an empty array. Only bit 15 decides the sign, which fits values of
      /// 0xFFFF or less, such as those from ToWordValues.
      /// </summary>
      [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private int[] ToSignedValues(uint[] data)
      {
          // Collects results in input order, one int for each input element.
          List<int> intList = new List<int>();
          // Every element is converted. There is no filtering or early exit.
          for (int index = 0; index < data.Length; ++index)
          {
              // Set on exactly one of the two branches below before it is added.
              int signedValue;
              // 32768U is 0x8000, the 16-bit sign bit. When it is clear, the value is non-negative
              // in two's complement, 0..32767 for 16-bit input.
              if ((data[index] & 32768U) != 32768U)
              {
                  // A clear sign bit means the raw value is already the signed value, so a plain
                  // cast keeps it. Example: 0x1234 stays 4660.
                  signedValue = (int)data[index];
              }
              else
              {
                  // With the sign bit set, 65536 - v gives the magnitude, 1..32768 for 16-bit
                  // input, and multiplying by -1 negates it. Every magnitude up to 32768 is exact
                  // in a float, so truncating back to int loses nothing. Examples: 0xFFFF gives
                  // 65536 - 65535 = 1, so -1. 0xFF38 (65336) gives 200, so -200. 0x8000 gives
                  // 32768, so -32768.
                  signedValue = (int)((float)(65536U - data[index]) * -1f);
              }
              // Keeps the result index equal to the input index.
              intList.Add(signedValue);
          }
          // Same length as data. Callers can pair each signed value with its source word by index.
          return intList.ToArray();
      }

      /// <summary>
      /// Builds the display dictionary for one record. pidId 0x105 runs the long usage layout, and
      /// any other value runs the two-call contactor layout. Both layouts fill hist_Data in place
      /// through the same offset cursor. The method does not throw for failures inside the try
      /// block. Instead it returns whatever entries were already added, which may be none.
      /// displayData is read only through the row-adding calls.
      /// </summary>
      [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private Dictionary<string, string> ConvertReadData(List<byte> displayData, int pidId)
      {
          // The method name is looked up once and reused in the entry, warning and exit log
          // records, so all three carry the same name.
          string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23A2);
          // The entry record and its argument list are built only when the logger accepts DEBUG,
          // which saves the allocations when debug logging is off.
          if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
          {
              // Holds two entries, one for the input bytes and one for pidId, each with a name, a
              // value and a type label from the shared string lookup.
              List<Argument> argumentList = new List<Argument>();
              // Value refers to the same List<byte> instance the caller passed in. Casting a
              // reference type to object does not copy it.
              argumentList.Add(new Argument()
              {
                  Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x2342),
                  Value = (object)displayData,
                  Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x235C)
              });
              // pidId is boxed here, so the entry holds the integer as it was on entry.
              argumentList.Add(new Argument()
              {
                  Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1626),
                  Value = (object)pidId,
                  Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x4B8)
              });
              // The entry record passes null for its argument, return-value and exception slots.
              // Only the level, message, class name and method name are filled in.
              MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x62), this.strClassName_BMSService, methodName, (List<Argument>)null, (ReturnValue)null, (Exception)null), LogLevel.DEBUG);
          }
          // Created before the try block, so the catch path, the exit log and the return can all
          // reach the same instance whatever happens inside.
          Dictionary<string, string> hist_Data = new Dictionary<string, string>();
          // Covers both layouts. An exception from any row-adding call skips the remaining calls
          // of that layout and moves to the catch block.
          try
          {
              // Shared cursor into displayData. It is passed by ref to every row-adding call, so
              // the order of those calls fixes which bytes each one sees.
              int offset = 0;
              // 0x105 is 261 in decimal. Only that exact value selects the usage layout, and every
              // other pidId, including negative ones, takes the else branch.
              if (pidId == 0x105)
              {
                  {
                      // First usage block: InitialCount 0, one row, 2-byte fields, with
                      // CommaSeperated false. It starts at offset 0, and its ending offset is not
                      // used, because the next statement overwrites it.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = false,
                          InitialCount = 0,
                          RowCount = 1,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Resets the cursor to the fixed position 102 whatever the first call left,
                      // so the second block's start does not depend on how far the first block
                      // read. Moving this assignment, or adding calls before it, would change
                      // which bytes the later blocks read.
                      offset = 102;
                      // From here on InitialCount is a running total: each block's InitialCount
                      // equals the previous block's InitialCount plus its RowCount. This block
                      // gives 1 + 3 = 4 for the next one. Keep that sum intact when inserting or
                      // removing a block.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = false,
                          InitialCount = 1,
                          RowCount = 3,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Last block with CommaSeperated false. The three false blocks carry
                      // InitialCount 0, 1 and 4, and every later block sets it to true.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = false,
                          InitialCount = 4,
                          RowCount = 2,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // From InitialCount 6 through 15, each block has one row and DataBytesCount
                      // 2, while TotalBytesCount alternates 8, 6, 8, 6, … starting with 8 here.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 6,
                          RowCount = 1,
                          TotalBytesCount = 8,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // TotalBytesCount 6 here, the second value of the alternation. Next is 8,
                      // with InitialCount 7 + 1 = 8.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 7,
                          RowCount = 1,
                          TotalBytesCount = 6,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Back to TotalBytesCount 8 for InitialCount 8, following the pattern set at
                      // 6.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 8,
                          RowCount = 1,
                          TotalBytesCount = 8,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 9,
                          RowCount = 1,
                          TotalBytesCount = 6,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // InitialCount 10 continues the 8/6 alternation. Even InitialCount values in
                      // this run take 8 and odd ones take 6.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 10,
                          RowCount = 1,
                          TotalBytesCount = 8,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 11,
                          RowCount = 1,
                          TotalBytesCount = 6,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 12,
                          RowCount = 1,
                          TotalBytesCount = 8,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 13,
                          RowCount = 1,
                          TotalBytesCount = 6,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // InitialCount 14 with TotalBytesCount 8. The run ends with 15 at 6 just
                      // below.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 14,
                          RowCount = 1,
                          TotalBytesCount = 8,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 15,
                          RowCount = 1,
                          TotalBytesCount = 6,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Breaks the alternation with TotalBytesCount 60, still one row of 2-byte
                      // fields. The next block, 17, uses 14.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 16,
                          RowCount = 1,
                          TotalBytesCount = 60,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 17,
                          RowCount = 1,
                          TotalBytesCount = 14,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = "",
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // First block with DataBytesCount 4 and Multiplier 0.0002, and the first to
                      // fill Units, using lookup 0x23CA. That same Units lookup comes back on
                      // InitialCount 38, 47, 56, 65 and 74. Blocks 18 and 19 share identical
                      // parameters apart from InitialCount.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 18,
                          RowCount = 1,
                          TotalBytesCount = 160,
                          DataBytesCount = 4,
                          Multiplier = 0.0002f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 19,
                          RowCount = 1,
                          TotalBytesCount = 160,
                          DataBytesCount = 4,
                          Multiplier = 0.0002f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Same 4-byte, 0.0002 settings as 18 and 19, but TotalBytesCount is 32.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 20,
                          RowCount = 1,
                          TotalBytesCount = 32,
                          DataBytesCount = 4,
                          Multiplier = 0.0002f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // TotalBytesCount equals DataBytesCount here, both 4. InitialCount 21 and 22
                      // differ only in InitialCount.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 21,
                          RowCount = 1,
                          TotalBytesCount = 4,
                          DataBytesCount = 4,
                          Multiplier = 0.0002f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 22,
                          RowCount = 1,
                          TotalBytesCount = 4,
                          DataBytesCount = 4,
                          Multiplier = 0.0002f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Two rows, so the next InitialCount is 23 + 2 = 25. Multiplier returns to
                      // 1, and Units switches to lookup 0x23DC, which appears only here.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 23,
                          RowCount = 2,
                          TotalBytesCount = 4,
                          DataBytesCount = 4,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23DC),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // TotalBytesCount 256 with 4-byte fields. Units lookup 0x23F0 is shared by
                      // blocks 25, 26 and 27.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 25,
                          RowCount = 1,
                          TotalBytesCount = 256,
                          DataBytesCount = 4,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23F0),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 26,
                          RowCount = 1,
                          TotalBytesCount = 256,
                          DataBytesCount = 4,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23F0),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Two rows, so the following block is 27 + 2 = 29.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 27,
                          RowCount = 2,
                          TotalBytesCount = 4,
                          DataBytesCount = 4,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23F0),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Single 4-byte row with Multiplier 0.1 and its own Units lookup, 0x1B70. It
                      // is the last 4-byte block before the 1- and 2-byte groups.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 29,
                          RowCount = 1,
                          TotalBytesCount = 4,
                          DataBytesCount = 4,
                          Multiplier = 0.1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1B70),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Starts five groups of 9 rows each, at InitialCount 30, 39, 48, 57 and 66.
                      // Each group is: two 1-byte rows at 0.5, two 1-byte rows at 0.3 with
                      // Constant 50, two 1-byte rows at 1 with Constant -40, two 2-byte rows at
                      // 0.0001, then one 2-byte row at 1. Worked count: 2 + 2 + 2 + 2 + 1 = 9, so
                      // 30 + 9 = 39.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 30,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.5f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // First non-zero Constant in the layout, 50, paired with Multiplier 0.3. It
                      // uses the same Units lookup, 0x1A1A, as the 0.5 rows just before it.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 32,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.3f,
                          Constant = 50f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Constant -40 with Multiplier 1 and Units lookup 0x19BA. That pairing
                      // repeats at 43, 52, 61 and 70.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 34,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 1f,
                          Constant = -40f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x19BA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Moves to 2-byte fields with Multiplier 0.0001 and Units lookup 0x2404 for
                      // two rows, 36 and 37.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 36,
                          RowCount = 2,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 0.0001f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x2404),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Closes the first group with one 2-byte row at Multiplier 1, using Units
                      // lookup 0x23CA. The next group starts at 38 + 1 = 39.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 38,
                          RowCount = 1,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // The second group matches the group at 30 field for field, with every
                      // InitialCount shifted up by 9.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 39,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.5f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 41,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.3f,
                          Constant = 50f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 43,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 1f,
                          Constant = -40f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x19BA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 45,
                          RowCount = 2,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 0.0001f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x2404),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Closes the second group at 47. The third group starts at 47 + 1 = 48.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 47,
                          RowCount = 1,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Third group, again the same parameters as the group at 30, shifted by 18.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 48,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.5f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 50,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.3f,
                          Constant = 50f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 52,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 1f,
                          Constant = -40f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x19BA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 54,
                          RowCount = 2,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 0.0001f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x2404),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 56,
                          RowCount = 1,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Fourth group, starting at 57 = 48 + 9, with the same parameter sequence.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 57,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.5f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 59,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.3f,
                          Constant = 50f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 61,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 1f,
                          Constant = -40f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x19BA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 63,
                          RowCount = 2,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 0.0001f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x2404),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 65,
                          RowCount = 1,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Fifth and last group, starting at 66 = 57 + 9.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 66,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.5f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 68,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 0.3f,
                          Constant = 50f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x1A1A),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 70,
                          RowCount = 2,
                          TotalBytesCount = 1,
                          DataBytesCount = 1,
                          Multiplier = 1f,
                          Constant = -40f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x19BA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 72,
                          RowCount = 2,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 0.0001f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x2404),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                      // Last usage block, InitialCount 74 with one row. The InitialCount values
                      // therefore cover 0 through 74 with no gap or overlap. The offset it leaves
                      // behind is not read again in this method.
                      this.AddUsageRows(displayData, hist_Data, ref offset, new UsageRowParameters()
                      {
                          CommaSeperated = true,
                          InitialCount = 74,
                          RowCount = 1,
                          TotalBytesCount = 2,
                          DataBytesCount = 2,
                          Multiplier = 1f,
                          Constant = 0.0f,
                          Units = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23CA),
                          DisplayFormat = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x23C4)
                      });
                  }
              }
              else
              {
                  // Contactor layout for every pidId other than 0x105. The cursor starts at 0
                  // here, because nothing before this call changes it on this path.
                  this.AddContactorRows(displayData, hist_Data, ref offset, 0, 7, 4);
                  // Runs after the first call and continues from the offset it left. Its leading 7
                  // equals the previous call's 0 + 7, the same contiguous pattern the usage blocks
                  // keep with InitialCount and RowCount.
                  this.AddContactorRows(displayData, hist_Data, ref offset, 7, 6, 2);
              }
          }
          catch (Exception ex)
          {
              // Logs the failure at WARNING, exception attached, and swallows it. Execution
              // continues to the exit log and the return, and entries added to hist_Data before
              // the failure stay in it.
              MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARNING, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(238), this.strClassName_BMSService, methodName, (List<Argument>)null, (ReturnValue)null, ex), LogLevel.WARNING);
          }
          // The exit record is written without the CanLogMsg check used on entry, and it attaches
          // the dictionary instance as the return value.
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(158), this.strClassName_BMSService, methodName, (List<Argument>)null, new ReturnValue()
          {
              Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(0x241C),
              Value = (object)hist_Data
          }, (Exception)null), LogLevel.DEBUG);
          // Returns the instance created before the try block, filled, partly filled after a
          // caught exception, or empty.
          return hist_Data;
      }
  }
}
