/*
 * Base for flash file readers, holding the state that a format-specific subclass fills in while
 * parsing: the erase range, the total data size, the index table address, the file path and the
 * list of blocks. The base LoadFile only checks that the file exists and records its path.
 * Subclasses call it first and parse only when it returns true. They write the protected fields
 * directly, and the virtual getters expose those fields. Entry and exit are logged at trace level,
 * and a failed load is logged as an error.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using Common.Models;
using Common;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders {
  public abstract class FlashFileReader : IFlashFileReader {
    private readonly string _className;
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected FlashFileReader() {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      _className = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18394);
      string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(17826);
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _className, methodName, null, null, null), Applications.Core.LogLevel.Trace);
      // Every counter starts at zero and BlockData starts empty, so a reader that has not loaded a
      // file reports an empty range and no blocks.
      _flashFileFullPath = "";
      _eraseStart = 0;
      _eraseSize = 0;
      _totalDataSize = 0;
      _indexTableAddress = 0;
      // The setter is private, so subclasses add to this one list rather than replacing it;
      // nothing in these readers clears it or resets the totals, so a second LoadFile on the same
      // instance adds to the earlier results.
      BlockData = new List<FlashFileBlock>();
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _className, methodName, null, null, null), Applications.Core.LogLevel.Trace);
    }

    protected string _flashFileFullPath;
    protected ulong _eraseStart;
    protected ulong _eraseSize;
    protected ulong _totalDataSize;
    protected ulong _indexTableAddress;
    public virtual ulong EraseStart {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _eraseStart;
      }
    }
    public virtual ulong EraseSize {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _eraseSize;
      }
    }
    public virtual ulong TotalDataSize {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _totalDataSize;
      }
    }
    public virtual ulong IndexTableAddress {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _indexTableAddress;
      }
    }

    private List<FlashFileBlock> _blockData;
    public List<FlashFileBlock> BlockData {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _blockData;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set {
        _blockData = value;
      }
    }
    public string FlashFileFullPath {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _flashFileFullPath;
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool LoadFile(string filePath, bool forceStart = false) {
      string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(17826);
      // The argument list is built only when trace logging is enabled, so a normal call skips
      // those allocations.
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace)) {
        List<Argument> arguments = new List<Argument>();
        arguments.Add(new Argument(){Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18428), Value = filePath, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(396)});
        arguments.Add(new Argument(){Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18204), Value = forceStart, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(938)});
        Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _className, methodName, arguments, null, null), Applications.Core.LogLevel.Trace);
      }
      // Only existence is checked here, and the path is stored only on success, so a failed call
      // keeps any earlier path; forceStart is not used by the base and is only logged and passed
      // on by subclasses.
      if (File.Exists(filePath)) {
        _flashFileFullPath = filePath;
        Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18448), _className, methodName, null, new ReturnValue(){Value = true, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(938)}, null), Applications.Core.LogLevel.Trace);
        return true;
      }
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _className, methodName, null, new ReturnValue(){Value = false, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(938)}, null), Applications.Core.LogLevel.Error);
      return false;
    }
  }
}
