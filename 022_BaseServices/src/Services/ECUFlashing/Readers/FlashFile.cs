/*
 * Gives flash file types a common Load entry point that forwards to the virtual OnLoad. The
 * default OnLoad only checks that the path exists, returning Success or ErrorWhileReading without
 * opening the file; IntelHexFile overrides it to parse the content.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.Readers
{
    /// <summary>
    /// Base class for all flash file classes.
    /// </summary>
    public class FlashFile
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual FlashFileLoadResult OnLoad(string filePath)
        {
            if (File.Exists(filePath))
            {
                return FlashFileLoadResult.Success;
            }

            return FlashFileLoadResult.ErrorWhileReading;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FlashFileLoadResult Load(string filePath)
        {
            FlashFileLoadResult loadResult = OnLoad(filePath);
            return loadResult;
        }
    }
}
