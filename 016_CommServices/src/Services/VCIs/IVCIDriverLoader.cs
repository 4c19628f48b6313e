/*
 * Internal loader for one VCIDriverType; Load returns vehicle communication interfaces, and Unload
 * is its counterpart.
 */
using System.Collections.Generic;
using CommServices.Services.Comms;

namespace CommServices.Services.VCIs
{
    internal interface IVCIDriverLoader
    {
        VCIDriverType DriverType { get; }

        List<IVehicleCommunicationInterface> Load();

        void Unload();
    }
}
