/*
 * These are plain int constants, not an enum, so they compare directly with raw codes.
 */
namespace EvsaNia.Common
{
    public static class SystemConnectionClientErrorCodes
    {
        public const int MultiLayerSecurityOEMLocked = 0x00000017;
        public const int MultiLayerSecurityMasterLocked = 0x01013102;
    }
}
