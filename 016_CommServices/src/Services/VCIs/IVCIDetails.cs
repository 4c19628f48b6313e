/*
 * Identifies a VCI by vendor, name and description, plus a short numeric Id.
 */
namespace CommServices.Services.VCIs
{
    public interface IVCIDetails
    {
        string VendorName { get; }

        short Id { get; }

        string Description { get; }

        string Name { get; }
    }
}
