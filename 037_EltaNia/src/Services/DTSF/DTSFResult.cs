namespace EltaNia.Services.DTSF
{
    /// <summary>
    /// Outcome of a DTSF step: whether it succeeded and, if not, a description of the error.
    /// </summary>
    public class DTSFResult
    {
        public bool Success { get; set; }

        public string ErrorDesc { get; set; }
    }
}
