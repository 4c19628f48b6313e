/*
 * Collects the service contracts and small enums behind the application's features. These cover
 * work orders with their images and templates, fault codes, parameter monitoring, dataplate and
 * feature-and-parameter reads and writes, battery and controller health views, low-level UDS data
 * access, and calibration lookup. Several enums give one value many names. Long operations either
 * return a Task or take a CancellationToken and report progress through an event.
 */
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.BatteryDashboard;
using EltaNia.Models.Feature.ControllerHealthMonitor;
using EltaNia.Models.Feature.DiagSession;
using EltaNia.Models.Feature.FNP;
using EltaNia.Models.Reports;
using EltaNia.Models.Workorder;
using EltaNia.Models.Workorder.Image;
using EltaNia.Services.Connection;
using EltaNia.Services.DTSF;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUCalibration.Models;
using CommServices.Models;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using Common;
using Common.Models;
using MetadataServices.Models;
using SecurityServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace EltaNia.Services
{
  /// <summary>
  /// Only PDF (0) and Excel (1) are distinct; every other name is an alias, so CsvExport or Generic
  /// cannot be distinguished from PDF.
  /// </summary>
  public enum ReportType
  {
    PDF,
    Excel,
    EXCEL = Excel, excelReport = Excel, vehicleAndSystemReport = PDF, Generic = PDF, CsvExport = PDF,
  };
  /// <summary>
  /// CreateSCMImage returns nothing and takes a CancellationToken, and its progress is surfaced
  /// through ImageCreationStatus; the export and import calls report an ErrorCodes value instead.
  /// </summary>
  public interface IImageServices
  {
    void CreateSCMImage(ImageData imageData, ImageInputArguments imageInputArguments, CancellationToken token);
    ErrorCodes ExportImage(ExportImageInputArguments exportImageInputArguments);
    ErrorCodes ImportImage(string sourceFilePath, string destinationFilePath);
    Dictionary<string, XmlNode> GetImageNodesData(string filePath, List<string> nodeNames);
    string GetImageFilePath(string imageName);
    event EventHandler<ISCMImageCreationEventArgs> ImageCreationStatus;
  }
  public interface ISCMImageCreationEventArgs
  {
    double Progress { get; }
  }
  /// <summary>
  /// Mirrors the image contract for templates; ReadTemplate returns a dictionary of string keys to
  /// object values for the selected template.
  /// </summary>
  public interface ITemplateServices
  {
    ErrorCodes CreateSCMTemplate(TemplateInputArguments templateInputArguments);
    ErrorCodes ExportTemplate(ExportTemplateInputArguments exportTemplateInputArguments);
    ErrorCodes ImportTemplate(string sourceFilePath, string destinationFilePath);
    Dictionary<string, XmlNode> GetTemplateNodesData(string filePath, List<string> nodeNames);
    Dictionary<string, object> ReadTemplate(WorkOrderTemplate selectedTemplate);
  }

  public enum RequestType
  {
    Offline,
    Online
  }

  /// <summary>
  /// Internal, so only code in this assembly can log on or off through it; Logon is awaited for its
  /// success flag.
  /// </summary>
  internal interface IApplicationSecurityService
  {
    Task<bool> Logon(AuthToken authToken);
    void LoggOff();
  }

  public interface IBatteryDashboardService
  {
    /// <summary>
    /// Takes a dictionary from int keys to subsystem ID strings and returns the whole dashboard
    /// model in one synchronous call.
    /// </summary>
    BatteryDashboardItems ReadBatteryDashboard(Dictionary<int, string> mappingIdToSubsystemId);
  }

  /// <summary>
  /// InitParameters returns the message collection, while StartMonitoring and StopMonitoring take
  /// no arguments, so what they monitor is decided by the implementation.
  /// </summary>
  public interface IControllerHealthMonitorService : IFeatureService, INotifyPropertyChanged
  {
    HealthMessageCollection InitParameters();
    void StartMonitoring();
    void StopMonitoring();
  }

  public interface IDMLMonitorService : IMonitorService, IFeatureService, INotifyPropertyChanged, IReadOnlyMonitorService
  {
    /// <summary>
    /// Uses plain EventHandler, so handlers learn only that a read finished, not what was read.
    /// </summary>
    event EventHandler ReadParametersCompleted;
  }

  public interface IDMLService : IFeatureService, INotifyPropertyChanged
  {
    IReadOnlyMonitorService MonitoringService { get; set; }
    IParameterGroup GetAvailableParameters();
    /// <summary>
    /// Takes a sampling rate and the parameter names to watch; AddParameter and RemoveParameter
    /// change that set one name at a time.
    /// </summary>
    void StartMonitoring(int samplingRate, List<string> monitoringParameters);
    void StopMonitoring();
    void AddParameter(string monitoringParameter);
    void RemoveParameter(string monitoringParameter);
  }

  public interface IDTCService : IFeatureService, INotifyPropertyChanged
  {
    List<DTCElement> ReadDTCs();
    /// <summary>
    /// Reading is synchronous, but clearing returns Task&lt;bool&gt; and must be awaited;
    /// IsClearDTCLocked lets callers check the lock beforehand.
    /// </summary>
    Task<bool> ClearDTCs();
    bool IsClearDTCLocked();
  }

  public interface IDataplateService : IFeatureService, INotifyPropertyChanged
  {
    IParameterGroup ReadDataplate();
  }

  public interface IFnPService : IFeatureService, INotifyPropertyChanged
  {
    /// <summary>
    /// WriteAdjustments is asynchronous and takes a single flag; FindFnPElement looks up an element
    /// by string key and returns the concrete FnPElement type rather than IFnPElement.
    /// </summary>
    IFnPTree BuildTree();
    Task<FnPWriteAdjustmentResult> WriteAdjustments(bool resetFailedItems);
    FnPElement FindFnPElement(string key);
    void ReReadCommand();
  }

  public enum RevisonCalType
  {
    Original,
    Replacement,
    None,
    /// <summary>
    /// Original is 0 and also answers to LOCAL_CAL, Base and ActualCalibration; FETCH_NO_CAL equals
    /// None (2), and ReplacementCalibration equals Replacement (1).
    /// </summary>
    Invalid, LOCAL_CAL = Original, Base = Original, FETCH_NO_CAL = None, ActualCalibration = Original, ReplacementCalibration = Replacement
  }

  /// <summary>
  /// Eight distinct values, from RECORDS at 0 to TABLERECORDERROR at 7, each with a
  /// Calibration-prefixed alias of the same number.
  /// </summary>
  public enum CalSelectionDataOMType
  {
    RECORDS,
    RECORD,
    RELEASE,
    GROUP,
    DETAILS,
    PARTNUMBER,
    TABLERECORD,
    TABLERECORDERROR,
    CalibrationRecords = RECORDS, CalibrationRecord = RECORD, CalibrationRelease = RELEASE, CalibrationGroup = GROUP, CalibrationDetails = DETAILS,
    CalibrationPartNumberDetails = PARTNUMBER, CalibrationSelectionRecord = TABLERECORD, CalibrationSelectionRecordError = TABLERECORDERROR
  }

  public interface ICalSelectionDataOM
  {
     /// <summary>
     /// Lets consumers of a mixed List&lt;ICalSelectionDataOM&gt;, such as the one
     /// LoadCalibrationsFromDrives returns, tell the entries apart by kind.
     /// </summary>
     CalSelectionDataOMType Type { get; }
  }

  /// <summary>
  /// Manages work orders together with their images and templates: listing, building defaults,
  /// creating, deleting, importing, exporting and transferring. Failures come back as a bool, an
  /// ErrorCodes value or CreateImageFailedData. Image creation is cancellable and reports progress
  /// through ImageCreationStatus.
  /// </summary>
  public interface IWorkorderService
  {
    List<WorkOrder> GetWorkOrders(IVehicleSystem vehicleSystem, bool activateWO = true);
    List<WorkOrderImage> GetImages(WorkOrder selectedWorkOrder);
    List<WorkOrderTemplate> GetTemplates();
    WorkOrder BuildNewWorkOrderProperties();
    WorkOrderImage BuildNewImageProperties(WorkOrder workOrder);
    WorkOrderTemplate BuildNewTemplateProperties(WorkOrderImage workOrderImage);
    /// <summary>
    /// Returns a success flag and also hands back CreateImageFailedData through the out parameter,
    /// whereas CreateNewImage returns that data directly.
    /// </summary>
    bool CreateNewWorkOrder(WorkOrder workOrder, WorkOrderImage workOrderImage, ImageInputArguments imageInputArguments, CancellationToken token, out CreateImageFailedData createImageFailedData);
    bool CreateTemplate(WorkOrderTemplate workOrderTemplate, WorkOrderImage selectedWorkOrderImage, string templateVersion);
    CreateImageFailedData CreateNewImage(WorkOrder workOrder, WorkOrderImage workOrderImage, ImageInputArguments imageInputArguments, CancellationToken token);
    void DeleteWorkOrders(List<WorkOrder> selectedWorkOrders);
    void DeleteImages(List<WorkOrderImage> selectedWorkOrderImages, bool deleteIfWOActive = false);
    void DeleteTemplates(List<WorkOrderTemplate> selectedWorkOrderTemplates);
    bool IsLastImage(WorkOrderImage selectedWorkOrderImage);
    bool ImportImage(string FileName, string filePath);
    bool ImportTemplate(string filePath);
    bool ExportImage(string destinationFilePath, WorkOrderImage selectedImage, string toolversion);
    bool ExportTemplate(string destinationFilePath, WorkOrderTemplate selectedTemplate, string toolversion);
    void ActivateWorkOrder(string WOID);
    void CancelImageCreation(CancellationToken token);
    string GetImageFilePath(string imageName);
    bool IsTransferLocked();
    /// <summary>
    /// Returns an ErrorCodes result and passes the write outcomes back through the out list.
    /// </summary>
    ErrorCodes TransferTemplateToSCM(WorkOrderTemplate workOrderTemplate, out List<PostWriteResult> postWriteResults);
    Tuple<string, bool> IsExistingTemplate(string filePath);
    Tuple<string, bool> IsExistingImage(string filePath);
    event EventHandler<ISCMImageCreationEventArgs> ImageCreationStatus;
  }

  public interface IUDSDataService : IDataService
  {
    List<DTCValue> ReadDTCs(byte statusMask);
    bool ClearDTCs();
    long ReadDTCCount(DTCValue dTCValue);
    /// <summary>
    /// Timeouts and delays are short milliseconds, so the largest is 32767 ms; SetSession defaults
    /// to a 2000 ms timeout, retryAttemptsCountOnFailure 0 and retryDelayTimeMilliSeconds 1000.
    /// </summary>
    bool SetSession(Common.SessionType sessionType, short timeoutMilliSeconds = 2000, uint retryAttemptsCountOnFailure =0, short retryDelayTimeMilliSeconds = 1000);
    bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000);
    bool EraseMemory(short timeoutMilliSeconds = 500);
    bool EraseMemory(ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 500);
    ulong RequestDownload(byte dataFormatIdentifier, byte addressAndLengthFormatID, ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 100);
    /// <summary>
    /// sequenceCounter is a byte, so it spans 0 to 255, and a caller that increments it as an
    /// unchecked byte wraps from 255 to 0.
    /// </summary>
    bool TransferData(byte sequenceCounter, byte[] data, short timeoutMilliSeconds=100);
    bool RequestTransferExit(short timeoutMilliSeconds = 100);
    bool CheckProgrammingDependencies(byte[] requestID, short timeoutMilliSeconds = 500);
    bool ECUReset(byte resetMode, short timeoutMilliSeconds = 100);
    bool ExecuteCommunicationControl(byte txState, byte rxState, short timeoutMilliSeconds = 5000);
    bool ExecuteControlDTCSettings(byte settingValue, short timeoutMilliSeconds = 5000);
    bool ExecuteSpecialRoutineForBMSFlashing(short timeoutMilliSeconds = 1000);
    DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue);
    /// <summary>
    /// Returns lists of DTCs grouped under uint keys, unlike ReadDTCs, which returns one flat list.
    /// </summary>
    Dictionary<uint, List<DTCValue>> ReadDTCsFunctional(byte statusMask);
  }

  /// <summary>
  /// Adds one asynchronous call that saves configuration data and yields a RoutineResponse.
  /// </summary>
  public interface IZenvivanUDSDataService : IUDSDataService, IDataService
  {
    Task<RoutineResponse> SaveConfigurationData();
  }

  /// <summary>
  /// Stores and looks up calibration preferences by name. HasCalPreferences tests whether one
  /// exists, FetchCalPreferenceByName returns its value, UpdateCalPreference reports success as a
  /// bool, and AddCalPreferenceRecord takes a pair of strings.
  /// </summary>
  public interface IZenvivanCalPreferenceDBService : ICustomEcuCalibrationService
  {
    List<string> GetSelectedCertifications();
    bool HasCalPreferences(string calSelecionPreference);
    void AddCalPreferenceRecord(Tuple<string, string> preference);
    string FetchCalPreferenceByName(string calSelectionPreferenceName);
    bool UpdateCalPreference(string preferenceName, string newValue);
  }

  public enum Result
  {
    NotAvailable,
    ProductionCalibrationWorkspace,
    LocalDrive,
    NetworkDrive,
    /// <summary>
    /// NotFound is an alias of NotAvailable; both are 0, the default.
    /// </summary>
    NotFound = NotAvailable
  }

  public interface ISpeedECUCalibrationLocalDBService : ICustomEcuCalibrationService
  {
    Task<List<ICalSelectionDataOM>> LoadCalibrationsFromDrives();
    /// <summary>
    /// onDriveScanStarted takes no arguments, onDriveProcessed receives a CalibrationRecord, and
    /// the returned Task completes when the load ends.
    /// </summary>
    Task LoadNetworkDrives(Action onDriveScanStarted, Action<CalibrationRecord> onDriveProcessed);
    Task<List<ICalSelectionDataOM>> LoadProductionCalibrations();
    string GetReplacementCalibrationCode(CalibrationSelectionTableRecord calibrationSelectionTableRecord);
    CalibrationSelectionResultTable GetCalibrationSelectionResultTable(CalibrationPartNumberDetails calibrationPartNumberDetails);
    Dictionary<string, string> GetCalibrationCertificationCodes(CalibrationPartNumberDetails calibrationPartNumberDetails);
    CalibrationHistoryDataOM GetCalibrationHistoryLocal(CalibrationPartNumberDetails calibrationPartNumberDetails, string scmCode);
    /// <summary>
    /// Check if copy of calibration is available in Windows usable form.
    /// </summary>
    Task<ZenvivanLocalCalAvailabilityCheckResultDataOM> IsLocalCalibrationCopyAvailable(string productID, string baseSCMCode);
    Task LoadCalibrationDataForDrive(CalibrationRecord calibrationRecord, DriveInfo drive);
  }
}
