/*
 * Samples a fixed set of device parameters on a background thread and appends each sample as a
 * comma-separated row to a file. StartDataLogging first builds the parameter ID list from the
 * initial state of several feature services, then starts a thread running DataLoggingHandler. The
 * handler writes one header row of display names, then loops while _isLogging is set: it reads all
 * parameters, appends a timestamped row of display values, and sleeps out the rest of the sampling
 * period. StopDataLogging clears the flag and aborts the thread. _parameterIds, _filePath,
 * _samplingRate and _isLogging are shared between the caller's thread and the logging thread.
 */
#region using

using Applications.Core;
using FendeDex.Models;
using FendeDex.Services.Feature;
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Device;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

#endregion using 

namespace FendeDex.Services
{
	/// <summary>
	/// This service provides the periodic data logging of parameters to a file
	/// </summary>
	public class DataLoggingService : GalrotecFeatureService, IDataLoggingService
	{
		#region Variables

		/// <summary>
		/// file name.
		/// </summary>
		private string _fileName;
		/// <summary>
		/// Parameter list for data logging
		/// </summary>
		protected List<string> _parameterIds;
		/// <summary>
		/// internal thread
		/// </summary>
		private Thread _thread;
		/// <summary>
		/// sampling rate
		/// </summary>
		private int _samplingRate;
		/// <summary>
		/// continue logging
		/// </summary>
		private bool _isLogging;
		/// <summary>
		/// file path
		/// </summary>
		private string _filePath;
		/// <summary>
		/// featureFactory for loading feature services
		/// </summary>
		private readonly IFeatureFactory _featureFactory;
		#endregion Variables

		#region Constructor - DataLoggingService

