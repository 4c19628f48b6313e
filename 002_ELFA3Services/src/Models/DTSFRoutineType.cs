// *****************************************************************************
//
// File: DTSFRoutineType.cs
// This File defines the different types of Diagnostic Test phases.
//
// *****************************************************************************
namespace ELFA3Services.Models
{
    /// <summary>
    /// Start is declared first, so it has the value 0 and is what an unassigned field of this type
    /// holds.
    /// </summary>
    public enum DTSFRoutineType
    {
        Start,
        Stop
    }
}
