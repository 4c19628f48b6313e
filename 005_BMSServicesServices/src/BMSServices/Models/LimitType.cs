namespace BMSServices.Models
{
    /// <summary>
    /// Defines the limit types of the plot.
    /// </summary>
    public enum LimitType
    {
        /// <summary>
        /// Lower limit
        /// </summary>
        LowerLimit = 0,

        /// <summary>
        /// Upper limit
        /// </summary>
        UpperLimit = 1,

    }
}
