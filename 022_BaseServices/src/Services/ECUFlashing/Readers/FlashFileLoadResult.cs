/*
 * Lists load outcome codes; Success is 255, so zero, the default, means Unknown.
 */
namespace BaseServices.Services.ECUFlashing.Readers
{
    public enum FlashFileLoadResult
    {
        Unknown = 0,
        UnsupportedFileFormat,
        InvalidData,
        ErrorWhileReading,
        Success = 255
    }
}
