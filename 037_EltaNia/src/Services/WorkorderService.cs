/*
 * Keeps work orders, their diagnostic images and parameter templates for the connected controller
 * in step with a work-order database and with XML files in a folder under the user's application
 * data. Lists of work orders, images and templates are cached in memory and refetched from the
 * database service, keyed by a system type name taken from the selected system and its
 * communication type. Image creation reads every parameter in chunks, then the fault codes, and
 * writes the image on a worker thread through ImageServices while raising progress events;
 * templates are built from the feature tree and written through TemplateServices. Import and
 * export move XML files between that folder and outside paths, and imports check the tool id;
 * template transfer writes template values to the controller and reports the writes that failed.
 * Callers select a system, through InitializeRecords or GetWorkOrders, before any work that
 * depends on the system type name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using CM = CommServices.Services.Comms;

using Common.Models;
using BaseServices.Models;
using CommServices.Models;
using BaseServices.Services.Connection;
using System.Runtime.InteropServices;
using Common;
using EltaNia.Models.Metadata;
using Common.Exceptions;
using MetadataServices.Models;
using MetadataServices.Services;
using EltaNia.Models.Workorder;
using EltaNia.Models.Workorder.Image;
using EltaNia.Models.Feature;
using System.Threading.Tasks;
using Applications.Core;
using MetadataServices.Metadata;

namespace EltaNia.Services
{
    public class WorkorderService : BaseServices.Services.FeatureService, IWorkorderService
    {
        public const string FEATURETYPE = "FaultsDashBoardViewModel", FEATURE_ID = "CreateImageFailedParamDialogContext";
        #region Variables

        /// <summary>
        /// Cache of work orders for the current system type name. Each database fetch replaces it
        /// wholesale, and adds and deletes also edit it in place, so it can differ from the
        /// database until the next InitializeRecords.
        /// </summary>
        private List<WorkOrder> _WOrders = new List<WorkOrder>();
        /// <summary>
        /// Fault codes that had no freeze-frame data in the last image run, keyed by code.
        /// ProcessFailedDTCs clears and refills it, and UpdateFailedReadDetails hands this same
        /// dictionary to the caller, so a later image run empties what an earlier result holds.
        /// </summary>
        private Dictionary<long, EltaNia.Models.Feature.DTCElement> _failedDtcList = new Dictionary<long, EltaNia.Models.Feature.DTCElement>();
        /// <summary>
        /// Cached images for the current system type name. Duplicate-name checks, last-image checks
        /// and import lookups read this list rather than the database.
        /// </summary>
        private List<WorkOrderImage> _WOImages = new List<WorkOrderImage>();
        private List<WorkOrderTemplate> _WOTemplates = new List<WorkOrderTemplate>();

        /// <summary>
        /// Source of the feature-and-parameter tree. Image and transfer work build the tree only
        /// while it is empty, each template rebuilds it, and FindFnPElement searches it to turn
        /// parameter ids into display paths.
        /// </summary>
        private readonly FnPService _fnpService;
        /// <summary>
        /// Image being created. CreateSCMImage sets it on the caller's thread and PersistImageData
        /// reads it on the worker thread; the caller joins that worker before the field can be set
        /// again.
        /// </summary>
        WorkOrderImage _imageCreationResult;

        /// <summary>
        /// Worker thread of the running image write. PersistImageData sets it back to null when it
        /// returns normally, and the failure path in ProcessImageExport aborts whatever thread is
        /// still held here.
        /// </summary>
        Thread _imageCreationThread = null;
        private IWorkOrderDBService _dbService;
        private ImageServices _imageServices;
        private TemplateServices _templateServices;
        /// <summary>
        /// Communication type of the selected system, copied whenever a system is passed in;
        /// GetWorkorderSystemTypeName branches on it.
        /// </summary>
        CommServices.Services.Comms.CommType _commType;
        BaseServices.Services.Connection.IVehicleSystem _selectedSystem = null;
        /// <summary>
        /// Starts with an empty handler, so OnImageCreationStatus can raise the event with no
        /// subscriber and no null check.
        /// </summary>
        public event EventHandler<ISCMImageCreationEventArgs> ImageCreationStatus = delegate { };
        /// <summary>
        /// Running progress value for the current image: the number of parameters read so far,
        /// which each post-processing callback then raises further.
        /// </summary>
        private double _imageCreationStart;
        /// <summary>
        /// Share of the progress total left after the parameter reads. It is set before the image
        /// write starts and is split among the ImageServices callbacks.
        /// </summary>
        private double _imagePostProcessingStart;
        private readonly MetadataServices.Metadata.ITranslationMetadataService _translationMetadataService;
        private IDialogService _dialogService;

        /// <summary>
        /// Settable so the database service can be supplied after construction. The metadata-based
        /// constructor does not create one, so it must be set before any record method runs.
        /// </summary>
        public IWorkOrderDBService DBService
        {
            get
            {
                return _dbService;
            }
            set
            {
                _dbService = value;
            }
        }

        /// <summary>
        /// Setting this property does not update the communication type; InitializeRecords and
        /// GetWorkOrders set both.
        /// </summary>
        public IVehicleSystem SelectedSystem
        {
            get
            {
                return _selectedSystem;
            }
            set
            {
                _selectedSystem = value;
            }
        }

        public ImageServices ImageServices
        {
            get
            {
                return _imageServices;
            }
            set
            {
                _imageServices = value;
            }
        }
        public TemplateServices TemplateServices
        {
            get
            {
                return _templateServices;
            }
            set
            {
                _templateServices = value;
            }
        }

        /// <summary>
        /// When true, a VECOMDL connection files its records under the SIM system type name instead
        /// of the system title.
        /// </summary>
        private bool _isSimImage;
        public bool IsSimImage { get => _isSimImage; set => _isSimImage = value; }

        /// <summary>
        /// Taken from the product's work-order configuration in the metadata constructor; it stays
        /// false when that configuration is missing.
        /// </summary>
        private bool _isTemplateSupported;
        public bool IsTemplateSupported { get => _isTemplateSupported; set => _isTemplateSupported = value; }

        /// <summary>
        /// Copied into each new image that BuildNewImageProperties builds.
        /// </summary>
        private bool _isTemplateCreationSupported;
        public bool IsTemplateCreationSupported { get => _isTemplateCreationSupported; set => _isTemplateCreationSupported = value; }
        #endregion

        #region Constructor
        /// <summary>
        /// Wires the services from the given data and metadata services and reads the two template
        /// flags from the product configuration. When either configuration level is null, both
        /// flags stay false. No records are loaded here.
        /// </summary>
        public WorkorderService(BaseServices.Services.IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(dataService, metadataService)
        {
            _dataService = dataService;
            _metadataService = metadataService;
            _translationMetadataService = metadataService.TranslationMetadata;
            _fnpService = new FnPService(dataService, metadataService);
            _WOrders = new List<WorkOrder>();
            _WOImages = new List<WorkOrderImage>();
            _WOTemplates = new List<WorkOrderTemplate>();
            _imageServices = new ImageServices();
            _templateServices = new TemplateServices(dataService, metadataService);
            // The null-conditional chain leaves productConfiguration null when the product has no
            // system metadata.
            var productConfiguration = _metadataService.SystemMetadata.GetSystemMetadata<MetadataServices.Models.SystemMetadata>(_metadataService.ProductId)?.ProductConfiguration;
            if (productConfiguration != null && productConfiguration.WorkOrderConfig != null)
            {
                _isTemplateSupported = productConfiguration.WorkOrderConfig.SupportsTemplateTransfer;
                _isTemplateCreationSupported = productConfiguration.WorkOrderConfig.SupportsTemplateCreation;
            }
        }

        /// <summary>
        /// Standalone setup with no data or metadata service: it passes nulls to the base, builds a
        /// database service over the given working directory and loads records at once. With no
        /// system selected, the system type name is empty and work orders are fetched without
        /// activation.
        /// </summary>
        public WorkorderService(string workingDirectory, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(null, null)
        {
            _dbService = new WorkOrderDBService(workingDirectory);
            _translationMetadataService = translationMetadataService;
            _imageServices = new ImageServices();
            _templateServices = new TemplateServices();
            InitializeRecords(null, false);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Loads all three caches from the database under one system type name. The system and its
        /// communication type are stored first because GetWorkorderSystemTypeName reads them; a
        /// null system keeps the previous selection. activateWO is passed only to the work order
        /// fetch.
        /// </summary>
        public void InitializeRecords(IVehicleSystem vehicleSystem = null, bool activateWO = true)
        {
            if (vehicleSystem != null)
            {
                _commType = vehicleSystem.Controller.CommType;
                _selectedSystem = vehicleSystem;
            }
            _WOrders = _dbService.FetchWorkOrdersFromDB(GetWorkorderSystemTypeName(), activateWO);
            _WOImages = _dbService.FetchImagesFromDB(GetWorkorderSystemTypeName());
            _WOTemplates = _dbService.FetchTemplatesFromDB(GetWorkorderSystemTypeName());
        }

        /// <summary>
        /// Chooses the key under which the database files this system's records. VECOMDL gives the
        /// system title, or "SIM" when IsSimImage is true; DATALINK gives the title; SIM gives
        /// "SIM". Any other type, or no selected system, gives an empty string.
        /// </summary>
        protected string GetWorkorderSystemTypeName()
        {
            string systemType = string.Empty;
            if (_selectedSystem != null)
            {
                if (_commType == CommServices.Services.Comms.CommType.VECOMDL)
                {
                    systemType = IsSimImage ? nameof(CommServices.Services.Comms.CommType.SIM) : _selectedSystem.Title;
                }
                else if (_commType == CommServices.Services.Comms.CommType.DATALINK)
                {
                    systemType = _selectedSystem.Title;
                }
                else if (_commType == CommServices.Services.Comms.CommType.SIM)
                {
                    systemType = nameof(CommServices.Services.Comms.CommType.SIM);
                }
                else
                {
                    systemType = string.Empty;
                }
            }
            return systemType;
        }

        /// <summary>
        /// Same fetch as InitializeRecords but for work orders only; the image and template caches
        /// are left as they were.
        /// </summary>
        public List<WorkOrder> GetWorkOrders(IVehicleSystem vehicleSystem, bool activateWO = true)
        {
            if (vehicleSystem != null)
            {
                this._selectedSystem = vehicleSystem;
                this._commType = vehicleSystem.Controller.CommType;
            }
            _WOrders = _dbService.FetchWorkOrdersFromDB(GetWorkorderSystemTypeName(), activateWO);
            return _WOrders;
        }

        /// <summary>
        /// Refreshes the image cache for the current system type name, then keeps only the images
        /// whose system type name and work order id both match the given work order.
        /// </summary>
        public List<WorkOrderImage> GetImages(WorkOrder selectedWorkOrder)
        {
            _WOImages = _dbService.FetchImagesFromDB(GetWorkorderSystemTypeName());
            List<WorkOrderImage> images = new List<WorkOrderImage>();
            if (_WOImages.Count > 0)
            {
                foreach (var image in _WOImages)
                {
                    if (image.SystemTypeName == selectedWorkOrder.SystemTypeName && image.WOID == selectedWorkOrder.WOID)
                    {
                        images.Add(image);
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller that edits it changes the cache.
        /// </summary>
        public List<WorkOrderTemplate> GetTemplates()
        {
            _WOTemplates = _dbService.FetchTemplatesFromDB(GetWorkorderSystemTypeName());

            return _WOTemplates;
        }

        /// <summary>
        /// Supplies the parameters whose serial and product numbers seed a new work order. The base
        /// returns an empty group, so the base work order gets neither value.
        /// </summary>
        protected virtual IParameterGroup GetParameterValues()
        {
            return new ParameterGroup();
        }

        /// <summary>
        /// A new work order for the selected system, with the serial and product numbers that
        /// GetParameterValues reads; families give their own reads.
        /// </summary>
        public virtual WorkOrder BuildNewWorkOrderProperties()
        {
            var workOrder = new WorkOrder();
            foreach (var parameter in GetParameterValues())
            {
                if (parameter.ID == "ECMSN") workOrder.ECMSN = parameter.DisplayValue;
                else if (parameter.ID == "ProductId") workOrder.ProductId = parameter.DisplayValue;
            }
            workOrder.WOID = Guid.NewGuid().ToString();
            // The name holds the month, day and four-digit year, an underscore and a 24-hour time
            // to the second, so two orders built in the same second share a name; the id is a
            // fresh Guid either way.
            workOrder.WOName = "Session_" + DateTime.Now.ToString("MMddyyyy_HHmmss");
            workOrder.WOStatus = WorkOrderDBConstants.InActiveWorkOrderStatus;   // the fetch for the system makes the newest active
            workOrder.StartRepairDate = workOrder.LastModifiedDate = DateTime.Now;
            // With no selected system, ECMName is left null.
            workOrder.ECMName = SelectedSystem?.Title;
            workOrder.SystemTypeName = GetWorkorderSystemTypeName();
            return workOrder;
        }

        /// <summary>
        /// Seeds a new image from the work order's keys. IName and IFileName carry a timestamp only
        /// to the minute, so a second image for the same work order in the same minute gets the
        /// same name, and CreateNewImage rejects it. Parsing DateTime.Now.ToString() drops the
        /// fractional seconds. IFilePath is the image folder with a trailing separator.
        /// </summary>
        public WorkOrderImage BuildNewImageProperties(WorkOrder workOrder)
        {
            WorkOrderImage imageData = new WorkOrderImage
            {
                ECMName = workOrder.ECMName,
                SystemTypeName = workOrder.SystemTypeName,
                WOID = workOrder.WOID,
                IName = "Image_" + DateTime.Now.ToString("MM-dd-yyyy_HHmm"),
                IFileName = "Image_" + DateTime.Now.ToString("MM-dd-yyyy_HHmm"),
                IType = WorkOrderImageType.Normal,
                IDate = DateTime.Parse(DateTime.Now.ToString()),
                IECMState = String.Empty,
                IFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + string.Empty,
                ProductId = workOrder.ProductId,
                SECMMktName = workOrder.SystemTypeName,
                ImageStatus = "Active",
                ImgWONotes = String.Empty,
                ModuleID = String.Empty,
                CreatedInVer = String.Empty,
                IsTemplateCreationSupported = _isTemplateCreationSupported
            };
            // The type becomes Template when the work order is already in the cached list; a work
            // order not yet cached keeps Normal.
            if (_WOrders.Any(p => p.WOID.Equals(workOrder.WOID)))
            {
                imageData.IType = WorkOrderImageType.Template;
            }
            return imageData;
        }

        /// <summary>
        /// Seeds a template from an image: a fresh Guid id, a name and origin stamped to the
        /// minute, and the image's ECM name, product id and system type name, with nulls turned
        /// into empty strings.
        /// </summary>
        public WorkOrderTemplate BuildNewTemplateProperties(WorkOrderImage workOrderImage)
        {
            WorkOrderTemplate templateData = new WorkOrderTemplate
            {
                TID = System.Guid.NewGuid().ToString(),
                TName = "Template_" + DateTime.Now.ToString("MM-dd-yyyy_HHmm"),
                TDate = DateTime.Parse(DateTime.Now.ToString()),
                TNotes = String.Empty,
                TOrigin = "Template_" + DateTime.Now.ToString("MM-dd-yyyy_HHmm"),
                TFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + string.Empty,
                CustomerName = String.Empty,
                ToolVersion = string.Empty,
                CreatedInVer = String.Empty,
                ModuleID = string.Empty,
                ECMName = string.IsNullOrEmpty(workOrderImage.ECMName) ? string.Empty : workOrderImage.ECMName,
                ProductId = string.IsNullOrEmpty(workOrderImage.ProductId) ? string.Empty : workOrderImage.ProductId,
                SystemTypeName = string.IsNullOrEmpty(workOrderImage.SystemTypeName) ? string.Empty : workOrderImage.SystemTypeName,
            };
            return templateData;
        }

        /// <summary>
        /// Saves the work order, captures its first image and records that image. The work order
        /// row is written and cached before any reads, and this method does not remove it if later
        /// steps fail or are cancelled. It returns false with null failure data when the image row
        /// cannot be added; exceptions are logged and rethrown. The data service must be a
        /// UDSDataService, because the fault codes are read through that cast.
        /// </summary>
        public bool CreateNewWorkOrder(WorkOrder workOrder, WorkOrderImage workOrderImage, ImageInputArguments imageInputArguments, CancellationToken token, out CreateImageFailedData createImageFailedData)
        {
            try
            {
                _dbService.AddWorkOrderRecordToDB(workOrder);
                _WOrders.Add(workOrder);

                List<string> listParameterIDs = _metadataService.SystemMetadata.GetAllParameterIds();
                List<string> readFailures = null;
                IParameterGroup parameters = new ParameterGroup();
                _imageCreationStart = 0;
                // Chunk size is 30 when there are at least 30 parameters, otherwise a tenth of the
                // count but at least 1. For example, 100 ids are read as 30, 30, 30 and 10, with
                // Math.Min shrinking the last chunk; 25 ids are read in chunks of 2; 5 ids in
                // chunks of 1.
                int chunkSize = listParameterIDs.Count < 30 ? Math.Max(1, listParameterIDs.Count / 10) : 30;
                // The reads are scaled to fill 95 percent of this total, leaving the rest for the
                // image write. For example, 190 ids give a total of 200, so the reads end at 190
                // and 10 remain.
                double totalImageCreationProgress = ((listParameterIDs.Count / 95.0) * 100);
                for (int i = 0; i < listParameterIDs.Count; i += chunkSize)
                {
                    chunkSize = Math.Min(chunkSize, listParameterIDs.Count - i);
                    List<string> subParameters = listParameterIDs.GetRange(i, chunkSize).ToList();
                    // Each chunk is read from the controller itself rather than the cache. The
                    // same readFailures list is passed by reference on every call, together with
                    // the cancellation token.
                    parameters.AddRange(_dataService.Read(subParameters, ref readFailures, ReadWriteFlags.ForceSourceRead, true, token));
                    _imageCreationStart = _imageCreationStart + subParameters.Count;
                    // Progress rises by the number of ids just read and is raised after every
                    // chunk.
                    OnImageCreationStatus(new SCMImageCreationEventArgs(_imageCreationStart));
                }
                var _productMetadata = _metadataService.SystemMetadata.GetSystemMetadata<MetadataServices.Models.SystemMetadata>(_metadataService.ProductId);
                // The feature tree is built only for products that list the "Feature and
                // Parameters" feature, and only while it is empty; failed reads are later turned
                // into tree paths through it.
                if (_productMetadata != null && _productMetadata.SupportedFeatures.Contains("Feature and Parameters"))
                {
                    if (_fnpService?.FeaturesAndParameters?.Count == 0)
                    {
                        _fnpService.BuildTree();
                    }
                }
                var dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<EltaNia.Models.Metadata.DTCMetadata>("DTCs");
                // Reads the active fault codes using the status mask from the DTC metadata.
                var dtcList = (_dataService as UDSDataService).ReadDTCs(dtcMetadata.StatusMask);
                var imageData = new ImageData();
                ProcessFailedDTCs(dtcList, imageData, _dataService);
                imageData.Parameters = parameters;

                // Subscribed only for this image write; ImageCreationCompleteCallback turns each
                // ImageServices callback into a progress step.
                _imageServices.ImageCreationStatus += ImageCreationCompleteCallback;
                // What is left of the total once all reads are counted; with 190 ids this is 200 -
                // 190 = 10.
                _imagePostProcessingStart = totalImageCreationProgress - _imageCreationStart;
                try
                {
                    CreateSCMImage(WOFileOperationType.Create, token, imageInputArguments, workOrderImage, imageData);
                }
                finally
                {
                    // Also after a cancel, or the next image counts each step twice.
                    _imageServices.ImageCreationStatus -= ImageCreationCompleteCallback;
                }

                // PersistImageData swallows a cancellation on the worker thread, so the token is
                // checked here, before the image row is written.
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                // The image row, its cache entry and the work order's modified date are written
                // only after the image file is finished and the token is not cancelled.
                if (_dbService.AddImageRecordToDB(workOrderImage))
                {
                    _WOImages.Add(workOrderImage);
                    _dbService.UpdateWOLastModifiedDate(workOrderImage.WOID, workOrderImage.IDate);
                    // The failure details are built from the same readFailures list that the
                    // chunked reads filled.
                    createImageFailedData = UpdateFailedReadDetails(imageData, readFailures, dtcList);
                }
                else
                {
                    createImageFailedData = null;
                    return false;
                }

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Gathers each fault code's extended data and freeze-frame records into imageData, and
        /// lists in _failedDtcList the codes that have no freeze-frame data. Apart from clearing
        /// that list, nothing happens when there are no codes, no imageData, or the data service is
        /// not a UDSDataService. Any exception is replaced by a DiagnosticException carrying the
        /// DTC share message, so the first error's type and text are not passed on.
        /// </summary>
        private void ProcessFailedDTCs(List<DTCValue> dtcList, ImageData imageData, BaseServices.Services.IDataService dataService)
        {
            try
            {
                _failedDtcList.Clear();
                if (dtcList?.Count > 0 && imageData != null)
                {
                    var dataservice = dataService as UDSDataService;
                    if (dataservice != null)
                    {
                        // Per-code lists, so repeated entries for one code in dtcList collect
                        // their extended records together; freeze frames for a repeated code are
                        // replaced by the last read.
                        var sDTCExtendedDataRecords = new Dictionary<long, List<DTCExtendedDataRecord>>();
                        var sDTCFreezeFrameRecords = new Dictionary<long, List<DTCFreezeFrameRecord>>();
                        var dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<EltaNia.Models.Metadata.DTCMetadata>("DTCs");
                        foreach (var dtc in dtcList)
                        {
                            long dtcCode = dtc.Code;
                            var extendedDataRecords = dataservice.ReadDTCExtendedDataRecordByDTCNumber(dtc);

                            if (extendedDataRecords != null)
                            {
                                if (!sDTCExtendedDataRecords.TryGetValue(dtcCode, out List<DTCExtendedDataRecord> extendedDataRecordList))
                                {
                                    extendedDataRecordList = new List<DTCExtendedDataRecord>();
                                    sDTCExtendedDataRecords[dtcCode] = extendedDataRecordList;
                                }
                                extendedDataRecordList.Add(extendedDataRecords);
                            }
                            var freezeFrameRecords = dataservice.ReadFFData(dtc);
                            if (freezeFrameRecords?.Count > 0)
                            {
                                sDTCFreezeFrameRecords[dtcCode] = freezeFrameRecords;
                            }
                            else
                            {
                                // A code without freeze frames gets an entry with its lamp colour,
                                // or the translated "Off" text when the lamp status is 0. Its
                                // metadata is looked up first by code and colour, then by code
                                // alone.
                                if (dtcMetadata != null)
                                {
                                    var dtcElem = new EltaNia.Models.Feature.DTCElement();
                                    dtcElem.LampColor = extendedDataRecords.LampStatus != 0 ? extendedDataRecords.LampColor.ToString() : _metadataService.TranslationMetadata.Get("str_Off", TargetMetadataType.Internal);
                                    var dtcProperties = dtcMetadata.DTC.Find(x => (x.Code == dtc.Code && x.LampColor == dtcElem.LampColor));

                                    if (dtcProperties == null)
                                    {
                                        dtcProperties = dtcMetadata.DTC.Find(x => x.Code == dtc.Code);
                                    }

                                    if (dtcProperties != null)
                                    {
                                        dtcElem.Id = dtcProperties.Id;
                                        dtcElem.Description = dtcElem.Description = _metadataService.TranslationMetadata.Get(dtcProperties.DescMnemonic, TargetMetadataType.Internal);
                                        // Keyed by the metadata code, so a code listed twice in
                                        // dtcList keeps a single entry.
                                        _failedDtcList[dtcProperties.Code] = dtcElem;
                                    }
                                }
                            }
                        }
                        imageData.DTCs = dtcList;
                        imageData.ExtendedDataRecords = sDTCExtendedDataRecords;
                        imageData.FreezeFrameRecords = sDTCFreezeFrameRecords;
                    }
                }
            }
            catch (Exception)
            {
                 throw new DiagnosticException() { ErrorCode = 151093253, ErrorDesc = _translationMetadataService.Get("MsgDTCShareError", TargetMetadataType.Internal) };
            }
        }

        /// <summary>
        /// Each callback adds the remaining share divided by the callback's Progress value. For
        /// example, a remainder of 10 and a Progress of 5 add 2 per call, so five such calls end
        /// exactly at the total.
        /// </summary>
        private void ImageCreationCompleteCallback(object sender, ISCMImageCreationEventArgs e)
        {
            var progress = _imagePostProcessingStart / e.Progress;
            _imageCreationStart = _imageCreationStart + progress;
            OnImageCreationStatus(new SCMImageCreationEventArgs(_imageCreationStart));
        }

        /// <summary>
        /// Gives callers the same progress total that the create methods aim at, scaled so the
        /// reads fill 95 percent; 190 parameter ids give 200.
        /// </summary>
        public double PrepareForWOCreation()
        {
            double totalImageCreationProgress = ((_metadataService.SystemMetadata.GetAllParameterIds().Count / 95.0) * 100);
            return totalImageCreationProgress; 
        }
        private void OnImageCreationStatus(ISCMImageCreationEventArgs e)
        {
            ImageCreationStatus(this, e);
        }

        /// <summary>
        /// Rebuilds the feature tree on every call, unlike the image paths, which build it only
        /// when empty, and creates the template from that tree.
        /// </summary>
        public bool CreateTemplate(WorkOrderTemplate workOrderTemplate, WorkOrderImage selectedWorkOrderImage, string templateVersion)
        {
            IEnumerable<IFnPElement> elements = _fnpService.BuildTree();
            return CreateSCMTemplate(workOrderTemplate, selectedWorkOrderImage, elements, templateVersion);
        }

        /// <summary>
        /// The template row is added first, and its returned name becomes the destination path. On
        /// a non-success result the template is not cached: its file under the template name is
        /// deleted if present and its row is removed. Any exception becomes a DiagnosticException
        /// using the image-creation-failed message with the image name.
        /// </summary>
        private bool CreateSCMTemplate(WorkOrderTemplate workOrderTemplate, WorkOrderImage workOrderImage, IEnumerable<IFnPElement> elements, string templateVersion)
        {
            bool status;
            string scmTemplateName;
            try
            {
                scmTemplateName = _dbService.AddTemplateRecordToDB(workOrderTemplate);
                TemplateInputArguments templateInputArguments = GetTemplateInputArguments(scmTemplateName, workOrderImage, elements, templateVersion);
                status = _templateServices.CreateSCMTemplate(templateInputArguments) == ErrorCodes.SUCCESS;
                if (status)
                {
                    _WOTemplates.Add(workOrderTemplate);
                }
                else
                {
                    string templateFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + workOrderTemplate.TName;

                    if (System.IO.File.Exists(templateFile))
                    {
                        System.IO.File.Delete(templateFile);
                    }
                    _dbService.DeleteTemplate(workOrderTemplate.TName);
                }
            }
            catch
            {
                throw new DiagnosticException() { ErrorCode = 151094273, ErrorDesc = string.Format(_translationMetadataService.Get("MsgImageCreateFailed", TargetMetadataType.Internal), workOrderImage.IName) };
            }
            return status;
        }

        /// <summary>
        /// Reads the Image node of the stored image file and copies its CanWrite, ImageVersion and
        /// SysType attributes into the arguments, along with the tool id and the parameters marked
        /// for templates. CanWrite is true only for the exact texts "True" or "true". On any
        /// exception, such as a missing file or attribute, the error is logged and the empty
        /// arguments created at the start are returned.
        /// </summary>
        private TemplateInputArguments GetTemplateInputArguments(string templatePath, WorkOrderImage workOrderImage, IEnumerable<IFnPElement> elements, string templateVersion)
        {
            var templateParametersBucket = new TemplateInputArguments(); ;
            try
            {
                List<IFnPElement> templateParameters = null;
                string scmImagePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + workOrderImage.IName;
                var imageNodes = new List<string>() { "Image" };
                XmlNode imageConfigNode = _imageServices.GetImageNodesData(scmImagePath, imageNodes)[imageNodes[0]];
                templateParameters = ParseTemplateInputArguments(elements);

                templateParametersBucket = new TemplateInputArguments()
                {
                    CanWrite = imageConfigNode.Attributes["CanWrite"].InnerText.Equals("True") || imageConfigNode.Attributes["CanWrite"].InnerText.Equals("true"),
                    DestinationPath = templatePath,
                    TemplateVersion = templateVersion,
                    ImageVersion = imageConfigNode.Attributes["ImageVersion"].InnerText,
                    SCMName = workOrderImage.ECMName,
                    SystemTag = imageConfigNode.Attributes["SysType"].InnerText,
                    ToolId = GetToolId(),
                    TemplateParametersBucket = templateParameters
                };
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return templateParametersBucket;
        }

        /// <summary>
        /// Wraps the recursive parse so that a failure is logged and an empty list is returned
        /// instead of an exception.
        /// </summary>
        private List<IFnPElement> ParseTemplateInputArguments(IEnumerable<IFnPElement> elements)
        {
            try
            {
                List<IFnPElement> templateParameters = null;
                ParseTemplateData(elements, out templateParameters);
                return templateParameters;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return new List<IFnPElement>();
        }

        /// <summary>
        /// Walks the tree depth-first, adding a marked element before the marked elements below it.
        /// For example, A marked, with child B marked and child C not, gives [A, B] and returns
        /// true. The result says whether anything in the subtree was marked; a null or empty list
        /// gives an empty list and false. Subclasses may override it.
        /// </summary>
        protected virtual bool ParseTemplateData(IEnumerable<IFnPElement> elements, out List<IFnPElement> templateParameters)
        {
            bool hasParams = false;
            templateParameters = new List<IFnPElement>();
            if (elements != null && elements.Count() > 0)
            {
                foreach (IFnPElement item in elements)
                {
                    if (IsParameterIncludedInTemplate(item))
                    {
                        hasParams = true;
                        templateParameters.Add(item);
                    }
                    List<IFnPElement> childParameters = null;
                    if (ParseTemplateData(item.ChildElements, out childParameters))
                    {
                        templateParameters.AddRange(childParameters);
                        hasParams = true;
                    }
                }
            }
            return hasParams;
        }

        /// <summary>
        /// Marked means the element has a parameter whose properties set IncludeInTemplate.
        /// </summary>
        private bool IsParameterIncludedInTemplate(IFnPElement item)
        {
            return item.Parameter != null && item.Parameter.Properties != null && item.Parameter.Properties.IncludeInTemplate;
        }

        /// <summary>
        /// Adds another image to an existing work order through the same read, fault-code and
        /// image-write steps as CreateNewWorkOrder, and returns the failure details. The
        /// duplicate-name check looks only at cached images with the same work order id, so equal
        /// names under different work orders pass. Exceptions, the duplicate-name one included, are
        /// logged and rethrown.
        /// </summary>
        public CreateImageFailedData CreateNewImage(WorkOrder workOrder, WorkOrderImage workOrderImage, ImageInputArguments imageInputArguments, CancellationToken token)
        {
            try
            {
                if (ImageWithDuplicateName(workOrderImage.IName, workOrder.WOID))
                {
                    throw new DiagnosticException() { ErrorDesc = "Image name already exists. Please choose a unique name.", ErrorCode = 0 };
                }

                List<string> listParameterIDs = _metadataService.SystemMetadata.GetAllParameterIds();
                List<string> readFailures = null;
                IParameterGroup parameters = new ParameterGroup();
                _imageCreationStart = 0;
                // Same chunking and progress scale as in CreateNewWorkOrder.
                int chunkSize = listParameterIDs.Count < 30 ? Math.Max(1, listParameterIDs.Count / 10) : 30;
                double totalImageCreationProgress = ((listParameterIDs.Count / 95.0) * 100);
                for (int i = 0; i < listParameterIDs.Count; i += chunkSize)
                {
                    chunkSize = Math.Min(chunkSize, listParameterIDs.Count - i);
                    List<string> subParameters = listParameterIDs.GetRange(i, chunkSize).ToList();
                    parameters.AddRange(_dataService.Read(subParameters, ref readFailures, ReadWriteFlags.ForceSourceRead, true, token));
                    _imageCreationStart = _imageCreationStart + subParameters.Count;
                    OnImageCreationStatus(new SCMImageCreationEventArgs(_imageCreationStart));
                }
                var productMetadata = _metadataService.SystemMetadata.GetSystemMetadata<MetadataServices.Models.SystemMetadata>(_metadataService.ProductId);
                if (productMetadata != null && productMetadata.SupportedFeatures.Contains("Feature and Parameters"))
                {
                    if (_fnpService?.FeaturesAndParameters?.Count == 0)
                    {
                        _fnpService.BuildTree();
                    }
                }
                _imagePostProcessingStart = totalImageCreationProgress - _imageCreationStart;
                // A local with the same name as the field; CreateSCMImage copies it into the field
                // for the worker thread.
                WorkOrderImage _imageCreationResult = workOrderImage;
                var dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<EltaNia.Models.Metadata.DTCMetadata>("DTCs");
                var dtcList = (_dataService as UDSDataService).ReadDTCs(dtcMetadata.StatusMask);
                var imageData = new ImageData();
                ProcessFailedDTCs(dtcList, imageData, _dataService);
                imageData.Parameters = parameters;
                _imageServices.ImageCreationStatus += ImageCreationCompleteCallback;
                try
                {
                    CreateSCMImage(WOFileOperationType.Create, token, imageInputArguments, _imageCreationResult, imageData);
                }
                finally
                {
                    _imageServices.ImageCreationStatus -= ImageCreationCompleteCallback;
                }
                if (_dbService.AddImageRecordToDB(_imageCreationResult))
                {
                    _WOImages.Add(workOrderImage);
                    _dbService.UpdateWOLastModifiedDate(workOrderImage.WOID, workOrderImage.IDate);
                }
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                // Reached only when the token is not cancelled; a cancel ends in
                // OperationCanceledException instead.
                return UpdateFailedReadDetails(imageData, readFailures, dtcList);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Turns failed parameter ids into display names. An id in the feature tree gives its path
        /// with backslashes turned into slashes, so A\B\C becomes A/B/C. Any other id gives the
        /// cached parameter's display name, and names starting with "DTC_F1" are skipped. Empty
        /// results come back as null, so callers test for null rather than for an empty list;
        /// FFFailedDTC is the _failedDtcList instance itself.
        /// </summary>
        private CreateImageFailedData UpdateFailedReadDetails(ImageData imageData, List<string> readFailures, List<Common.Models.DTCValue> dtcList)
        {
            List<string> failedParams = new List<string>();
            var dtcMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<EltaNia.Models.Metadata.DTCMetadata>("DTCs");
            foreach (string failedId in readFailures)
            {
                IFnPElement element = FindFnPElement(failedId);
                if (element != null)
                {
                    string fnpPath = element.FullPath;
                    failedParams.Add(fnpPath.Replace('\\', '/'));
                }
                else
                {
                    string nonFnpParam = _dataService.Read(failedId, ReadWriteFlags.ReadFromCache, true)?.DisplayName;
                    if (!nonFnpParam.StartsWith("DTC_F1"))
                    {

                        failedParams.Add(nonFnpParam);
                    }
                       
                }
            }
            CreateImageFailedData createImageFailedData = new CreateImageFailedData()
            {
                FailedToReadParams = failedParams.Count > 0 ? failedParams : null,
                FFFailedDTC = _failedDtcList.Count > 0 ? _failedDtcList : null
            };
            return createImageFailedData;
        }

        /// <summary>
        /// Stores the image for the worker thread and runs the export for the Create operation; any
        /// other operation type ends in a plain Exception. A token cancelled by the time the worker
        /// returns is raised as OperationCanceledException.
        /// </summary>
        private void CreateSCMImage(WOFileOperationType operationType, CancellationToken token, ImageInputArguments imageInputArguments = null, WorkOrderImage workOrderImage = null, ImageData isData = null)
        {
            _imageCreationResult = workOrderImage;
            if (operationType == WOFileOperationType.Create)
            {
                ProcessImageExport(isData, WOFileType.XML, imageInputArguments, token);
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                    return;
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Runs PersistImageData on a background thread and blocks until it ends, so callers still
        /// see a synchronous call. Only the XML file type does anything; any other type returns at
        /// once.
        /// </summary>
        private void ProcessImageExport(ImageData imageData, WOFileType imageFileFormat, ImageInputArguments imageInputData, CancellationToken token)
        {
            try
            {
                if (imageFileFormat == WOFileType.XML)
                {
                    // A local keeps the thread to join: PersistImageData clears the field when it ends,
                    // which can be before Join is reached. Its failure is rethrown here, on the caller's thread.
                    Exception imageCreationError = null;
                    Thread imageCreationThread = _imageCreationThread = new Thread(() => { try { PersistImageData(imageData, imageInputData, token); } catch (Exception ex) { imageCreationError = ex; } });
                    imageCreationThread.IsBackground = true;
                    imageCreationThread.Start();
                    imageCreationThread.Join();
                    if (imageCreationError != null)
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(imageCreationError).Throw();
                }
            }
            catch (Exception exception)
            {
                // On failure, a thread still held in the field is aborted and the field cleared
                // before the error is logged and rethrown.
                if (_imageCreationThread != null)
                {
                    if (_imageCreationThread.ThreadState != ThreadState.AbortRequested || _imageCreationThread.ThreadState != ThreadState.Aborted)
                    {
                        _imageCreationThread.Abort();
                        _imageCreationThread = null;
                    }
                }
                MsgLogger.Instance.Log(exception, LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Runs on the worker thread. A cancel is logged as information and swallowed, so callers
        /// learn of it only from the token; other errors are logged and rethrown to the worker's
        /// catch in ProcessImageExport. The field is cleared only when no error leaves this method.
        /// </summary>
        private void PersistImageData(ImageData imageData, ImageInputArguments imageArguments, CancellationToken token)
        {
            try
            {
                GenerateSCMImage(imageData, _imageCreationResult, imageArguments, token);
            }
            catch (OperationCanceledException)
            {
                MsgLogger.Instance.LogMeassage("Image creation cancelled", LogLevel.Information);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                throw;
            }
            _imageCreationThread = null;
        }

        /// <summary>
        /// Points the caller's argument object at the image folder plus the image name and stamps
        /// the tool id on it, so the caller's object is changed too. It then writes the image and
        /// raises any cancel that is seen after the write.
        /// </summary>
        private void GenerateSCMImage(ImageData imageData, WorkOrderImage workOrderImage, ImageInputArguments imageInputArguments, CancellationToken token)
        {
            try
            {
                imageInputArguments.DestinationPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + workOrderImage.IName;
                imageInputArguments.ToolId = GetToolId();
                _imageServices.CreateSCMImage(imageData, imageInputArguments, token);
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.Log(exception, LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Deletes each image file and row of the work order, then the work order row, then its
        /// cache entry. Errors are logged but not rethrown, so a failure part-way leaves the rest
        /// in place and gives the caller no sign. The image cache is not updated here.
        /// </summary>
        public void DeleteWorkOrderFromDB(string WOID)
        {
            try
            {
                List<string> imageNames = new List<string>();
                imageNames = _dbService.GetAllImages(WOID, imageNames);

                foreach (string imageName in imageNames)
                {
                    DeleteImageFromDB(imageName);
                }
                _dbService.DeleteWorkorder(WOID);
                _WOrders.RemoveAll(e => e.WOID == WOID);
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.Log(exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// Deletes the file named after the image in the image folder when it exists, then the
        /// image row by name; errors are only logged.
        /// </summary>
        private void DeleteImageFromDB(string selectedWorkOrderInamge)
        {
            try
            {
                string imageFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + selectedWorkOrderInamge;

                if (System.IO.File.Exists(imageFile))
                {
                    System.IO.File.Delete(imageFile);
                }
                _dbService.DeleteImage(selectedWorkOrderInamge);
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.Log(exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// Checks the cache, not the database.
        /// </summary>
        private bool ImageWithDuplicateName(string workOrderImage, string workOrderId)
        {
            return _WOImages.Find(e => e.IName == workOrderImage && e.WOID == workOrderId) != null;
        }

        /// <summary>
        /// Refuses the whole batch, before anything is deleted, if any entry has the status
        /// "Active".
        /// </summary>
        public void DeleteWorkOrders(List<WorkOrder> selectedWorkOrders)
        {
            if (selectedWorkOrders.Exists(e => e.WOStatus == "Active"))
            {
                throw new DiagnosticException() { ErrorDesc = _translationMetadataService.Get("MsgActiveWorkorderCannotBeDeleted", TargetMetadataType.Internal) };
            }
            foreach (var workporder in selectedWorkOrders)
            {
                DeleteWorkOrderFromDB(workporder.WOID);
            }
        }

        /// <summary>
        /// Removes images, taking the first image's work order from the cache; the list must be
        /// non-empty and that work order must be cached. An active work order blocks the call
        /// unless deleteIfWOActive is set. Without that flag, an image that is the only cached one
        /// of its work order deletes the whole work order instead. The work order is then dropped
        /// from the cache, and all caches are reloaded from the database, which brings back any
        /// work order still stored.
        /// </summary>
        public void DeleteImages(List<WorkOrderImage> selectedWorkOrderImages, bool deleteIfWOActive = false)
        {
            // For deliting image from work Order
            WorkOrder trackedWorkOrder = _WOrders.Find(x => x.WOID == selectedWorkOrderImages[0].WOID);
            if (trackedWorkOrder.WOStatus == "Active" && !deleteIfWOActive)
            {
                throw new DiagnosticException() { ErrorCode = 151093506, ErrorDesc = _translationMetadataService.Get("MsgActiveWorkorderImageCannotBeDeleted", TargetMetadataType.Internal) };
            }
            else
            {
                foreach (var image in selectedWorkOrderImages)
                {
                    if (IsLastImage(image) && !deleteIfWOActive)
                    {
                        DeleteWorkOrderFromDB(trackedWorkOrder.WOID);
                    }
                    else
                    {
                        DeleteImageFromDB(image.IName);
                    }
                    if (!IsLastImage(image) && IsAllImagesDeleted(selectedWorkOrderImages))//delete all images other than last
                    {
                        DeleteWorkOrderFromDB(trackedWorkOrder.WOID);
                    }
                    // The cache entry is removed by work order id and name, so IsLastImage sees
                    // the smaller count for the next image.
                    _WOImages.RemoveAll(e => e.WOID == image.WOID && e.IName == image.IName);
                }
            }
            _WOrders.RemoveAll(e => e.WOID == trackedWorkOrder.WOID);
            //re-initialize the records to remove the work orders and work order images which are deleted
            InitializeRecords(_selectedSystem, false);
        }

        /// <summary>
        /// True when the cache holds no image for any of the given images' work orders.
        /// </summary>
        public bool IsAllImagesDeleted(List<WorkOrderImage> selectedWorkOrderImages)
        {
            return !selectedWorkOrderImages.Any(e => Is1imageDeleted(e));
        }

        /// <summary>
        /// True when the cache still holds any image belonging to that image's work order.
        /// </summary>
        private bool Is1imageDeleted(WorkOrderImage e)
        {
            return _WOImages.Any(row => row.WOID == e.WOID);
        }

        /// <summary>
        /// Counts cached images with the same work order id and is true only for exactly one, so
        /// zero cached images gives false.
        /// </summary>
        public bool IsLastImage(WorkOrderImage selectedWorkOrderImage)
        {
            var imagelist = new List<WorkOrderImage>();
            foreach (var imageName in _WOImages)
            {
                if (imageName.WOID == selectedWorkOrderImage.WOID)
                {
                    imagelist.Add(imageName);
                }
            }
            if (imagelist.Count == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes each template's file and row by name, then reloads the caches. An exception
        /// stops the loop and is only logged, leaving the later templates in place.
        /// </summary>
        public void DeleteTemplates(List<WorkOrderTemplate> selectedWorkOrderTemplates)
        {
            try
            {
                foreach (var template in selectedWorkOrderTemplates)
                {
                    string templateFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + template.TName;

                    if (System.IO.File.Exists(templateFile))
                    {
                        System.IO.File.Delete(templateFile);
                    }
                    _dbService.DeleteTemplate(template.TName);
                }
                InitializeRecords(_selectedSystem, false);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Reads the Header and Image nodes of an exported image file and checks that it belongs to
        /// this tool. With a ToolId attribute, that value must equal GetToolId; without one, the
        /// image file name must start with "AI". A cached image of the same name is replaced,
        /// otherwise the image is added. A missing required attribute throws out of this method
        /// unchanged; only UnauthorizedAccessException is turned into the permission message.
        /// </summary>
        public bool ImportImage(string FileName, string filePath)
        {
            try
            {
                var scmNames = new List<string>() { "ExportedImage/Header", "ExportedImage/Image" };
                var imageNodes = _imageServices.GetImageNodesData(filePath, scmNames);
                if (imageNodes.Count == 0)
                {
                    throw new DiagnosticException() { ErrorCode = 151093762, ErrorDesc = _translationMetadataService.Get("MsgInvalidImageConfigFile", TargetMetadataType.Internal) };
                }
                XmlNode scmNode = imageNodes[scmNames[0]];
                XmlNode toolConfigNode = imageNodes[scmNames[1]];
                var imageName = scmNode.Attributes["ImageName"].InnerText;
                // Falls back to the image name when ImageFileName is absent.
                var imageFileName = scmNode.Attributes["ImageFileName"]?.InnerText ?? scmNode.Attributes["ImageName"]?.InnerText;

                if (toolConfigNode.Attributes["ToolId"] != null)
                {
                    if (toolConfigNode.Attributes["ToolId"].InnerText != GetToolId())
                    {
                        throw new DiagnosticException() { ErrorCode = 151093763, ErrorDesc = string.Format(_translationMetadataService.Get("MsgInvalidToolImageFile", TargetMetadataType.Internal), FileName) };
                    }
                }
                else if (!imageFileName.StartsWith("AI"))
                {
                    throw new DiagnosticException() { ErrorCode = 151093763, ErrorDesc = string.Format(_translationMetadataService.Get("MsgInvalidToolImageFile", TargetMetadataType.Internal), FileName) };
                }

                WorkOrderImage imageToImport = _WOImages.Find(x => x.IName == imageName);
                // Built from the header. ImageCreationDate is parsed with the current culture,
                // CreatedInVer comes from the parent node's Version, and
                // IsTemplateCreationSupported defaults to true when that attribute is absent.
                WorkOrderImage importedImageDetail = new WorkOrderImage
                {
                    ECMName = scmNode.Attributes["ECM"].InnerText,
                    SystemTypeName = scmNode.Attributes["SystemTypeName"].InnerText,
                    IName = scmNode.Attributes["ImageName"].InnerText,
                    IFileName = imageFileName,
                    IType = Conversions.ConvertWorkOrderImageTypeToStringValue(scmNode.Attributes["ImageType"].InnerText),
                    IDate = DateTime.Parse(scmNode.Attributes["ImageCreationDate"].InnerText),
                    IECMState = scmNode.Attributes["ECMState"].InnerText,
                    IFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + string.Empty,
                    ImgWONotes = scmNode.Attributes["ImgTechnicianNote"].InnerText,
                    ProductId = scmNode.Attributes["ProductId"].InnerText,
                    SECMMktName = scmNode.Attributes["SystemTypeName"].InnerText,
                    ImageStatus = "Active",
                    CreatedInVer = scmNode.ParentNode.Attributes["Version"].InnerText,
                    ModuleID = "",
                    WOID = scmNode.Attributes["WOID"].InnerText,
                    IsTemplateCreationSupported = scmNode?.Attributes["IsTemplateCreationSupported"] != null ? Convert.ToBoolean(scmNode.Attributes["IsTemplateCreationSupported"].InnerText) : true
                };

                return ValidateImageForImport(imageToImport, importedImageDetail, filePath, scmNode, toolConfigNode);
            }
            catch (UnauthorizedAccessException)
            {
                throw new DiagnosticException() { ErrorCode = 150995458, ErrorDesc = _metadataService.TranslationMetadata.Get("MsgPermissionDeniedFileLocation", TargetMetadataType.Internal) };
            }
        }

        private bool ValidateImageForImport(WorkOrderImage currentWorkOrderImage, WorkOrderImage importedImageDetail, string filePath, XmlNode scmNode, XmlNode toolConfigNode)
        {
            if (currentWorkOrderImage != null)
            {
                return UpdateWorkOrderForImportedImage(currentWorkOrderImage, importedImageDetail, filePath);
            }
            return AddWorkOrderForImportedImage(importedImageDetail, filePath, scmNode, toolConfigNode);
        }

        /// <summary>
        /// The current image's file and row are removed before the import is tried, and the
        /// imported image's date is set to now. A failed import therefore leaves no copy of the old
        /// image and ends in a DiagnosticException.
        /// </summary>
        private bool UpdateWorkOrderForImportedImage(WorkOrderImage currentWorkOrderImage, WorkOrderImage importedImageDetail, string filePath)
        {
            DeleteImageFromDB(currentWorkOrderImage.IName);
            importedImageDetail.IDate = DateTime.Parse(DateTime.Now.ToString());

            if (ImportSCMImage(filePath, importedImageDetail))
            {
                InitializeRecords(_selectedSystem, false);
                return true;
            }
            throw new DiagnosticException() { ErrorCode = 151093761, ErrorDesc = string.Format(_translationMetadataService.Get("MsgImageImportFailed", TargetMetadataType.Internal), currentWorkOrderImage.IName) };
        }

        /// <summary>
        /// Creates an Inactive work order from the header only when neither the cache nor the
        /// database has its id; every header attribute except CustomerUnitNumber is required. The
        /// image itself is then imported and the caches reloaded.
        /// </summary>
        private bool AddWorkOrderForImportedImage(WorkOrderImage importedImageDetail, string filePath, XmlNode scmNode, XmlNode toolConfigNode)
        {
            var currentWorkOrder = _WOrders.Find(x => x.WOID == scmNode.Attributes["WOID"].InnerText);
            if (currentWorkOrder == null && !_dbService.IsWorkOrderPresent(scmNode.Attributes["WOID"].InnerText))
            {
                currentWorkOrder = new WorkOrder
                {
                    WOID = scmNode.Attributes["WOID"].InnerText,
                    WOName = scmNode.Attributes["WorkOrderName"].InnerText,
                    CustomerName = scmNode.Attributes["CustomerName"].InnerText,
                    CustomerContact = scmNode.Attributes["CustomerContact"].InnerText,
                    TechnicianName = scmNode.Attributes["TechnicianName"].InnerText,
                    ServSiteLocation = scmNode.Attributes["ServiceSite"].InnerText,
                    WOStatus = "Inactive",
                    VMake = scmNode.Attributes["VehicleMake"].InnerText,
                    VModel = scmNode.Attributes["VehicleModel"].InnerText,
                    UNumber = scmNode.Attributes["VehicleUnitNumber"].InnerText,
                    VID = scmNode.Attributes["VehicleId"].InnerText,
                    VOdometer = scmNode.Attributes["VehicleOdometer"].InnerText,
                    EMake = scmNode.Attributes["EngineMake"].InnerText,
                    EModel = scmNode.Attributes["EngineModel"].InnerText,
                    ECMSN = scmNode.Attributes["ECMSerialNumber"].InnerText,
                    StartRepairDate = DateTime.Parse(scmNode.Attributes["StartRepairDate"].InnerText),
                    LastModifiedDate = DateTime.Parse(scmNode.Attributes["LastModifiedDate"].InnerText),
                    WONotes = scmNode.Attributes["WorkOrderTehnicianNotes"].InnerText,
                    ECMSerialNumbers = scmNode.Attributes["ECMSerialNumbers"].InnerText,
                    ECMName = scmNode.Attributes["ECM"].InnerText,
                    SystemTypeName = scmNode.Attributes["SystemTypeName"].InnerText,
                    ProductId = scmNode.Attributes["ProductId"].InnerText,
                    ToolVersion = scmNode.ParentNode.Attributes["Version"].InnerText,
                    CustomerUnitNumber = scmNode.Attributes["CustomerUnitNumber"]?.InnerText ?? string.Empty
                };
                _dbService.AddWorkOrderRecordToDB(currentWorkOrder);
            }
            if (ImportSCMImage(filePath, importedImageDetail))
            {
                InitializeRecords(_selectedSystem, false);
                return true;
            }
            throw new DiagnosticException() { ErrorCode = 151093761, ErrorDesc = string.Format(_translationMetadataService.Get("MsgImageImportFailed", TargetMetadataType.Internal), importedImageDetail.IName) };
        }

        /// <summary>
        /// Copies the file into the image folder under the image name and adds the image row. The
        /// destination must stay inside that folder, so a name such as ..\x is refused; the status
        /// reflects the folder check and the copy. Errors are logged and give false.
        /// </summary>
        private bool ImportSCMImage(string filePath, WorkOrderImage imageToImport)
        {
            bool status = false;
            try
            {
                string imageFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files";
                string destinationFile = imageFolder + "\\" + imageToImport.IName;
                if (IsPathInsideFolder(imageFolder, destinationFile) && _imageServices.ImportImage(filePath, destinationFile) == ErrorCodes.SUCCESS)
                {
                    _dbService.AddImageRecordToDB(imageToImport);
                    status = true;
                }
                else
                {
                    status = false;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return status;
        }

        private static bool IsPathInsideFolder(string folder, string path)
        {
            // The image folder and its files are joined with "\\", as everywhere in this service.
            string folderFull = Path.GetFullPath(folder).TrimEnd('\\', '/') + "\\";
            // Both paths are resolved and compared case-insensitively. For example, folder
            // C:\Data\Img becomes C:\Data\Img\; C:\Data\Img\a passes, C:\Data\Img\..\a resolves to
            // C:\Data\a and fails, and C:\Data\Img2\a fails because of the added separator.
            return Path.GetFullPath(path).StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Template counterpart of ImportImage: without a ToolId attribute, the template name must
        /// start with "T". A cached template of the same name is replaced, otherwise the template
        /// is added. Nothing is caught here, so file and attribute errors reach the caller
        /// unchanged.
        /// </summary>
        public bool ImportTemplate(string filePath)
        {
            var templateNames = new List<string>() { "ExportedTemplate/Header", "ExportedTemplate/Template" };
            var templateNodes = _templateServices.GetTemplateNodesData(filePath, templateNames);
            if (templateNodes.Count == 0)
            {
                throw new DiagnosticException() { ErrorCode = 151097602, ErrorDesc = _translationMetadataService.Get("MsgInvalidTemplateConfigFile", TargetMetadataType.Internal) };
            }
            XmlNode scmTemplateNode = templateNodes[templateNames[0]];
            XmlNode toolConfigNode = templateNodes[templateNames[1]];
            var templateName = scmTemplateNode.Attributes["TemplateName"].InnerText;
            if (toolConfigNode.Attributes["ToolId"] != null)
            {
                if (toolConfigNode.Attributes["ToolId"].InnerText != GetToolId())
                {
                    throw new DiagnosticException() { ErrorCode = 151097604, ErrorDesc = string.Format(_translationMetadataService.Get("MsgInvalidToolTemplateFile", TargetMetadataType.Internal), templateName) };
                }
            }
            else if (!templateName.StartsWith("T"))
            {
                throw new DiagnosticException() { ErrorCode = 151097604, ErrorDesc = string.Format(_translationMetadataService.Get("MsgInvalidToolTemplateFile", TargetMetadataType.Internal), templateName) };
            }

            WorkOrderTemplate currentWorkOrderTemplate = _WOTemplates.Find(x => x.TName == templateName);
            return ValidateTemplateForImport(currentWorkOrderTemplate, templateName, scmTemplateNode, toolConfigNode, filePath);
        }

        /// <summary>
        /// Lets callers ask, before an import, whether a template of that name is cached. Any error
        /// is logged and gives an empty name and false.
        /// </summary>
        public Tuple<string, bool> IsExistingTemplate(string filePath)
        {
            var templateName = string.Empty;
            bool isExistingTemplate = false;

            try
            {
                var templateNames = new List<string>() { "ExportedTemplate/Header", "ExportedTemplate/Template" };
                var templateNodes = _templateServices.GetTemplateNodesData(filePath, templateNames);

                if (templateNodes.Count > 0)
                {
                    XmlNode scmTemplateNode = templateNodes[templateNames[0]];
                    templateName = scmTemplateNode.Attributes["TemplateName"].InnerText;
                    isExistingTemplate = _WOTemplates.Find(x => x.TName == templateName) != null;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return new Tuple<string, bool>(templateName, isExistingTemplate);
        }

        /// <summary>
        /// Image counterpart of IsExistingTemplate, with the same empty-name, false result on
        /// error.
        /// </summary>
        public Tuple<string, bool> IsExistingImage(string filePath)
        {
            var imageName = string.Empty;
            bool isExistingImage = false;
            try
            {
                var scmNames = new List<string>() { "ExportedImage/Header", "ExportedImage/Image" };
                var imageNodes = _imageServices.GetImageNodesData(filePath, scmNames);
                if (imageNodes.Count > 0)
                {
                    XmlNode scmNode = imageNodes[scmNames[0]];
                    imageName = scmNode.Attributes["ImageName"].InnerText;
                    isExistingImage = _WOImages.Find(x => x.IName == imageName) != null;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return new Tuple<string, bool>(imageName, isExistingImage);
        }

        private bool ValidateTemplateForImport(WorkOrderTemplate currentWorkOrderTemplate, string templateFile, XmlNode scmTemplateNode, XmlNode toolConfigNode, string filePath)
        {
            if (currentWorkOrderTemplate != null)
            {
                return UpdateWorkOrderForImportedTemplate(currentWorkOrderTemplate, templateFile, filePath);
            }
            return AddWorkOrderForImportedTemplate(templateFile, scmTemplateNode, toolConfigNode, filePath);
        }

        private bool UpdateWorkOrderForImportedTemplate(WorkOrderTemplate currentWorkOrderTemplate, string templateFile, string filePath)
        {
            //just explicit call to the delete single template method will cause issues because the _WOTemplates collection isn't updated on the UI
            //and this leads to an issue where we get duplicate templates for 1 template
            List<WorkOrderTemplate> selectedTemplate = new List<WorkOrderTemplate>();
            //adding curr UI template to the list
            selectedTemplate.Add(currentWorkOrderTemplate);

            DeleteTemplates(selectedTemplate);
            // Reloads with activateWO true, then sets the date to now and imports through the same
            // object, keeping its TID. On success the template is added to the cache before a
            // final reload without activation.
            InitializeRecords(_selectedSystem, true);
            
            currentWorkOrderTemplate.TDate = DateTime.Parse(DateTime.Now.ToString());
            if (ImportSCMTemplate(filePath, currentWorkOrderTemplate))
            {
                _WOTemplates.Add(currentWorkOrderTemplate);
                InitializeRecords(_selectedSystem, false);
                return true;
            }
            throw new DiagnosticException() { ErrorCode = 151097601, ErrorDesc = string.Format(_translationMetadataService.Get("MsgTemplateImportFailed", TargetMetadataType.Internal), currentWorkOrderTemplate.TName) };
        }

        /// <summary>
        /// Gives the imported template a fresh Guid id and takes the rest from the header. On a
        /// failed import, the row that ImportSCMTemplate may have added is deleted by name before
        /// the DiagnosticException is thrown.
        /// </summary>
        private bool AddWorkOrderForImportedTemplate(string templateFile, XmlNode scmTemplateNode, XmlNode toolConfigNode, string filePath)
        {
            WorkOrderTemplate importedTemplateDetail = new WorkOrderTemplate
            {
                TID = System.Guid.NewGuid().ToString(),
                TName = scmTemplateNode.Attributes["TemplateName"].InnerText,
                TDate = DateTime.Parse(scmTemplateNode.Attributes["TemplateCreationDate"].InnerText),
                TNotes = scmTemplateNode.Attributes["TemplateTechnicianNote"].InnerText,
                TOrigin = scmTemplateNode.Attributes["Origin"].InnerText,
                TFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + string.Empty,
                CustomerName = scmTemplateNode.Attributes["CustomerName"].InnerText,
                ECMName = scmTemplateNode.Attributes["ECM"].InnerText,
                SystemTypeName = scmTemplateNode.Attributes["SystemTypeName"].InnerText,
                ProductId = scmTemplateNode.Attributes["ProductId"].InnerText,
                ToolVersion = scmTemplateNode.ParentNode.Attributes["Version"].InnerText,
                CreatedInVer = scmTemplateNode.ParentNode.Attributes["Version"].InnerText,
                ModuleID = ""
            };

            if (ImportSCMTemplate(filePath, importedTemplateDetail))
            {
                _WOTemplates.Add(importedTemplateDetail);
                InitializeRecords(_selectedSystem, false);
                return true;
            }
            else
            {
                _dbService.DeleteTemplate(importedTemplateDetail.TName);
                throw new DiagnosticException() { ErrorCode = 151097601, ErrorDesc = string.Format(_translationMetadataService.Get("MsgTemplateImportFailed", TargetMetadataType.Internal), templateFile) };
            }
        }

        /// <summary>
        /// The template row is added first, and its returned string is the copy destination; an
        /// empty string skips the copy and gives false. Errors are logged and give false.
        /// </summary>
        private bool ImportSCMTemplate(string filePath, WorkOrderTemplate templateToImport)
        {
            bool status = false;
            try
            {
                string destinationFile = _dbService.AddTemplateRecordToDB(templateToImport);
                if (destinationFile != string.Empty)
                {
                    status = _templateServices.ImportTemplate(filePath, destinationFile) == ErrorCodes.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return status;
        }

        /// <summary>
        /// Exports a stored image with a header built from its work order, which must be in the
        /// cache. Access denied gives the permission message. An IOException with the HResult the
        /// code maps to the disk-full message gives that message, and other IOExceptions give
        /// false. A DiagnosticException, including the one thrown below for a failed export, is
        /// logged and rethrown; any other error is logged and gives false.
        /// </summary>
        public bool ExportImage(string destinationFilePath, WorkOrderImage selectedImage, string toolversion)
        {
            try
            {
                WorkOrder workorder = _WOrders.Find(x => x.WOID == selectedImage.WOID);

                if (ExportSCMImage(destinationFilePath, workorder, selectedImage, toolversion) == ErrorCodes.SUCCESS)
                {
                    return true;
                }
                else
                {
                    throw new DiagnosticException() { ErrorCode = 151094017, ErrorDesc = string.Format(_translationMetadataService.Get("MsgExportImageFailed", TargetMetadataType.Internal), selectedImage.IName) };
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw new DiagnosticException() { ErrorCode = 150995458, ErrorDesc = _metadataService.TranslationMetadata.Get("MsgPermissionDeniedFileLocation", TargetMetadataType.Internal) };
            }
            catch (IOException ex)
            {
                if (ex.HResult == -2147024784)
                {
                    throw new DiagnosticException() { ErrorCode = 150995457, ErrorDesc = _metadataService.TranslationMetadata.Get("MsgExportDiskFull", TargetMetadataType.Internal) };
                }
                // Other IO errors give false without being logged.
                return false;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                if (ex is DiagnosticException)
                {
                    throw;
                }
                return false;
            }
        }

        private ErrorCodes ExportSCMImage(string destinationFilePath, WorkOrder workorder, WorkOrderImage selectedImage, string toolversion)
        {
            string WOFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + selectedImage.IName;
            ExportImageInputArguments exportArguments = GetExportImageInputData(WOFile, destinationFilePath, workorder, selectedImage, toolversion);
            return _imageServices.ExportImage(exportArguments);
        }

        /// <summary>
        /// Dates are written as MM/dd/yyyy HH:mm, so minutes are the finest unit that reaches
        /// DateTime.Parse in ImportImage. The header is serialized with an empty namespace mapping
        /// so that no xmlns attributes appear, and the XML text is handed to ImageServices along
        /// with the source and destination paths.
        /// </summary>
        private ExportImageInputArguments GetExportImageInputData(string imagePath, string destinationFilePath, WorkOrder workorder, WorkOrderImage selectedImage, string toolversion)
        {
            ExportedImage image = new ExportedImage()
            {
                Version = toolversion,
                Header = new Header
                {
                    WOID = workorder.WOID,
                    Location = selectedImage.IName,
                    ImageCreationDate = selectedImage.IDate.ToString("MM/dd/yyyy HH:mm"),
                    ECM = selectedImage.ECMName,
                    SystemTypeName = selectedImage.SystemTypeName,
                    ECMState = selectedImage.IECMState,
                    ImageName = selectedImage.IName,
                    ImageFileName = selectedImage.IFileName,
                    ImageType = Conversions.ConvertWorkOrderImageTypeToStringValue(selectedImage.IType),
                    SECMMktName = selectedImage.SECMMktName,
                    ImgTechnicianNote = selectedImage.ImgWONotes,
                    XSLStatus = "SECM",
                    WorkOrderName = workorder.WOName,
                    CustomerName = workorder.CustomerName,
                    WorkOrderStatus = workorder.WOStatus,
                    EngineMake = workorder.EMake,
                    EngineModel = workorder.EModel,
                    VehicleOdometer = workorder.VOdometer,
                    VehicleMake = workorder.VMake,
                    VehicleModel = workorder.VModel,
                    VehicleId = workorder.VID,
                    VehicleUnitNumber = workorder.UNumber,
                    StartRepairDate = workorder.StartRepairDate.ToString("MM/dd/yyyy HH:mm"),
                    LastModifiedDate = workorder.LastModifiedDate.ToString("MM/dd/yyyy HH:mm"),
                    CustomerContact = workorder.CustomerContact,
                    CustomerUnitNumber = workorder.CustomerUnitNumber,
                    TechnicianName = workorder.TechnicianName,
                    ServiceSite = workorder.ServSiteLocation,
                    ECMSerialNumber = workorder.ECMSN,
                    ECMSerialNumbers = workorder.ECMSerialNumbers,
                    WorkOrderTehnicianNotes = workorder.WONotes,
                    ProductId = workorder.ProductId,
                    IsTemplateCreationSupported = selectedImage.IsTemplateCreationSupported.ToString()
                }
            };

            XmlSerializer imageSerializer = new XmlSerializer(typeof(ExportedImage));
            var emptyNamepsaces = new XmlSerializerNamespaces();
            emptyNamepsaces.Add("", "");

            using (var stringWriter = new StringWriter())
            {
                imageSerializer.Serialize(stringWriter, image, emptyNamepsaces);
                string serializedString = stringWriter.ToString();
                return new ExportImageInputArguments() { FilePathToExport = imagePath, DestinationFilePath = destinationFilePath, ExportedImageNodeContent = serializedString };
            }
        }

        /// <summary>
        /// No catch here: a non-success result becomes a DiagnosticException, and exceptions from
        /// the template service pass through.
        /// </summary>
        public bool ExportTemplate(string destinationFilePath, WorkOrderTemplate selectedTemplate, string toolversion)
        {
            if (ExportSCMTemplate(destinationFilePath, selectedTemplate, toolversion) == ErrorCodes.SUCCESS)
            {
                return true;
            }
            else
            {
                throw new DiagnosticException() { ErrorCode = 151097857, ErrorDesc = string.Format(_translationMetadataService.Get("MsgExportTemplateFailed", TargetMetadataType.Internal), selectedTemplate.TName) };
            }
        }

        private ErrorCodes ExportSCMTemplate(string destinationFilePath, WorkOrderTemplate selectedTemplate, string toolversion)
        {
            string WOFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + selectedTemplate.TName;
            ExportTemplateInputArguments exportArguments = GetExportTemplateInputData(WOFile, destinationFilePath, selectedTemplate, toolversion);
            return _templateServices.ExportTemplate(exportArguments);
        }

        /// <summary>
        /// Same serialization as the image header, with template fields only and no work order
        /// data.
        /// </summary>
        private ExportTemplateInputArguments GetExportTemplateInputData(string templatePath, string destinationFilePath, WorkOrderTemplate selectedTemplate, string toolversion)
        {
            ExportedTemplate exportedTemplate = new EltaNia.Models.Workorder.ExportedTemplate()
            {
                Version = toolversion,
                Header = new TemplateHeader
                {
                    Location = selectedTemplate.TName,
                    TemplateCreationDate = selectedTemplate.TDate.ToString("MM/dd/yyyy HH:mm"),
                    Origin = selectedTemplate.TOrigin,
                    ECM = selectedTemplate.ECMName,
                    TemplateName = selectedTemplate.TName,
                    SystemTypeName = selectedTemplate.SystemTypeName,
                    TemplateTechnicianNote = selectedTemplate.TNotes,
                    XSLStatus = "Active",
                    CustomerName = selectedTemplate.CustomerName,
                    ProductId = selectedTemplate.ProductId
                }
            };

            XmlSerializer templateSerializer = new XmlSerializer(typeof(ExportedTemplate));
            var emptyNamepsaces = new XmlSerializerNamespaces();
            emptyNamepsaces.Add("", "");

            using (var stringWriter = new StringWriter())
            {
                templateSerializer.Serialize(stringWriter, exportedTemplate, emptyNamepsaces);
                string serializedString = stringWriter.ToString();
                return new ExportTemplateInputArguments() { FilePathToExport = templatePath, DestinationFilePath = destinationFilePath, ExportedTemplateNodeContent = serializedString };
            }
        }

        /// <summary>
        /// Two database calls in a fixed order: the bulk reset comes first and the chosen work
        /// order second, so the chosen one is not reset afterwards.
        /// </summary>
        public void ActivateWorkOrder(string WOID)
        {
            _dbService.SetAllWorkOrdersStatusAsInActive();
            _dbService.SetActiveWorkOrderStatus(WOID);
        }

        /// <summary>
        /// Passes the Cancel operation type with no image data; CreateSCMImage answers anything
        /// other than Create by throwing a plain Exception.
        /// </summary>
        public void CancelImageCreation(CancellationToken token)
        {
            CreateSCMImage(WOFileOperationType.Cancel, token, null, null, null);
        }

        public string GetImageFilePath(string imageName)
        {
            return this.ImageServices.GetImageFilePath(imageName);
        }

        /// <summary>
        /// Writes a template's values to the controller and lists the writes that failed. Null
        /// values are dropped, and an empty remainder returns SERVICE_FAIL; failed write
        /// preconditions return NOT_VALID_STATE with nothing written. Otherwise the result is
        /// SUCCESS even when some writes fail, and those writes appear in postWriteResults.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public ErrorCodes TransferTemplateToSCM(WorkOrderTemplate workOrderTemplate, out List<PostWriteResult> postWriteResults)
        {
            postWriteResults = new List<PostWriteResult>();
            List<string> failedParameters = new List<string>();
            ErrorCodes status = ErrorCodes.SUCCESS;
            try
            {
                Dictionary<string, object> dictionary = _templateServices.ReadTemplate(workOrderTemplate);
                var filteredDictionary = new Dictionary<string, object>();
                foreach (var key in dictionary.Keys)
                {
                    if (dictionary[key] != null)
                    {
                        filteredDictionary.Add(key, dictionary[key]);
                    }
                }
                if (filteredDictionary.Count < 1)
                {
                    return ErrorCodes.SERVICE_FAIL;
                }
                List<string> invalidParameters = new List<string>();
                if (_fnpService.FeaturesAndParameters.Count == 0)
                {
                    _fnpService.BuildTree();
                }
                if (_dataService.CheckWritePreconditions() == ErrorCodes.SUCCESS)
                {
                    // Current values are read first, so entries that already equal them are not
                    // written.
                    var readParameters = _dataService.Read(filteredDictionary.Keys.ToList(), out invalidParameters);
                    RemoveSCMReadOnlyParameters(ref filteredDictionary, readParameters);
                    failedParameters = _dataService.Write(filteredDictionary, ReadWriteFlags.ForceDestinationWrite);
                    if (failedParameters != null && failedParameters.Count > 0)
                    {
                        foreach (var parameterID in failedParameters)
                        {
                            // Only failed ids that were also read get a result; the name is the
                            // feature-tree path or the translated parameter name.
                            if (readParameters.TryGetParameter(parameterID, out IParameter failedParameter))
                            {
                                string displayPath;
                                IFnPElement element = FindFnPElement(parameterID);
                                if (element != null)
                                {
                                    displayPath = element.FullPath.Replace('\\', '/');
                                }
                                else
                                {
                                    displayPath = _metadataService.TranslationMetadata.Get(failedParameter.Properties.NameMnemonic, TargetMetadataType.Internal);
                                }
                                var writeValue = filteredDictionary[parameterID] != null ? filteredDictionary[parameterID] : string.Empty;
                                // Enum values are shown by their translated label. For example, a
                                // write value of "3" finds the enumeration with key 3; a value
                                // that does not parse becomes 0 and looks up key 0; no match shows
                                // the translated "Unknown".
                                if (failedParameter.Properties.DataType == ValueDataType.ST_Enum)
                                {
                                    int more = 0;
                                    int.TryParse(writeValue.ToString(), out more);
                                    var meta = failedParameter.Properties.Enumerations?.Find(x => x.Key == more);
                                    string displayValue;
                                    if (meta != null)
                                    {
                                        displayValue = _metadataService.TranslationMetadata.Get(meta.Mnemonic, TargetMetadataType.Internal);
                                    }
                                    else
                                    {
                                        displayValue = _metadataService.TranslationMetadata.Get("Unknown",TargetMetadataType.Internal);
                                    }
                                    postWriteResults.Add(new PostWriteResult { Name = displayPath, WriteValue = displayValue, Unit = failedParameter.DisplayUnit });
                                }
                                else
                                {
                                    postWriteResults.Add(new PostWriteResult { Name = displayPath, WriteValue = writeValue.ToString(), Unit = failedParameter.DisplayUnit });
                                }
                            }
                        }
                    }
                }
                else
                {
                    status = ErrorCodes.NOT_VALID_STATE;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                throw;
            }
            return status;
        }

        /// <summary>
        /// Removes entries whose value already matches the controller, comparing the display text
        /// for non-enum parameters and the raw value as a string for enums. For example, an entry
        /// P1 = "5" is removed when P1 reads back with display value "5". Keys are collected with
        /// ToList before removal, because a dictionary cannot change while it is being enumerated.
        /// </summary>
        private void RemoveSCMReadOnlyParameters(ref Dictionary<string, object> dictionary, IParameterGroup readParameters)
        {
            foreach (string key in dictionary.Where(p => readParameters.Any(e =>
            {
                if (e.ID == p.Key)
                {
                    if (e.DataType != ValueDataType.ST_Enum)
                    {
                        return e.DisplayValue == p.Value.ToString();
                    }
                    return e.RawValueAs<string>() == p.Value.ToString();
                }
                return false;
            })).Select(p => p.Key).ToList())
            {
                dictionary.Remove(key);
            }
        }

        /// <summary>
        /// Base default that never locks; overrides can return true.
        /// </summary>
        public virtual bool IsTransferLocked()
        {
            return false;
        }
        /// <summary>
        /// When the data service also implements the extended UDS data service interface, its
        /// configuration data is saved first. The key-cycle dialog is then shown through the data
        /// service's communication service, with the key-cycle parameter DIDs. The data service
        /// must be a DataService for the CommService cast.
        /// </summary>
        public async Task<bool> ShowKeyCycle()
        {
            if (_dataService as IZenvivanUDSDataService is IZenvivanUDSDataService zenvivanUDSDataService)
            {
                await zenvivanUDSDataService.SaveConfigurationData();
            }
            return await BaseServices.Services.DialogService.KeyCycleService.Instance.ShowKeyCycle((_dataService as BaseServices.Services.DataService).CommService, 30, _dataService.GetKeyCycleTimeParameterDIDs());

        }

        /// <summary>
        /// Delegates to the feature service; callers treat a null result as a parameter outside the
        /// tree.
        /// </summary>
        public FnPElement FindFnPElement(string key)
        {
            return _fnpService.FindFnPElement(key);
        }

        /// <summary>
        /// Combines the first two configured bytes, high byte first, into an unsigned 16-bit
        /// number. For example, bytes 0x01 and 0x02 give 258, and 0xFF, 0xFF give 65535. Image and
        /// template imports compare the file's ToolId text against this value.
        /// </summary>
        private string GetToolId()
        {
            byte[] toolId = BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolID;
            return ((ushort)((toolId[0] << 8) | toolId[1])).ToString();
        }
        #endregion
    }
}
