/*
 * Loads flash files exactly as the base FlashFileReader does, passing the path and forceStart flag
 * through unchanged.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using Common.Exceptions;
using Diagnostics.Services;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.ECUFlashServices.FlashFileReaders
{
    public class RPGFlashFileReader : FlashFileReader
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RPGFlashFileReader()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool LoadFile(string filePath, bool forceStart = false)
        {
            // The base result, including a failed load, is returned unchanged.
            return base.LoadFile(filePath, forceStart);
        }
    }
}
