/*
 * CANopen firmware update for one target node. It reports the selection mode for BMC and PMU nodes
 * and raises TargetChanged when the target changes. Rebooting and reflashing run asynchronously
 * and return success as a bool.
 */
using BraviMex.Models;
using System;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature
{
    public interface IDL5FWUpdateService : IBP74EFeatureService
    {
        BP74ECANOpenNode Target { get; }

        NodeSelectionMode BMCSelectionMode { get; }

        NodeSelectionMode PMUSelectionMode { get; }

        bool IsOperationInProgress { get; }

        event EventHandler<BP74ECANOpenNode> TargetChanged;

        Task<bool> RebootIntoBootloaderAsync();
        Task<bool> RebootIntoApplicationAsync();
        Task<bool> ReflashAsync(string filePath);
    }
}
