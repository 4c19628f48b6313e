/*
 * Data service for LORNETIA that inherits all behaviour from GTIS5DataService except
 * GetSystemType, which always returns the fixed name "LORNETIA"; the constructor passes its comm,
 * metadata and unit-group arguments straight to the base.
 */
using BaseServices.Models;
using CommServices.Services.Comms;
using GTIS5Services.Services.Features;
using MetadataServices.Metadata;
using System.Runtime.CompilerServices;

namespace ElriZo.Services.Features
{
    public class LORNETIADataService : GTIS5DataService
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LORNETIADataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetSystemType()
        {
            return "LORNETIA";
        }

        #endregion
    }
}
