/*
 * Holds one DTC entry as five plain settable values, with no validation or logic; callers fill and
 * read them directly.
 */
using Applications.Core;

namespace Common.Models
{
    /// <summary>
    /// DTC structure
    /// </summary>
    public class DTCValue
    {
        #region Structural Elements

        public long Code { get; set; }
        public int Status { get; set; }
        public uint SPN { get; set; }
        public byte FMI { get; set; }
        public long PCode { get; set; }

        #endregion
    }
}
