/*
 * Kinds of work-order image, numbered from 1, so the default zero matches no member.
 */
namespace Common
{
    public enum WorkOrderImageType
    {
        Initial = 1,
        User = 2,
        Final = 3,
        Normal, Template, ECUSoftware, TELMERIOSoftware, Disconnect
    }
}
