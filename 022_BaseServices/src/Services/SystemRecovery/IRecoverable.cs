/*
 * Lets an object try to recover asynchronously and return a recovery result, with optional
 * cancellation.
 */
using BaseServices.SystemRecovery;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.SystemRecovery
{
    public interface IRecoverable
    {
        Task<ISystemRecoveryResult> TryRecoverAsync(CancellationToken cancellationToken = default);
    }
}
