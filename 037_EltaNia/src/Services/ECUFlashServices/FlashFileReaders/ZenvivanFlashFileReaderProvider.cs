/*
 * Supplies flash file readers and flash file models to the flashing services. Each of the three
 * reader getters builds a new reader of a fixed type on every call, so callers never share reader
 * state. GetFlashFileReader instead maps a system type string to a FlashFile model.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.Readers;
using Common.Exceptions;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.ECUFlashServices.FlashFileReaders
{
    public class ZenvivanFlashFileReaderProvider : FlashFileReaderProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IFlashFileReader GetTELMERIOFlashFileFileReader()
        {
            return new TELMERIOFlashFileReader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IFlashFileReader GetZENVAZAFlashFileReader()
        {
            return new ZENVAZAIntelHexFlashFileReader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IFlashFileReader GetRPGFlashFileFileReader()
        {
            return new RPGFlashFileReader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FlashFile GetFlashFileReader(string systemType)
        {
            // A null or empty system type throws instead of returning null, so callers can tell
            // bad input apart from an unsupported type.
            if (string.IsNullOrEmpty(systemType))
                throw new DiagnosticException(Common.Exceptions.DiagnosticErrorCodes.NullOrEmptyParameter, ProtectedStrings.Get(17220));
            FlashFile flashFile = null;
            // Two system type strings both get an Intel HEX model; any other non-empty value falls
            // through.
            if (systemType == ProtectedStrings.Get(17292) || systemType == ProtectedStrings.Get(17306))
                flashFile = new IntelHexFile();
            // Null here means the system type is not supported, so callers must check before use.
            return flashFile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZenvivanFlashFileReaderProvider()
        {
        }
    }
}
