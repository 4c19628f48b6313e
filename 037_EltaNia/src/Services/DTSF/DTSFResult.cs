namespace EltaNia.Services.DTSF
{
    /// <summary>
    /// Outcome of a DTSF step: whether it succeeded and, if not, a description of the error.
    /// </summary>
    public class DTSFResult
    {
        public bool Success { get; set; }

        public string ErrorDesc { get; set; }

        // The names the VCCU certificate injection gives the same outcome and description.
        public DTSFTestResult Result { get => Success ? DTSFTestResult.PASS : DTSFTestResult.FAIL; set => Success = value == DTSFTestResult.PASS; }

        public string Description { get => ErrorDesc; set => ErrorDesc = value; }

        public object Logger { get; set; }
    }

    public enum DTSFTestResult { FAIL, PASS }
}
