/*
 * Combines two data-service contracts and adds calls to start and stop monitoring.
 */
using EltaNia.Services;
using BaseServices.Services;

namespace CoolantHeaterServices
{
	public interface ICoolantHeaterDataService : IUDSDataService, IDataService
	{
		void StartMonitoring();
		void StoptMonitoring();
	}
}
