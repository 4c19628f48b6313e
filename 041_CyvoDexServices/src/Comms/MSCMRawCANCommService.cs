using CommServices.Services;
using CommServices.Services.RawCAN;

using Common;
using Common.Models;

using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CyvoDex.Services.Comms
{
    #region CR7273

    /// <summary>
    /// Provides functionality for sending and receiving raw CAN messages
    /// from the MSCM ECU.
    /// </summary>
    public class MSCMRawCANCommService : RawCANCommService
    {
        /// <summary>
        /// Instantiates a new instance of the MSCMRawCANCommService.
        /// </summary>
		/// <param name="workingDir">The working directory</param>
        /// <param name="commsConfigurations">The comms configurations.</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
		public MSCMRawCANCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            
        }
    }
    #endregion // CR7273
}
