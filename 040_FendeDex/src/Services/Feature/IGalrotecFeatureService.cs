/*
 * Adds a read-only monitor service and an initial-state read to the base feature service, with
 * property-change notifications.
 */
namespace FendeDex.Services.Feature;

public interface IGalrotecFeatureService : BaseServices.Services.IFeatureService, System.ComponentModel.INotifyPropertyChanged
{
	BaseServices.Services.IReadOnlyMonitorService MonitoringService { get; }

	FendeDex.Models.GalrotecFeature ReadInitialState();
}
