/*
 * Feature contract that adds starting and stopping data logging, at a given sampling rate, to a
 * file path.
 */
namespace FendeDex.Services;

public interface IDataLoggingService : Feature.IGalrotecFeatureService, BaseServices.Services.IFeatureService, System.ComponentModel.INotifyPropertyChanged
{
	void StartDataLogging(int samplingRate, string filePath);

	void StopDataLogging();
}
