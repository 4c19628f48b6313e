/*
 * Holds one freeze-frame record for a J1939 diagnostic trouble code, keeping the code's
 * identifiers and count as numbers and every captured reading as preformatted text.
 */
namespace BraviMex.Models
{
    /// <summary>
    /// Setters are internal, so only code in the same assembly fills in a record, and consumers
    /// elsewhere can only read it.
    /// </summary>
    public class BP74EJ1939DTCFreezeFrame : Applications.Core.ObservableObject
    {
        public int SPN {  get;  internal set; }
        public int FMI {  get;  internal set; }
        /// <summary>
        /// As a byte, the count ranges from 0 to 255, so a wider value must be converted before it
        /// is assigned.
        /// </summary>
        public byte OccurenceCount { get; internal set; }
        public string FaultCode {  get;  internal set; }
        public string Subset {  get;  internal set; }
        public string BMCContactorCommand {  get;  internal set; }
        /// <summary>
        /// Readings from here on are strings, so their units and number formatting are set by
        /// whoever assigns them, and consumers must parse them before doing arithmetic.
        /// </summary>
        public string Voltage {  get;  internal set; }
        public string Current {  get;  internal set; }
        public string SOC {  get;  internal set; }
        public string SOH {  get;  internal set; }
        public string AvailableChargePower {  get;  internal set; }
        public string AvailableDischargePower {  get;  internal set; }
        public string HighestCellVoltage {  get;  internal set; }
        public string LowestCellVoltage {  get;  internal set; }
        public string SCMContactorCommand {  get;  internal set; }
        public string IsolationCheckPackId {  get;  internal set; }
        public string HeaterRequest {  get;  internal set; }
        public string HighestCellTemp {  get;  internal set; }
        public string LowestCellTemp {  get;  internal set; }
        public string IsolationResistanceValue {  get;  internal set; }
        public string CoolantFlowrateRequest {  get;  internal set; }
        public string CoolantTempRequest {  get;  internal set; }
        public string SeverityLevel {  get;  internal set; }
        /// <summary>
        /// Kept as text, so sorting records by it compares characters rather than times unless it
        /// is parsed first.
        /// </summary>
        public string TimeStamp {  get;  internal set; }
    }
}
