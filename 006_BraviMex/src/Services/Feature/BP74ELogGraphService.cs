/*
 * Records periodic readings of device parameters into a comma-separated log file, using a
 * background thread. StartStopLogging toggles the recording. Starting creates a timestamped file
 * under the application data folder, loads the node-to-parameter map for the chosen channel from
 * system metadata and then launches ReadParameter. That thread writes one header row of display
 * names, then appends one row of timestamped display values per sampling period until the run flag
 * clears or the map is emptied. StopLogging is reached through the toggle or through a paused or
 * disconnected connection event; it clears the flags, aborts the thread and empties the shared
 * map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BraviMex.Models;
using MetadataServices.Metadata;
using System.ComponentModel;

namespace BraviMex.Services.Feature
{
    internal class BP74ELogGraphService : BP74EFeatureService, IBP74ELogGraphService
    {
        /// <summary>
        /// Maps each node id to the parameter ids read from that node; it is filled by
        /// ChannelDetails, iterated and locked by the logging thread, and cleared by StopLogging.
        /// </summary>
        protected Dictionary<byte, List<string>> _parameterIds;
        private bool _isRunning;
        private Thread _loggingThread;
        private int _samplingRate;
        /// <summary>
        /// True keeps the ReadParameter loop running; StartLogging sets it before starting the
        /// thread and StopLogging clears it.
        /// </summary>
        private bool stopThread;
        private string _folder;
        /// <summary>
        /// Holds the full path of the log file (folder plus file name), not just a folder; every
        /// row is appended here.
        /// </summary>
        private string _logFolder;
        private string _logFile;
        private readonly IDialogService _dialogBoxService;
        private IDialog _folderBrowseDialog;
        private DialogResult _result;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BP74ELogGraphService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _parameterIds = new Dictionary<byte, List<string>>();
            // Milliseconds between rows; replaced by StartLogging from the chosen rate in seconds.
            _samplingRate = 1000;
            IDialogService dialogService;
            if (ApplicationContext.ServiceLocator.TryGetInstance(out dialogService))
            {
                _dialogBoxService = dialogService;
            }

            (_dataService as DataService).CommService.CommServiceConnectionStatusChanged += CommService_CommServiceConnectionStatusChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CommService_CommServiceConnectionStatusChanged(object sender, Common.ECUConnectionStatus e)
        {
            if (e == Common.ECUConnectionStatus.PAUSED || e == Common.ECUConnectionStatus.DISCONNECTED)
            {
                StopLogging();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override BP74EFeature ReadInitialState()
        {
            return base.ReadInitialState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetSampleRateList()
        {
            // Sampling periods in seconds; StartLogging multiplies the chosen entry by 1000.
            return new List<string>() { "1", "2", "3", "5", "10" };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StartStopLogging(string SampleRate, string Network)
        {
            // Toggle: a running log is stopped, otherwise one is started; the return value reports
            // the new state to the caller.
            if (_isRunning)
            {
                StopLogging();
            }
            else
            {
                _isRunning = true;
                StartLogging(SampleRate, Network);
            }

            return _isRunning;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartLogging(string samplingRate, string Network)
        {
            // The file name carries the start time to the second, e.g.
            // BP7.2024-01-05_14-30-00.log, so each start normally gets its own file.
            _logFile = string.Format("BP7.{0}.log", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Torlalor Inc.\InsiteData\", @"BP7Data");
            _logFolder = Path.Combine(_folder, _logFile);
            if (!Directory.Exists(_folder))
            {
                Directory.CreateDirectory(_folder);
            }

            if (!File.Exists(_logFolder))
            { 
                // File.Create returns an open stream; disposing it at once releases the handle so
                // the later AppendText calls can open the file.
                File.Create(_logFolder).Dispose();
            }

            ChannelDetails(Network);
            // e.g. "5" gives 5000 ms; a value that is not a number makes int.Parse throw here,
            // after the map has already been loaded.
            _samplingRate = int.Parse(samplingRate) * 1000;
            stopThread = true;
            _loggingThread = new Thread(ReadParameter);
            _loggingThread.Start();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChannelDetails(string channelId)
        {
            if (_dataService is IBP74EDataService)
            {
                // Only channels whose Id equals the given network string contribute nodes, and
                // every node of a matching channel is added.
                foreach (Channel channel in _metadataService.SystemMetadata.GetSystemMetadata<BP74ESystemMetadata>("BP74_HMI_Beta_0.2").Channels)
                {
                    if (channel.Id == channelId)
                    {
                        foreach (Node node in channel.Nodes)
                        {
                            // Dictionary.Add throws on a repeated node id, so this depends on
                            // StopLogging having cleared the map since the previous start.
                            _parameterIds.Add((byte)node.Id, (node.ParameterIds.ToList()));
                        }
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopLogging()
        {
            // Clears the loop flag first so a thread between rows leaves the loop; Abort then ends
            // a thread blocked in a read or a sleep.
            stopThread = false;
            _isRunning = false;
            if (_loggingThread != null)
            {
                _loggingThread.Abort();
            }
            _parameterIds.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadParameter()
        {
            Stopwatch stopWatch = new Stopwatch();
            // With an empty map (unknown channel or no nodes) the thread writes nothing, not even
            // the header, and simply ends.
            if (_parameterIds != null && _parameterIds.Count > 0)
            {
                StringBuilder firstRow = new StringBuilder();
                firstRow.Append("Time,");
                foreach (var parameters in _parameterIds)
                {
                    byte node = parameters.Key;
                    foreach (var parameterid in parameters.Value)
                    {
                        // The header reads every parameter once from the device to get its display
                        // name; a null result becomes "NA" so the columns stay aligned with the
                        // value rows.
                        IParameter parameter = (_dataService as BP74EDataService).Read(parameterid, node, ReadWriteFlags.ReadFromDevice);
                        if (parameter != null)
                        {
                            firstRow.Append(parameter.DisplayName + ",");
                        }
                        else
                        {
                            firstRow.Append("NA" + ",");
                        }
                    }
                }
                // The header row is appended, so a file that already holds data would get a second
                // header.
                using (StreamWriter vw = File.AppendText(_logFolder))
                {
                    vw.WriteLine(firstRow.ToString());
                }
                while (stopThread)
                {
                    lock (_parameterIds)
                    {
                        // An empty map means StopLogging has cleared it, so the loop exits even if
                        // the flag has not yet been seen.
                        if (_parameterIds.Count == 0)
                        {
                            break;
                        }
                        stopWatch.Restart();
                        StringBuilder sb = new StringBuilder();
                        // The timestamp uses the invariant culture and has one-second resolution,
                        // so at a 1-second rate two rows can carry the same time.
                        sb.Append(DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture) + ",");
                        foreach (var items in _parameterIds)
                        {
                            byte nodeAddress = items.Key;
                            foreach (var paramId in items.Value)
                            {
                                IParameter paramDetails = (_dataService as BP74EDataService).Read(paramId, nodeAddress, ReadWriteFlags.ReadFromDevice);
                                if (paramDetails != null)
                                {
                                    sb.Append(paramDetails.DisplayValue + ",");
                                }
                                else
                                {
                                    sb.Append("NA" + ",");
                                }
                            }
                        }
                        using (StreamWriter sw = File.AppendText(_logFolder))
                        {
                            sw.WriteLine(sb.ToString());
                        }
                        stopWatch.Stop();
                        // The time spent reading and writing is subtracted from the period, e.g.
                        // 5000 ms minus a 1200 ms read gives a 3800 ms sleep; if the reads take
                        // longer than the period, the next row starts immediately.
                        int sleepTime = (int)(_samplingRate - stopWatch.ElapsedMilliseconds);
                        if (sleepTime > 0)
                            Thread.Sleep(sleepTime);
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string OpenLogFolder()
        {
            FileDialogContext dialogContext = new FileDialogContext
            {
                CheckFileExists = false,
                FileDialogType = FileDialogType.Open,
                FileMode = DialogFileMode.Browse,
                Filter = "Log File Folder|",
                Message = _metadataService.TranslationMetadata.Get("SelectLogFileLocation"),
                InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Torlalor Inc.\InsiteData\", @"BP7Data")
            };

            _folderBrowseDialog = _dialogBoxService.CreateDialog(dialogContext);
            _result = _folderBrowseDialog.ShowDialog();

            // Only a confirmed dialog replaces the stored path; on cancel the previous path is
            // returned unchanged.
            if (_result == DialogResult.OK)
            {
                _logFolder = dialogContext.FileName;
            }

            return _logFolder;
        }
    }
}
