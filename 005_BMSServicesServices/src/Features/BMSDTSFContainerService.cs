/*
 * Extends the DTSF container so that nine fixed string ids each yield a BMS-specific DTSF service,
 * built with the container's data and metadata services. Any other id falls through to the base
 * container's lookup. It also narrows the metadata's supported DTSF list. Entries that carry an
 * FTIS value are kept only when the data service is a BMSDataService, and entries without one are
 * kept in every case. Both methods write a trace entry on entry and on exit.
 */
using System;
using System.Collections.Generic;

using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;

using Applications.Core;

using BaseServices.Services;

using BMSServices.Services.Features.DTSF;

using Common;
using Common.Models;

using MetadataServices.Metadata;

namespace BMSServices.Services.Features
{
	public class BMSDTSFContainerService : DTSFContainerService
	{
		/// <summary>
		/// The class name, used as the location tag in every trace message this class writes.
		/// </summary>
		private readonly string _codeLocation = nameof(BMSDTSFContainerService);

		public BMSDTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
		{
		}

		/// <summary>
		/// Compares id exactly, and case-sensitively, against the switch labels. Each match
		/// constructs a new service instance on every call, so repeated calls with the same id
		/// return distinct objects. A null id matches no label and goes to the base lookup.
		/// </summary>
		public override IDTSFService GetService(string id)
		{
			string m = nameof(GetService);
			// The argument list for the entry message is built only when TRACE logging is enabled,
			// which avoids the allocation otherwise.
			if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
			{
				List<Argument> methodArgs = new List<Argument>();
				methodArgs.Add(new Argument{Name = "id", Value = id, Type = typeof(string).Name});
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Enter, _codeLocation, m, methodArgs, null, null), LogLevel.TRACE);
			}

			IDTSFService service;
			switch (id)
			{
				case "DFT_BALANCE":
					service = new BattBalNoTgtVolt(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_BALANCEWITHVTGT":
					service = new BattBalTgtVolt(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_CONTACTOROPERATION":
					service = new ContactorOperation(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_HVWITHSTANDING":
					service = new HVWithstandTest(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_ISOLATIONTEST":
					service = new IsolationTest(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_SOC_RECAL":
					service = new SocRecal(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_TRANSPORTMODE":
					service = new TransportMode(id, _dataService, _metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_HISTOGRAM":
					service = new Histograms(id,_dataService,_metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
				case "DFT_SERIALNUMBERUPDATE":
					service = new SerialNumberUpdate(id,_dataService,_metadataService);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
					{
						Type = nameof(IDTSFService),
						Value = service
					}), LogLevel.TRACE);
					return service;
			}

			// Ids outside the nine labels, such as a misspelled or lower-case variant, are
			// resolved by the base container. Its result is logged and returned unchanged.
			service = base.GetService(id);
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
			{
				Type = nameof(IDTSFService),
				Value = service
			}), LogLevel.TRACE);
			return service;
		}

		/// <summary>
		/// Builds a new list that keeps the metadata's order and leaves the metadata's own list
		/// untouched. For example, with entry A (FTIS set) and entry B (FTIS null), a
		/// BMSDataService yields [A, B] and any other data service yields [B].
		/// </summary>
		protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
		{
			string m = nameof(FilterDTSFs);
			if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
			{
				var methodArgs = new List<Argument>();
				methodArgs.Add(new Argument{Name = "metadata", Value = metadata, Type = typeof(string).Name});
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Enter, _codeLocation, m, methodArgs), LogLevel.TRACE);
			}

			var dtsfs = new List<SupportedDTSF>();
			// A null metadata, or a null SupportedDTSFs, throws here because the loop dereferences
			// it.
			foreach (var dtsf in metadata.SupportedDTSFs)
			{
				if (dtsf.FTIS != null)
				{
					// This is a runtime type test, so a subclass of BMSDataService also keeps FTIS
					// entries.
					if (_dataService is BMSDataService)
					{
						dtsfs.Add(dtsf);
					}
				}
				else
				{
					// Entries without FTIS do not depend on the data service type.
					dtsfs.Add(dtsf);
				}
			}

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, LogResources.Exit, _codeLocation, m, null, new ReturnValue
			{
				Type = nameof(List<SupportedDTSF>),
				Value = dtsfs
			}), LogLevel.TRACE);
			return dtsfs;
		}
	}
}
