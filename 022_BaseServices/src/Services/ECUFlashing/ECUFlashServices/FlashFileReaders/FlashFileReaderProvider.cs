/*
 * Creates flash file readers for callers. GetIntelHexFileReader returns a new Intel HEX reader
 * behind the IFlashFileReader interface, which lets code outside the assembly use that internal
 * class. GetFlashFileReader returns a new FlashFile from the Readers namespace; its systemType
 * argument is only logged and does not choose the type. Both methods are virtual and log entry and
 * exit at trace level, including the object they return.
 */
using BaseServices.Services.ECUFlashing.Readers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Models;
using Common;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders {
  public class FlashFileReaderProvider {
    private readonly string _className;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FlashFileReaderProvider() {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      _className = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18668);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual IFlashFileReader GetIntelHexFileReader() {
      string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18500);
      List<Argument> arguments = new List<Argument>();
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _className, methodName, arguments, null, null), Applications.Core.LogLevel.Trace);
      // Each call builds a fresh reader, so callers never share parse state, and the reader holds
      // no data until LoadFile is called on it.
      IFlashFileReader reader = new IntelHexFlashFileReader();
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _className, methodName, arguments, new ReturnValue(){Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18546), Value = reader}, null), Applications.Core.LogLevel.Trace);
      return reader;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual global::BaseServices.Services.ECUFlashing.Readers.FlashFile GetFlashFileReader(string systemType) {
      string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18582);
      List<Argument> arguments = new List<Argument>(){new Argument(){Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18622), Value = systemType, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(396)}};
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _className, methodName, arguments, null, null), Applications.Core.LogLevel.Trace);
      // The same type is created for every systemType value, including null.
      global::BaseServices.Services.ECUFlashing.Readers.FlashFile flashFile = new global::BaseServices.Services.ECUFlashing.Readers.FlashFile();
      Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _className, methodName, arguments, new ReturnValue(){Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18646), Value = flashFile}, null), Applications.Core.LogLevel.Trace);
      return flashFile;
    }
  }
}
