/*
 * Feature contract for writing finger status, changing the hydrogen ID, reading cell voltages and
 * adding monitors by ID.
 */
using System.Collections.Generic;

namespace FendeDex.Services;

public interface IFCVMService : Feature.IGalrotecFeatureService, BaseServices.Services.IFeatureService, System.ComponentModel.INotifyPropertyChanged
{
	void WriteFingerStatus(Dictionary<string, object> values);

	/// <summary>
	/// Takes the node as a string, while ReadCellVoltages takes an integer hydrogen ID.
	/// </summary>
	void SystemHydrognIDChange(string node, int samplingRate, bool readCellVoltage);

	void ReadCellVoltages(int hydrogenId, int samplingRate, bool readCellVoltage);

	void AddMonitors(List<string> ids);
}
