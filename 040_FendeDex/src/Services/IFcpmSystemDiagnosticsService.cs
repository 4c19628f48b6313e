/*
 * Feature contract whose only addition is writing a batch of parameters keyed by string.
 */
using System.Collections.Generic;

namespace FendeDex.Services;

public interface IFcpmSystemDiagnosticsService : Feature.IGalrotecFeatureService, BaseServices.Services.IFeatureService, System.ComponentModel.INotifyPropertyChanged
{
	void WriteParameter(Dictionary<string, object> values);
}
