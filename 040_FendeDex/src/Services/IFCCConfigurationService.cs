/*
 * Feature contract for FCC configuration: loading from and saving to a file, writing values,
 * reading, and clearing data. Every operation takes an integer progress reporter.
 */
using System;
using System.Collections.Generic;

namespace FendeDex.Services;

public interface IFCCConfigurationService : Feature.IGalrotecFeatureService, BaseServices.Services.IFeatureService, System.ComponentModel.INotifyPropertyChanged
{
	void LoadFCCConfigurationData(string filePath, IProgress<int> progress);

	void SaveFCCConfigurationData(string filePath, IProgress<int> progress);

	/// <summary>
	/// Values are keyed by string; their object types are not fixed by this contract.
	/// </summary>
	void WriteFCCConfiguration(Dictionary<string, object> values, IProgress<int> progress);

	void ReadFCCConfiguration(IProgress<int> progress);

	void ClearData(IProgress<int> progress);
}