		/// <summary>
		/// Initializes a new instance of the DataLoggingService class.
		/// </summary>
		/// <param name="featureId"></param>
		/// <param name="dataService"></param>
		/// <param name="metadataService"></param>
		/// <param name="featureFactory"></param>
		public DataLoggingService(string featureId, IDataService dataService, IMetadataService metadataService, IFeatureFactory featureFactory)
			: base(featureId, dataService, metadataService)
		{
			// Starts empty, so a handler run before PrepareForLogging finds no IDs and writes
			// nothing; StartDataLogging replaces this list anyway.
			_parameterIds = new List<string>();
			// Default period of 1000 ms, used only if the handler runs without StartDataLogging;
			// StartDataLogging overwrites it.
			_samplingRate = 1000;
			// Holds the constructor's name as reported by reflection, and is passed as the method
			// label to every debug message this class writes, not only the constructor's.
			_fileName = MethodInfo.GetCurrentMethod().Name;
			string dbgMsg = "";
			// The argument list is built only when debug logging is enabled, which avoids creating
			// it on every construction.
			if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument { Name = "featureId", Value = featureId, Type = ConstantValues.StringType } ,
					new Argument { Name = "dataService", Value = dataService, Type = nameof(IDataService) },
					new Argument { Name = "metadataService", Value = metadataService, Type = nameof(IMetadataService) }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg, arguments));
			}
			// The feature ID passed in also becomes the feature type kept by the base class.
			this._featureType = featureId;
			// The factory is kept so that PrepareForLogging can later obtain the other feature
			// services it reads parameter IDs from.
			this._featureFactory = featureFactory;
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}
		#endregion Constructor
		#region Interfaces

		#region IDataLoggingService

		/// <summary>
		/// Start the data logging of parameters
		/// </summary>
		/// <param name="samplingRate"></param>
		/// <param name="filePath"></param>
		public void StartDataLogging(int samplingRate, string filePath)
		{
			string dbgMsg = "";
			if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument { Name = "samplingRate", Value = samplingRate, Type = ConstantValues.StringType },
					new Argument { Name = "filePath", Value = filePath, Type = ConstantValues.StringType }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg, arguments));
			}
			// Must be set before the thread starts, because WriteHeader and WriteData append to
			// this path from the logging thread.
			_filePath = filePath;
			// Fills _parameterIds on the calling thread before the logging thread exists, so the
			// handler sees the complete list; the list is a new object on each start.
			PrepareForLogging();
			// The argument is in seconds and is stored in milliseconds to match
			// Stopwatch.ElapsedMilliseconds, e.g. 2 becomes 2000 ms.
			_samplingRate = samplingRate * 1000;
			// Set before Start so the handler's while loop runs at least once.
			_isLogging = true;
			// Each call creates a new thread and keeps only the latest one in _thread, so
			// StopDataLogging can reach only that thread.
			_thread = new Thread(DataLoggingHandler);
			_thread.Start();
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}

		/// <summary>
		/// Stop the data logging of parameters
		/// </summary>
		public void StopDataLogging()
		{
			string dbgMsg = "";
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg));
			// Clearing the flag ends the loop at its next check, after the current sample has been
			// written.
			_isLogging = false;
			// _thread is null when StartDataLogging was never called.
			if (_thread != null)
			{
				_thread.Abort();
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}
		#endregion IDataLoggingService
		#endregion Interfaces
		#region Handler

		/// <summary>
		/// Data logging handler
		/// </summary>
		private void DataLoggingHandler()
		{
			string dbgMsg = "";
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg));
			Stopwatch stopwatch = new Stopwatch();
			// With no parameter IDs, neither the header nor any data row is written, and the
			// handler ends at once.
			if (_parameterIds != null && _parameterIds.Count > 0)
			{
				List<string> bufferedReads = null;
				// The header needs its own read of all parameters to get their display names; the
				// buffer is passed by reference so the read can fill it.
				WriteHeader(ref bufferedReads);
				while (_isLogging == true)
				{
					// The loop locks on the list object itself; code that changes the list while
					// holding the same lock cannot interleave with a sample.
					lock (_parameterIds)
					{
						// Stops the thread if the list has been emptied since the check above.
						if (_parameterIds.Count == 0)
							return;

						stopwatch.Restart();
						// The buffer is reset so each sample starts from a fresh read rather than
						// from the previous one's results.
						bufferedReads = null;
						// The data service is cast on each read, so it must be a
						// GalrotecDataService.
						IParameterGroup parameters = (_dataService as GalrotecDataService).Read(_parameterIds, ref bufferedReads, ReadWriteFlags.None);

						// Columns follow the order of the returned group, which the header is
						// assumed to share because both come from the same ID list.
						WriteData(parameters);

						stopwatch.Stop();
						// The stopwatch covers only the read and the write, so the sleep keeps the
						// start of each sample about one period apart.
						ManageSamplingRate(stopwatch);
					}
				}
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}

		/// <summary>
		/// ManageSamplingRate
		/// </summary>
		/// <param name="stopwatch"></param>
		private void ManageSamplingRate(Stopwatch stopwatch)
		{
			string dbgMsg = "";
			if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument { Name = "stopwatch", Value = stopwatch, Type = "Stopwatch" }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg, arguments));
			}
			// Example: with a 2000 ms period and a sample taking 350 ms, the delay is 1650 ms.
			var delay = (int)(_samplingRate - stopwatch.ElapsedMilliseconds);
			// When reading and writing take longer than the period, the delay is zero or negative,
			// no sleep happens and the next sample starts at once.
			if (0 < delay)
			{
				Thread.Sleep(delay);
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}
		/// <summary>
		/// WriteHeader
		/// </summary>
		/// <param name="reads"></param>
		private void WriteHeader(ref List<string> reads)
		{
			string dbgMsg = "";
			if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument { Name = "reads", Value = reads, Type = ConstantValues.StringType }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg, arguments));
			}
			StringBuilder builder = new StringBuilder();
			// The first column holds the timestamp written by WriteData; every row, header
			// included, ends with a trailing comma.
			builder.Append("Time,");
			// Each ID becomes one column in list order; the same ID listed twice gives two
			// columns.
			foreach (IParameter parameter in (_dataService as GalrotecDataService).Read(_parameterIds, ref reads, ReadWriteFlags.None))
			{
				// A null entry still takes a column as "N/A", so the header keeps the same number
				// of columns as the data rows.
				if (parameter != null)
					builder.Append(parameter.DisplayName + ",");
				else
					builder.Append("N/A,");
			}
			// AppendText creates the file if it does not exist; an existing file keeps its
			// content, so a restart adds a new header below the old rows.
			using (StreamWriter writer = File.AppendText(_filePath))
			{
				writer.WriteLine(builder.ToString());
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}

		/// <summary>
		/// WriteData
		/// </summary>
		/// <param name="parameters"></param>
		private void WriteData(IParameterGroup parameters)
		{
			string dbgMsg = "";
			if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument { Name = "parameters", Value = parameters, Type = "IParameterGroup" }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg, arguments));
			}
			StringBuilder builder = new StringBuilder();
			// Local time with four fractional-second digits, formatted with the invariant culture
			// so the separators do not depend on regional settings.
			builder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture) + ",");
			// A null parameter is written as "N/A" so the values stay aligned under the header's
			// columns.
			foreach (IParameter parameter in parameters)
			{
				if (parameter != null)
					builder.Append(parameter.DisplayValue + ",");
				else
					builder.Append("N/A,");
			}
			// The file is opened and closed for every row, so it is not held open between samples.
			using (StreamWriter writer = File.AppendText(_filePath))
			{
				writer.WriteLine(builder.ToString());
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}
		#endregion Handler
		#region Common

		/// <summary>
		/// PrepareForLogging
		/// </summary>
		private void PrepareForLogging()
		{
			string dbgMsg = "";
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.START_OF_METHOD, _fileName, dbgMsg));
			// The previous list is replaced, not cleared, so a handler still holding the old list
			// is not affected.
			_parameterIds = new List<string>();
			// Each feature service comes from the factory with the shared data and metadata
			// services, and its initial state is read; every named section must exist in that
			// state, since the result of Find is used directly.
			GalrotecFeature instance = ((IGalrotecFeatureService)(GalrotecFeatureService)_featureFactory.Get(GalrotecDBConstants.FCCSYSTEM, _dataService, _metadataService)).ReadInitialState();
			// get configured features parameters
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.FCC).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.FCCINFO).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.FCCSSA).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.FCCSSB).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());

			// Same pattern for the second service: a status section follows each of the three main
			// sections.
			instance = ((IGalrotecFeatureService)(GalrotecFeatureService)_featureFactory.Get(GalrotecDBConstants.SSA, _dataService, _metadataService)).ReadInitialState();
			// FCPM1
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAFCPMA1).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAFCPMA1STATUS).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			// FCPM2
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAFCPMA2).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAFCPMA2STATUS).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			//FCPM3
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAFCPMA3).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAFCPMA3STATUS).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());


			// Mirrors the block above with the matching sections of the next feature service.
			instance = ((IGalrotecFeatureService)(GalrotecFeatureService)_featureFactory.Get(GalrotecDBConstants.SSB, _dataService, _metadataService)).ReadInitialState();
			// FCPM1
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBFCPMB1).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBFCPMB1STATUS).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			// FCPM2
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBFCPMB2).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBFCPMB2STATUS).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			//FCPM3
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBFCPMB3).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBFCPMB3STATUS).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());

			// This service adds four status sections, enabling flags for both strings and both
			// batteries.
			instance = ((IGalrotecFeatureService)(GalrotecFeatureService)_featureFactory.Get(GalrotecDBConstants.OCB, _dataService, _metadataService)).ReadInitialState();
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAOCBSTATUSSTRINGENABLE).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSAOCBSTATUSBATTARYENABLE).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBOCBSTATUSSTRINGENABLE).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());
			_parameterIds.AddRange(instance.Sections.Find(o => o.ID == GalrotecDBConstants.SSBOCBSTATUSBATTARYENABLE).Rows.Where(o => o.Parameter != null).Select(o => o.Parameter.ID).ToList());

			// Rows whose parameter has a null or empty ID are dropped here; duplicates are kept
			// and each gives its own column.
			_parameterIds.RemoveAll(o => string.IsNullOrEmpty(o));
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_DEBUG_LOG_LEVEL, LoggingMessages.END_OF_METHOD, _fileName, dbgMsg));
			return;
		}
		#endregion Common
	}
}
