/*
 * Simulates an ECU connection from an XML file of parameter values. OpenConnection resolves the
 * file path from a template, and ReadMetadata deserializes the file, unpacking it first through
 * the conversions wrapper for comm types other than J2534 and Simulated. ApplyMetadata then loads
 * translations and fills an in-memory parameter dictionary before marking the service connected.
 * Reads and writes work only against that dictionary, keyed by parameter id, so they find nothing
 * until an open has succeeded. CloseConnection clears the dictionary, controller and path so the
 * next open resolves the template again, while suspend and resume only change IsConnected and
 * raise the status event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Applications.Core;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Services;
using SimServices.Models;

namespace SimServices.Services.Comms
{
    public class SimCommService : ObservableObject, ICommService
    {
        /// <summary>
        /// Null until ApplyMetadata completes and again after CloseConnection; ReadBroadcast takes
        /// its response CAN id from here.
        /// </summary>
        public Controller Controller { get { return this._controller; } }

        public bool IsConnected
        {
            get { return this._isConnected; }
            // The status event is not raised here; each caller that changes this raises
            // CommServiceConnectionStatusChanged itself, after the change.
            set { this.SetPropertyValue<bool>(ref this._isConnected, value); }
        }

        /// <summary>
        /// Stays null until SetMetadataService is called; otherwise ApplyMetadata creates one from
        /// the working directory and the controller's system type and id on the first open, and
        /// keeps it for later opens.
        /// </summary>
        public MetadataServices.Metadata.IMetadataService MetadataService { get; private set; }
            = null;

        /// <summary>
        /// Used only for comm types other than J2534 and Simulated, to extract the packed sim file;
        /// the constructor substitutes a new wrapper when none is given.
        /// </summary>
        private Common.ConversionsWrapper Conversions { get; set; }

        public event EventHandler<Common.ECUConnectionStatus> CommServiceConnectionStatusChanged;

        public SimCommService(
            string workingDir,
            List<ICommsConfiguration> commsConfigurations,
            ConversionsWrapper wrapper = null)
        {
            // The template string doubles as a marker: ResolveSimFilePath formats the path only
            // while it still equals this exact text (ignoring case), so it must match the literal
            // there and in CloseConnection.
            this._simFilePath = "Template_SimFile_{0}_{1}.xml";
            this._workingDir = workingDir;
            this._commsConfigurations = commsConfigurations;
            this.Conversions = wrapper ?? new ConversionsWrapper();
        }

        /// <summary>
        /// Sets the metadata service to use for reading and writing parameters
        /// </summary>
        /// <param name="metadataService">The metadata service to use</param>
        public void SetMetadataService(IMetadataService metadataService)
        {
            this.MetadataService = metadataService;
        }

        /// <summary>
        /// Sets the conversions wrapper used to extract simulator files
        /// </summary>
        /// <param name="wrapper">The conversions wrapper to use</param>
        public void SetConversionsWrapper(ConversionsWrapper wrapper)
        {
            // Unlike the constructor, a null is stored as given; for a packed file the extract
            // call then throws inside ReadMetadata, which logs it and reports metadata not found.
            this.Conversions = wrapper;
        }

        public void CloseConnection()
        {
            // Null-conditional because CloseConnection may come before any open, when the
            // dictionary was never created.
            this.UnderlyingDictionary?.Clear();
            this.UnderlyingDictionary = null;
            this._controller = null;
            // Resetting to the template makes the next OpenConnection resolve a path for its own
            // controller and drops any override.
            this._simFilePath = "Template_SimFile_{0}_{1}.xml";

            // State is cleared before the Disconnected event fires, so handlers already see
            // IsConnected false and a null Controller.
            this.IsConnected = false;
            this.OnConnectionStatusChanged(ECUConnectionStatus.Disconnected);
        }

        public virtual void SuspendConnection()
        {
            // The dictionary and controller are kept, so ResumeConnection needs no file read;
            // reads and writes keep working while suspended because they check only the
            // dictionary.
            this.IsConnected = false;
            this.OnConnectionStatusChanged(ECUConnectionStatus.Suspended);
        }

        public virtual async Task<ICommsResult> ResumeConnection()
        {
            // The result is success whatever the state; the returned task completes only after
            // MarkResumed has set IsConnected and raised Resumed on the thread pool.
            CommsResult commsResult = new CommsResult(true);
            await Task.Run(() => this.MarkResumed());
            return commsResult;
        }

        public RoutineResponse Execute(string id, Dictionary<string, Common.Models.ParameterValue> args)
        {
            // Routines are not simulated: any id and arguments get a success response with return
            // code 0.
            return new RoutineResponse { IsSuccesful = true, ReturnCode = 0 };
        }

        public void OverrideSimulatorFile(string filePath)
        {
            // The factory hands on the controller's override, which is null unless one was set;
            // the template path then stays.
            this._simFilePath = filePath ?? this._simFilePath;
        }

        public virtual async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            // A null controller is reported as a result rather than thrown; file errors also come
            // back as results from ReadMetadata.
            if (controller == null)
            {
                return new CommsResult(CommsErrorCode.BusNotOperational);
            }

            // Must run before ReadMetadata, which reads only _simFilePath.
            this.ResolveSimFilePath(controller);
            
            return await this.ReadMetadata(controller, cancellationToken);
        }

        public bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            return true;
        }

        private async Task<ICommsResult> ReadMetadata(Controller controller, CancellationToken cancellationToken)
        {
            try
            {
                // A missing file is reported without logging; any other failure below is logged
                // and mapped to the same code by the general catch.
                if (!File.Exists(this._simFilePath))
                {
                    return new CommsResult(CommsErrorCode.MetadataForControllerNotFound);
                }

                XmlSerializer SimMetadataSerializer = new XmlSerializer(typeof(SimMetadata));
                string TempFile = string.Empty;
                FileStream fileStream;
                if (controller.CommType == CommType.J2534 || controller.CommType == CommType.Simulated)
                {
                    fileStream = new FileStream(this._simFilePath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    // Other sim files are packed (a saved image, J2534 or Simulated, is plain); the extracted temp file is deleted after
                    // reading so repeated opens do not leave copies behind.
                    TempFile = this.Conversions.ExtractStringFromDatFile(this._simFilePath, "SimFile.xml");
                    fileStream = new FileStream(TempFile, FileMode.Open, FileAccess.Read);
                }
                    
                // SimMetadata's XML layout must match the file; if it does not, this throws and
                // the open reports MetadataForControllerNotFound.
                SimMetadata deSerialized = (SimMetadata)SimMetadataSerializer.Deserialize(fileStream);
                // Closed before the deletes below so the file is no longer held open when it is
                // removed.
                fileStream.Close();

                if (controller.CommType == CommType.J2534 || controller.CommType == CommType.Simulated)
                {
                    // A saved image is unpacked into a folder of its own, which is removed once it
                    // is read; a template read from the working directory stays, with the directory.
                    if (Path.GetFullPath(this._simFilePath) != Path.GetFullPath(Path.Combine(this._workingDir, Path.GetFileName(this._simFilePath))))
                        Directory.Delete(Path.GetDirectoryName(this._simFilePath), true);
                }
                else
                {
                    File.Delete(TempFile);
                }

                // Cancellation is checked only after the file has already been read and deleted,
                // so a cancelled open still consumes a saved image's folder or the extracted temp file.
                if (cancellationToken.IsCancellationRequested)
                    cancellationToken.ThrowIfCancellationRequested();

                // Hook for subclasses; the base does nothing. It runs before ApplyMetadata, so it
                // sees the metadata before the dictionary is built and before the service reports
                // connected.
                this.ExtractDTCDataFromMetadata(deSerialized);

                // Awaited inside the try, so failures in ApplyMetadata, such as a token cancelled
                // before its Task.Run starts, are mapped by the catches below too.
                return await this.ApplyMetadata(controller, deSerialized, cancellationToken);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                // Cancellation is logged as a warning like other failures but gets its own result
                // code.
                MsgLogger.Instance.Log(operationCanceledException, LogLevel.Warning);
                return new CommsResult(CommsErrorCode.ControllerOperationCancelled);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Warning);
                return new CommsResult(CommsErrorCode.MetadataForControllerNotFound);
            }
        }

        protected virtual void ExtractDTCDataFromMetadata(SimMetadata metadata)
        {
            
        }

        private async Task<ICommsResult> ApplyMetadata(Controller controller, SimMetadata metadata, CancellationToken cancellationToken)
        {
            // Null-conditional here, unlike in the LanguageCode property, so a null configuration
            // list falls back to the default language.
            var languageConfiguration = this._commsConfigurations?.FirstOrDefault(r
                => r.ConfigurationType == CommsConfigurationType.Standard);
            // 0 is the fallback when there is no Standard configuration or it has no LanguageCode
            // entry.
            LanguageCode LanguageCode = 0;
            if (languageConfiguration != null &&
                ((Dictionary<string, object>)languageConfiguration.ConfigurationValues).ContainsKey("LanguageCode"))
            {
                LanguageCode =
                    (LanguageCode)((Dictionary<string, object>)languageConfiguration.ConfigurationValues)["LanguageCode"];
            }

            if (this.MetadataService == null)
            {
                this.MetadataService = new MetadataService(this._workingDir, controller.SystemType, controller.SystemId);
            }

            // Translations load on every open, even for a metadata service supplied from outside
            // or kept from an earlier open, so a language change takes effect on the next open.
            this.MetadataService.TranslationMetadata.Load(LanguageCode);
            this.MetadataService.UnitTranslationMetadata.Load(LanguageCode);

            // A fresh dictionary on each open replaces any earlier one, so values written before a
            // reopen are lost.
            this.UnderlyingDictionary = new Dictionary<string, ParameterValue>();

            // _controller, IsConnected and the Connected event are set only after every parameter
            // has been added, so handlers see a complete dictionary; the event is raised on a
            // thread-pool thread.
            await Task.Run(() =>
            {
                foreach (SimParameter pv in metadata.Parameters)
                {
                    this.AddParameter(pv);
                }

                this._controller = controller;
                this.IsConnected = true;
                this.OnConnectionStatusChanged(ECUConnectionStatus.Connected);
            }, cancellationToken);
            

            return new CommsResult(true);
        }

        public bool CheckParameterReadSuccess(string id, bool useCachedIfAvailable = true)
        {
            return true;
        }

        /// <summary>
        /// Normalises an entry before storing it: a non-empty DataIdentifier replaces ID, and the
        /// type names txt, string, inline and text in any case become "text". For example, ID "P1",
        /// DataIdentifier "0xF190" and Type "TXT" are stored under "0xF190" with Type "text". Any
        /// exception, such as a null ID used as a key, is logged and only that entry is skipped.
        /// </summary>
        private void AddParameter(SimParameter paramValue)
        {
            try
            {
                if (paramValue?.DataIdentifier != null)
                {
                    if (paramValue?.DataIdentifier != "")
                    {
                        paramValue.ID = paramValue.DataIdentifier;
                    }
                }

                if (paramValue?.Type != null)
                {
                    if (paramValue?.Type.Equals("txt", StringComparison.InvariantCultureIgnoreCase) == true ||
                        paramValue?.Type.Equals("string", StringComparison.InvariantCultureIgnoreCase) == true ||
                        paramValue?.Type.Equals("inline", StringComparison.InvariantCultureIgnoreCase) == true ||
                        paramValue?.Type.Equals("text", StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        paramValue.Type = "text";
                    }
                }

                // The first entry for an id wins; later duplicates, including those made equal by
                // the DataIdentifier swap, are ignored.
                if (paramValue != null && !this.UnderlyingDictionary.ContainsKey(paramValue.ID))
                {
                    this.UnderlyingDictionary.Add(paramValue.ID, this.ConvertToParameterValue(paramValue));
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Warning);
            }
        }

        private void ResolveSimFilePath(Controller controller)
        {
            // The path is only expanded while it still equals the template; a path set by
            // OverrideSimulatorFile or a previous open is used unchanged. For example, SystemType
            // "abc" and CommType J2534 give "Template_SimFile_ABC_J2534.xml" under the working
            // directory; the simulator, whose value has several names, always gives its packed name,
            // "Template_SimFile_ABC_Simulator.xml".
            if (this._simFilePath.Equals("Template_SimFile_{0}_{1}.xml", StringComparison.InvariantCultureIgnoreCase))
            {
                this._simFilePath = Path.Combine(this._workingDir, string.Format(this._simFilePath, controller.SystemType.ToString().ToUpper(), controller.CommType == CommType.Simulator ? nameof(CommType.Simulator) : controller.CommType.ToString()));
            }
        }

        /// <summary>
        /// Types that do not parse leave the value with no Type or Value set, only its Id.
        /// Multiplex, Collection and Group types convert their Elements recursively; a Collection with no value holds
        /// its elements as its value too, as a read of records (the audit trail) gives them.
        /// </summary>
        protected ParameterValue ConvertToParameterValue(SimParameter paramValue)
        {
            ParameterValue parameterValue = new ParameterValue((byte[])null);
            parameterValue.Id = paramValue.ID;
            ValueDataType tValue;
            // Parsing ignores case, so "text" or "bytearray" match enum names whatever their
            // capitalisation; numeric strings parse too, as enum values.
            if (Enum.TryParse<ValueDataType>(paramValue.Type, true, out tValue))
            {
                parameterValue.Type = tValue;
                if (parameterValue.Type == ValueDataType.Multiplex || parameterValue.Type == ValueDataType.Collection || parameterValue.Type == ValueDataType.GROUP)
                {
                    parameterValue.Elements = new List<ParameterValue>();
                    // A container type with null Elements throws here; the exception reaches
                    // AddParameter, which logs it and skips the whole top-level parameter.
                    foreach (SimParameter item in paramValue.Elements)
                    {
                        parameterValue.Elements.Add(this.ConvertToParameterValue(item));
                    }
                }
                // A stored value is kept as read, so a ByteArray one stays as text until Read
                // converts it. A Collection with no value gets a new ParameterValue that shares
                // this same Elements list object; Multiplex and GROUP with no value stay null.
                parameterValue.Value = (object)paramValue.Value ?? (parameterValue.Type == ValueDataType.Collection ? new ParameterValue(paramValue.ID, tValue, null) { Elements = parameterValue.Elements } : null);
            }
            return parameterValue;
        }

        /// <summary>
        /// The simulated system is the only sender: its stored value, keyed by its response CAN id.
        /// </summary>
        public Dictionary<uint, ParameterValue> ReadBroadcast(string id, bool useCachedIfAvailable = true)
        {
            // An unknown id gives an empty dictionary rather than null; with no controller the key
            // is 0.
            var value = this.Read(id, useCachedIfAvailable);
            return value == null ? new Dictionary<uint, ParameterValue>() : new Dictionary<uint, ParameterValue> { { this._controller?.ResponseCANID ?? 0, value } };
        }

        public List<ParameterValue> Read(List<string> ids)
        {
            var result = new List<ParameterValue>();
            foreach (var pid in ids)
            {
                ParameterValue value;

                // Ids not in the dictionary are dropped, so the result can be shorter than ids and
                // positions need not line up with the request.
                if (this.UnderlyingDictionary != null && this.UnderlyingDictionary.TryGetValue(pid, out value))
                {
                    // Read by id, so a byte array held as hex text comes back as bytes here too.
                    result.Add(this.Read(pid));
                }
            }

            return result;
        }

        public ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            ParameterValue value;

            if (this.UnderlyingDictionary != null && this.UnderlyingDictionary.TryGetValue(id, out value))
            {
                // The bytes are written back into the stored value, so the conversion happens on
                // the first read only; later reads find a byte array and skip it. Text "0A-FF-10"
                // becomes {10, 255, 16}; a part that is not hex throws out of Read.
                if (value.Type == ValueDataType.ByteArray)
                {
                    string ByteArrString = value.Value as string;

                    if (ByteArrString != null)
                    {
                        byte[] ByteArr = ByteArrString.Split('-').Select(c => Convert.ToByte(c, 16)).ToArray();
                        value.Value = ByteArr;
                    }
                }

                // The stored object itself is returned, so changes a caller makes to it show in
                // later reads.
                return value;
            }

            return null;
        }

        public List<IParameterReadResult> ReadEx(List<string> ids)
        {
            throw new NotSupportedException();
        }

        public IParameterReadResult ReadEx(string id, bool useCachedIfAvailable = true)
        {
            throw new NotSupportedException();
        }

        public List<string> Write(Dictionary<string, ParameterValue> values)
        {
            var result = new List<string>();

            // Only ids already loaded from the sim file can be written; unknown ids are returned
            // so the caller sees which were rejected, and before an open every id is rejected. The
            // given object is stored as is, with no type check.
            foreach (var key in values.Keys)
            {
                if (this.UnderlyingDictionary != null && this.UnderlyingDictionary.ContainsKey(key))
                {
                    this.UnderlyingDictionary[key] = values[key];
                }
                else
                {
                    result.Add(key);
                }
            }

            return result;
        }

        public List<IParameterOperationResult> WriteEx(Dictionary<string, ParameterValue> values)
        {
            throw new NotSupportedException();
        }

        public string Write(string id, ParameterValue value)
        {
            // Returns null on success and the id itself on rejection, matching the list form.
            if (this.UnderlyingDictionary != null && this.UnderlyingDictionary.ContainsKey(id))
            {
                this.UnderlyingDictionary[id] = value;
                return null;
            }
            else
            {
                return id;
            }
        }

        public IParameterOperationResult WriteEx(string id, ParameterValue value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing to release here; the dictionary is cleared only by CloseConnection.
        /// </summary>
        public void Teardown()
        {
        }

        /// <summary>
        /// Reports the simulated controller as reachable even when not connected.
        /// </summary>
        public bool PingController()
        {
            return true;
        }

        private void OnConnectionStatusChanged(ECUConnectionStatus status)
        {
            // Raised synchronously on the calling thread, which after an open or resume is a
            // thread-pool thread.
            CommServiceConnectionStatusChanged?.Invoke(this, status);
        }

        private void MarkResumed()
        {
            this.IsConnected = true;
            this.OnConnectionStatusChanged(ECUConnectionStatus.Resumed);
        }

        /// <summary>
        /// Reads and writes the LanguageCode entry of the first Standard configuration, the entry
        /// ApplyMetadata reads on each open, so a change applies from the next open. Setting it
        /// with no Standard configuration does nothing.
        /// </summary>
        public LanguageCode LanguageCode
        {
            get 
            {
                var languageConfiguration = this._commsConfigurations.FirstOrDefault(r 
                    => r.ConfigurationType == CommsConfigurationType.Standard);
                if (languageConfiguration != null)
                {
                    return (LanguageCode)((Dictionary<string, object>)languageConfiguration.ConfigurationValues)["LanguageCode"];
                }
                return default(LanguageCode);
            }
            set
            {
                var languageConfiguration = this._commsConfigurations.FirstOrDefault(r
                    => r.ConfigurationType == CommsConfigurationType.Standard);
                if (languageConfiguration != null)
                {
                    ((Dictionary<string, object>)languageConfiguration.ConfigurationValues)["LanguageCode"] = value;
                }
            }
        }

        private Controller _controller;

        /// <summary>
        /// Parameter id to current value; null before the first open and after CloseConnection, and
        /// every read and write checks for that.
        /// </summary>
        private Dictionary<string, ParameterValue> UnderlyingDictionary;

        private bool _isConnected;

        private readonly string _workingDir;
        /// <summary>
        /// Holds the template, an override or a resolved full path; protected so subclasses can
        /// read or set it.
        /// </summary>
        protected string _simFilePath;
        protected readonly List<ICommsConfiguration> _commsConfigurations;
    }
}
