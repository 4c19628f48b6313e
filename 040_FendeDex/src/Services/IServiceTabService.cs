/*
 * Feature contract for the service tab: toggling SkipFreezModeAfterShutdown and resetting
 * resettable or latched alarms and faults.
 */
namespace FendeDex.Services;

public interface IServiceTabService : Feature.IGalrotecFeatureService, BaseServices.Services.IFeatureService, System.ComponentModel.INotifyPropertyChanged
{
	void SkipFreezModeAfterShutdown(bool toggleValue);

	void ResetResettableAlarmsAndFaults();

	void ResetLatchedAlarmsAndFault();
}
