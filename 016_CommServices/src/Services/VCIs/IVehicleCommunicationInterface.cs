/*
 * A VCI with descriptive details and its channels, reachable by ID, by enumeration, or as the
 * default or simulation channel.
 */
using System.Collections.Generic;

namespace CommServices.Services.VCIs
{
    public interface IVehicleCommunicationInterface
    {
        IVCIDetails VCIDetails { get; }

        IVCIChannel GetChannel(uint channelID);

        IEnumerable<IVCIChannel> Channels { get; }

        IVCIChannel DefaultChannel { get; }

        IVCIChannel SimulationChannel { get; }
    }
}
