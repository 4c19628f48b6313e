/*
 * Extends the base comm service with periodic single-value sends and parameter writes by ID.
 */
namespace FendeDex.Services.Comms;

public interface IGalrotecCommService : CommServices.Services.Comms.ICommService
{
	void SendPeriodicMessage(string id, double value);

	void WriteParameter(string id, object values);
}
