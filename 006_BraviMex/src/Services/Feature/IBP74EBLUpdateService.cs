/*
 * A bootloader reflash feature that runs asynchronously from a configuration, with an in-progress
 * flag.
 */
using DiagnosticFrameworkStateMachine;
using BraviMex.Models;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature
{
    public interface IBP74EBLUpdateService : IBP74EFeatureService
    {
        bool IsOperationInProgress { get; }

        Task<IActionData> Reflash(BP74EBLUpdateConfig configuration);
    }
}
