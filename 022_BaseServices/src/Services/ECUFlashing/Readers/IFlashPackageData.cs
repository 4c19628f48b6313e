/*
 * Pairs loaded flash file data with a read-only collection of its source file paths.
 */
using System.Collections.Generic;

namespace BaseServices.Services.ECUFlashing.Readers
{
    public interface IFlashPackageData
    {
        FlashFile FlashFileData { get; }
        IReadOnlyCollection<string> SourceFilePaths { get; }
    }
}
