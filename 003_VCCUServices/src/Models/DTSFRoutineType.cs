/*
 * Two DTSF routine types, Start and Stop.
 */
namespace VCCUServices.Models
{
    public enum DTSFRoutineType
    {
        /// <summary>
        /// Start is value 0, so default(DTSFRoutineType) is Start.
        /// </summary>
        Start,
        Stop
    }
}
