/*
 * Polls one of six nodes on a worker thread and registers the parameters it watches.
 * SystemHydrognIDChange stops any running poll and clears the monitor service. It then loads the
 * node's parameter IDs from three sections of _feature, registers them, and optionally starts
 * polling for the node's index. The worker loop sends two fixed eight-byte requests to an address
 * derived from that index, then sleeps for the sampling interval, until _continueReading is
 * cleared or a newer thread replaces it. ReadCellVoltages starts or stops polling using the lists
 * already loaded, and WriteFingerStatus forwards a value dictionary to the data service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using Applications.Core;

using Common;
using Common.Models;

using BaseServices;
using BaseServices.Models;
using BaseServices.Services;

using MetadataServices.Metadata;

using FendeDex.Models;
using FendeDex.Services.Feature;

namespace FendeDex.Services
{
    /// <summary>
    /// A node must be selected through SystemHydrognIDChange before ReadCellVoltages can start
    /// anything, because starting requires _gasConcentrationIDList to be set.
    /// </summary>
    public class FCVMService : GalrotecFeatureService, IFCVMService, IGalrotecFeatureService, IFeatureService, INotifyPropertyChanged
    {

        /// <summary>
        /// Holds milliseconds once ReadingCellVoltageData sets it to the given rate times 1000. The
        /// worker reads it at every sleep, so a value set through this property takes effect after
        /// the current sleep.
        /// </summary>
        public int _samplingRate { get; set; }

        /// <summary>
        /// Shared between the calling thread and the worker, which checks it before each cycle.
        /// Because the setter is public, outside code can also stop polling by setting it false.
        /// </summary>
        public bool _continueReading { get; set; }

        public Dictionary<string, object> _fingerStatusValues;

        /// <summary>
        /// Node index from 0 to 5, stored before the worker starts and read by it on every cycle.
        /// </summary>
        private int _hydrogenID;
        /// <summary>
        /// Identity of the one loop allowed to keep running, compared against Thread.CurrentThread
        /// inside the loop.
        /// </summary>
        private Thread _backgroundThread;
        private List<string> _cellVoltageIDList;
        private List<string> _cellStatusIDList;
        /// <summary>
        /// Stays null until a recognized node is selected, and its null check in
        /// ReadingCellVoltageData decides whether polling may start.
        /// </summary>
        private List<string> _gasConcentrationIDList;

        /// <summary>
        /// Used as the class name in every log line, and also as the method name for the
        /// constructor's entry and exit lines.
        /// </summary>
        private string fCVMServiceFormName = "FCVMService";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FCVMService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {

            _fingerStatusValues = new Dictionary<string, object>();

            string MethodName = fCVMServiceFormName;

            // The argument list is built only when level L6 is enabled, while the exit line below
            // is written in every case.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "featureId", Value = featureId, Type = "String" });
                argumentList.Add(new Argument() { Name = "dataService", Value = dataService, Type = "dataService" });
                argumentList.Add(new Argument() { Name = "metadataService", Value = metadataService, Type = "metadataService" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));

            }

            // _featureType takes the same featureId that was passed to the base constructor.
            _featureType = featureId;

            // Polling stays off until a node is selected with reading requested.
            _continueReading = false;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                   MethodName));

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteFingerStatus(Dictionary<string, object> values)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "values", Value = values, Type = "Dictionary<string, object>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));
            }

            // The whole dictionary goes to the data service in one call with ReadWriteFlags.None.
            _dataService.Write(values, ReadWriteFlags.None);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                MethodName));

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SystemHydrognIDChange(string node, int samplingRate, bool readCellVoltage)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "node", Value = node, Type = "String" });
                argumentList.Add(new Argument() { Name = "samplingRate", Value = samplingRate, Type = "Int32" });
                argumentList.Add(new Argument() { Name = "readCellVoltage", Value = readCellVoltage, Type = "Bool" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));
            }


            // Stopping first lets a running loop end after its current sleep before the lists are
            // replaced. Clearing the monitor service drops the previous node's parameters, so only
            // the new node's IDs are monitored.
            StopReadingCellVoltageData();
            InternalMonitorService.Clear();

            // Maps node A1 to index 0 through B3 to index 5. Each node has its own cell-voltage
            // section, while the status and finger sections are shared by A1 to A3 and by B1 to
            // B3. Any other node, null included, matches no case and leaves polling stopped with
            // no monitors. Each section ID must exist in _feature.Sections, since FirstOrDefault
            // yields null otherwise and reading Rows then throws.
            switch (node)
            {
                case "A1":

                    // Takes the parameter ID of every row in the section, keeping row order.
                    _cellVoltageIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOTAGEVALUESA1).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellVoltageIDList);

                    _cellStatusIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEA1A2A3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellStatusIDList);

                    _gasConcentrationIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEA1A2A3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_gasConcentrationIDList);

                    // Index 0 becomes _hydrogenID. When readCellVoltage is false, the monitors
                    // stay registered but no polling thread starts.
                    ReadingCellVoltageData(0, samplingRate, readCellVoltage);

                    break;

                case "A2":

                    _cellVoltageIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOTAGEVALUESA2).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellVoltageIDList);

                    _cellStatusIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEA1A2A3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellStatusIDList);

                    _gasConcentrationIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEA1A2A3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_gasConcentrationIDList);

                    // Index 1 gives the request address 209.
                    ReadingCellVoltageData(1, samplingRate, readCellVoltage);

                    break;

                case "A3":

                    _cellVoltageIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOTAGEVALUESA3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellVoltageIDList);

                    _cellStatusIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEA1A2A3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellStatusIDList);

                    _gasConcentrationIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEA1A2A3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_gasConcentrationIDList);

                    // Index 2 gives the request address 210.
                    ReadingCellVoltageData(2, samplingRate, readCellVoltage);

                    break;

                case "B1":

                    _cellVoltageIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOTAGEVALUESB1).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellVoltageIDList);

                    _cellStatusIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEB1B2B3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellStatusIDList);

                    _gasConcentrationIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEB1B2B3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_gasConcentrationIDList);

                    // Index 3 gives the request address 211.
                    ReadingCellVoltageData(3, samplingRate, readCellVoltage);

                    break;

                case "B2":

                    _cellVoltageIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOTAGEVALUESB2).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellVoltageIDList);

                    _cellStatusIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEB1B2B3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellStatusIDList);

                    _gasConcentrationIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEB1B2B3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_gasConcentrationIDList);

                    // Index 4 gives the request address 212.
                    ReadingCellVoltageData(4, samplingRate, readCellVoltage);

                    break;

                case "B3":

                    _cellVoltageIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOTAGEVALUESB3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellVoltageIDList);

                    _cellStatusIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEB1B2B3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_cellStatusIDList);

                    _gasConcentrationIDList = _feature.Sections.FindAll(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEB1B2B3).FirstOrDefault().Rows.Select(o => o.Parameter.ID).ToList();
                    AddMonitors(_gasConcentrationIDList);

                    // Index 5 gives the request address 213, the highest of the six.
                    ReadingCellVoltageData(5, samplingRate, readCellVoltage);

                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                   MethodName));

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopReadingCellVoltageData()
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                   MethodName));
            // Only the flag is cleared, and the caller returns at once. The worker leaves at its
            // next loop check, which comes at most one sampling interval later.
            _continueReading = false;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                 MethodName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReadingCellVoltageData(int hydrogenId, int samplingRate, bool readCellVoltagebtn)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "hydrogenId", Value = hydrogenId, Type = "Int32" });
                argumentList.Add(new Argument() { Name = "samplingRate", Value = samplingRate, Type = "Int32" });
                argumentList.Add(new Argument() { Name = "readCellVoltagebtn", Value = readCellVoltagebtn, Type = "Bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));
            }

            // A non-null list means SystemHydrognIDChange ran earlier for a recognized node.
            // Without one, a call with readCellVoltagebtn true does nothing.
            if (readCellVoltagebtn && this._gasConcentrationIDList != null)
            {
                _hydrogenID = hydrogenId;
                // Thread.Sleep takes milliseconds, so a rate of 2 gives a 2000 ms pause. A rate of
                // 0 makes the loop run without pause. A rate of -1 gives -1000, for which
                // Thread.Sleep throws ArgumentOutOfRangeException on the worker. Rates above
                // 2147483 overflow int.
                _samplingRate = samplingRate * 1000;
                _continueReading = true;
                // Each call starts a new thread and overwrites the reference to the old one
                // without joining it; the old loop ends at its next check, as it is no longer
                // the current thread, even when the flag is set true again.
                _backgroundThread = new Thread(this.ReadingCellVoltageFingerHandler);
                _backgroundThread.Start();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                   MethodName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReadingCellVoltageFingerHandler()
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                  MethodName));

            // Both checks must hold. Clearing the flag ends the loop, and so does starting a newer
            // thread, which makes this one stale.
            while (_continueReading && _backgroundThread == Thread.CurrentThread)
            {
                // Each cycle sends the cell-voltage request and then the finger request to the
                // same node, back to back, before sleeping. The first pair therefore goes out as
                // soon as the thread starts.
                ReadCellVoltage(_hydrogenID);
                ReadFingers(_hydrogenID);
                // The stop checks run only after this sleep returns, so a long interval delays
                // shutdown by up to that length.
                Thread.Sleep(_samplingRate);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                   MethodName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadCellVoltage(int nodeID)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "nodeID", Value = nodeID, Type = "Int32" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));
            }

            // The address is 208 plus the index, turned into text and parsed back, so index 3
            // yields 211. An index below -208 gives a negative string, for which Convert.ToUInt32
            // throws OverflowException.
            string address = Convert.ToString(208 + nodeID);

            // A fixed payload, sent with 0x00 as the second argument. The cast requires the
            // constructor's IDataService to be a GalrotecDataService, otherwise it throws
            // InvalidCastException.
            byte[] byteData = new byte[8] { 0x01, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            ((GalrotecDataService)this._dataService).Write(Convert.ToUInt32(address),0x00, byteData);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                  MethodName));

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFingers(int nodeID)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "nodeID", Value = nodeID, Type = "Int32" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));
            }

            // Uses the same address rule as ReadCellVoltage, so both requests in a cycle reach the
            // same node.
            string address = Convert.ToString(208 + nodeID);

            // Differs from the cell-voltage payload, but is written through the same cast and call
            // with the same 0x00 argument.
            byte[] byteData = new byte[8] { 0x01, 0x02, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00 };
            ((GalrotecDataService)this._dataService).Write(Convert.ToUInt32(address), 0x00, byteData);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                  MethodName));

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadCellVoltages(int hydrogenId, int samplingRate, bool readCellVoltage)
        {

            string MethodName = MethodInfo.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "hydrogenId", Value = hydrogenId, Type = "Int32" });
                argumentList.Add(new Argument() { Name = "samplingRate", Value = samplingRate, Type = "Int32" });
                argumentList.Add(new Argument() { Name = "readCellVoltage", Value = readCellVoltage, Type = "Bool" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));

            }


            // True passes the index straight through, not a node name. It reuses the lists and
            // monitors from the last node selection and registers nothing new. Calling it while
            // polling is running starts a replacement thread. False only clears the flag.
            if (readCellVoltage)
            {
                ReadingCellVoltageData(hydrogenId, samplingRate, readCellVoltage);
            }
            else
            {
                StopReadingCellVoltageData();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                 MethodName));

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddMonitors(List<string> ids)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6))
            {
                List<Argument> argumentList = new List<Argument>();

                argumentList.Add(new Argument() { Name = "ids", Value = ids, Type = "List<String>" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Entry", fCVMServiceFormName,
                    MethodName, argumentList));

            }

            // IDs are registered one at a time in list order, and a null list throws at the
            // foreach.
            foreach (var id in ids)
            {
                InternalMonitorService.AddParameter(id);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6, "Exit", fCVMServiceFormName,
                  MethodName));

        }
    }


}
