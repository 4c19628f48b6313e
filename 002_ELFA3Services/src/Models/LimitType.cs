// *****************************************************************************
//
// File: LimitType.cs
// This File defines how the limits are refered .
//
// *****************************************************************************
namespace ELFA3Services.Models
{
    public enum LimitType
    {
        /// <summary>
        /// LowerLimit has the value 0, so an unassigned LimitType field reads as a lower limit.
        /// </summary>
        LowerLimit,
        UpperLimit
    }
}
