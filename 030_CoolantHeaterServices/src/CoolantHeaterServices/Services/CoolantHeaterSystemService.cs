/*
 * Sets up the coolant heater system. After the base constructor takes the comm service, it
 * installs a coolant-heater feature factory rooted at workingDir and a CoolantHeaterDataService
 * built on the same comm service and its metadata service.
 */
using CommServices.Services.Comms;
using CoolantHeaterServices;
using BaseServices.Models;
using BaseServices.Services;
using EltaNia.Services;
using System.Runtime.CompilerServices;
using Common;
using Common.Models;




namespace CoolantHeaterServices.Services
{
    public class CoolantHeaterSystemService : SystemService
    {
        public CoolantHeaterSystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup) : base(commService)
        {

            _featureFactory = new Factory.CoolantHeaterFeatureServiceFactory(workingDir);
            var msv = new AcceleraSystemMetadataService(baseDir, _commService.MetadataService);
            _dataService = new CoolantHeaterDataService(_commService, _commService.MetadataService, unitGroup);



        }




    }
}
