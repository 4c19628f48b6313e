/*
 * Holds settings for one diagnostics setup as plain auto-properties: file and directory paths, a
 * VCI name, group read and write flags with service names, and a simulator switch.
 */
using Common;
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class ODXConfiguration
    {
        public string VehicleInfo { get; set; }
        public string PDUAPIPath { get; set; }
        public string WorkingDir { get; set; }
        public string ODXProjectPath { get; set; }
        public string SimulationPath { get; set; }
        public string VCIName { get; set; }
        public bool GroupReadSupported { get; set; }
        public bool GroupWriteSupported { get; set; }
        public string GroupReadServiceName { get; set; }
        public string GroupWriteServiceName { get; set; }
        /// <summary>
        /// Like the other bool flags, this is false unless it is set.
        /// </summary>
        public bool UseSimulatorInterface { get; set; }
    }
}
