/*
 * Checks a server for newer calibration revisions, reads calibration history, downloads
 * calibration archives and unpacks them into a fixed folder, and hands out two helper services
 * looked up by GUID. Public entry points first pass the request token to the registrable service
 * singleton. Server paths then check internet connectivity, require the stored web service wrapper
 * to be a CalOverWebWebservicesWrapper, and fetch a stored access token before calling that
 * wrapper. A download goes through a download check, then an archive transfer to a zip file, then
 * extraction with a path-containment check, and finally deletion of the zip. Most failures come
 * back as ECUCalibrationError pairs inside result objects rather than as exceptions. Both
 * constructors set the GUID fields and class name before Initialize, which builds the decrypter,
 * wrapper, connectivity checker, calibration folder path and both helper services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EltaNia.Models.Metadata;
using EltaNia.Services.ECUCalibration;
using EltaNia.Services.Security;
using Applications.Core;
using BaseServices;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;
using BaseServices.Services.ECUCalibration.Models;
using Common;
using Common.Models;
using Ionic.Zip;
using MetadataServices.Metadata;
using MetadataServices.Models;
using MetadataServices.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SecurityServices;
using WebServices;

namespace EltaNia.Services
{
    public partial class ZenvivanSpeedEcuCalibrationService : FeatureService, IEcuCalibrationService, IFeatureService, INotifyPropertyChanged
    {
        /// <summary>
        /// Class name written into every log message; the constructors set it before Initialize so
        /// that Initialize's own log lines already carry it.
        /// </summary>
        private string className;

        /// <summary>
        /// Root folder for downloaded zip files, extracted calibrations, cleanup and the
        /// containment test. It is empty until Initialize sets it to a fixed two-level subfolder
        /// under the configured BaseDir.
        /// </summary>
        private string calibrationDirectory;

        /// <summary>
        /// Any WebServiceWrapper is accepted, but every server operation here proceeds only when
        /// this is a CalOverWebWebservicesWrapper. Any other type produces an error result, or null
        /// for history.
        /// </summary>
        protected WebServiceWrapper _webServiceWrapper;

        /// <summary>
        /// Source of the stored access token that GetAccessTokenFromDB reads through FetchAppToken.
        /// </summary>
        private IAppSecurityMetadataService securityMetadataService;

        /// <summary>
        /// Built in Initialize and asked before each server call, with 3000 passed as its argument.
        /// </summary>
        private InternetConnectionChecker internetConnectionChecker;

        /// <summary>
        /// Passed to the local DB service in Initialize; ShowFlashConfirmationDialog reads its
        /// texts from _metadataService.TranslationMetadata instead.
        /// </summary>
        private ITranslationMetadataService translationService;

        // The keys GetEcuCustomCalibrationService knows, as text (the calibration certificate screens).
        public const string kZenvivansSpeedEcuLocalDBCalibrationServiceAccessor = "55d33d0a-f974-4d38-9b18-16955e4be6dd", kZenvivansPreferenceEcuCalibrationServiceAccessor = "2f4fa4ba-debd-40e5-9028-c7e775ab33c5";

        /// <summary>
        /// Same value as the first accessor constant. Because it is readonly, only the constructors
        /// can assign it, which is why both do so before calling Initialize, where it is handed to
        /// the local service.
        /// </summary>
        private readonly Guid localCalibrationServiceType;

        /// <summary>
        /// Returned by GetEcuCustomCalibrationService for the local GUIDs; Initialize builds it
        /// after preferenceService because it takes that service as an argument.
        /// </summary>
        private SpeedECUCalibrationLocalDBService localCalibrationService;

        /// <summary>
        /// Same value as the second accessor constant, assigned in both constructors for the same
        /// reason as localCalibrationServiceType.
        /// </summary>
        private readonly Guid preferenceServiceType;

        /// <summary>
        /// Returned by GetEcuCustomCalibrationService for the preference GUIDs, and also shared
        /// with localCalibrationService.
        /// </summary>
        private ZenvivanCalPreferenceDBService preferenceService;

        /// <summary>
        /// Created in Initialize only when still null, and used there only to load
        /// supportedProducts.
        /// </summary>
        private IApplicationMetadataService applicationMetadataService;

        /// <summary>
        /// Product list loaded together with applicationMetadataService and passed to the local
        /// calibration service.
        /// </summary>
        private List<SupportedProductProperties> supportedProducts;

        /// <summary>
        /// The translation service handed to Initialize is read from the base class's metadata
        /// service after the base constructor has run with the given data and metadata services.
        /// </summary>
        public ZenvivanSpeedEcuCalibrationService(string workingDir, IDataService dataService, IMetadataService metadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null) : base(dataService, metadataService)
        {
            this.calibrationDirectory = "";
            // The GUIDs must be assigned before Initialize runs, since Initialize passes them to
            // the two helper services it builds.
            this.localCalibrationServiceType = new Guid("55d33d0a-f974-4d38-9b18-16955e4be6dd");
            this.preferenceServiceType = new Guid("2f4fa4ba-debd-40e5-9028-c7e775ab33c5");
            // Set before Initialize so that its entry and exit log lines carry the class name.
            this.className = "ZenvivanSpeedEcuCalibrationService";
            this.Initialize(workingDir, this._metadataService.TranslationMetadata, webServiceWrapper, calFileDecrypter, appSecurityMetadataService);
        }

        /// <summary>
        /// Passes null for both base constructor arguments and takes the translation service
        /// directly from the caller instead of from a metadata service.
        /// </summary>
        public ZenvivanSpeedEcuCalibrationService(string workingDir, ITranslationMetadataService translationMetadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null) : base(null, null)
        {
            this.calibrationDirectory = "";
            this.localCalibrationServiceType = new Guid("55d33d0a-f974-4d38-9b18-16955e4be6dd");
            this.preferenceServiceType = new Guid("2f4fa4ba-debd-40e5-9028-c7e775ab33c5");
            this.className = "ZenvivanSpeedEcuCalibrationService";
            this.Initialize(workingDir, translationMetadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService);
        }

        /// <summary>
        /// Set once in Initialize, to the caller's decrypter or a new
        /// SpeedCalibrationFileDecrypter. GetCalPackageDetails needs it to be that concrete type.
        /// </summary>
        protected ICalFileDecrypter CalFileDecrypter { get; set; }

        /// <summary>
        /// Returns null when the token check fails, when ScanOnSource is neither Local nor Server,
        /// or when an exception is caught. Local always answers "no update" with an empty version;
        /// Server delegates to the server check.
        /// </summary>
        public async Task<CalibrationUpdateCheckResultDataOM> IsCalibrationRevisionAvailable(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext)
        {
            // The argument list is only built when debug logging is enabled, so ordinary calls
            // avoid the allocation.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    },
                    new Argument
                    {
                        Name = "calibrationDetailsContext",
                        Value = calibrationDetailsContext,
                        Type = "ICalibrationDetailsContext"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, "IsCalibrationRevisionAvailable", arguments, null, null), LogLevel.DEBUG);
            }
            CalibrationUpdateCheckResultDataOM updateCheckResult = null;
            // A failed token check skips all work, and the method returns the initial null.
            if (ZenvivanRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                try
                {
                    switch (calibrationDetailsContext.ScanOnSource)
                    {
                        case CalibrationSource.Local:
                            // The local case does no lookup; it only builds a "no update, empty
                            // version, Local source" result on a worker thread.
                            await Task.Run(delegate()
                            {
                                updateCheckResult = new CalibrationUpdateCheckResultDataOM(false, "", CalibrationSource.Local, null);
                            });
                            break;
                        case CalibrationSource.Server:
                            // The server check returns error results itself for no connection, a
                            // wrong wrapper type or a missing access token, so it normally does
                            // not give null.
                            updateCheckResult = await this.CheckUpdateOnZenvivanSPEEDServer(authToken, calibrationDetailsContext);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed. The method then returns whatever
                    // updateCheckResult held, which is null unless it had already been assigned.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unhandled Exception.", this.className, "IsCalibrationRevisionAvailable", null, null, ex), LogLevel.ERROR);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, "IsCalibrationRevisionAvailable", null, new ReturnValue
            {
                Type = "CalibrationUpdateCheckResultDataOM",
                Value = updateCheckResult
            }, null), LogLevel.DEBUG);
            return updateCheckResult;
        }

        /// <summary>
        /// Same shape as IsCalibrationRevisionAvailable. It returns null for a failed token, an
        /// unknown source or a caught exception; Local gives an empty history, and Server may give
        /// null on its own failure paths.
        /// </summary>
        public async Task<CalibrationHistoryDataOM> GetCalibrationHistory(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    },
                    new Argument
                    {
                        Name = "calibrationDetailsContext",
                        Value = calibrationDetailsContext,
                        Type = "ICalibrationDetailsContext"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, "GetCalibrationHistory", arguments, null, null), LogLevel.DEBUG);
            }
            CalibrationHistoryDataOM calibrationHistory = null;
            if (ZenvivanRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                try
                {
                    switch (calibrationDetailsContext.ScanOnSource)
                    {
                        case CalibrationSource.Local:
                            await Task.Run(delegate()
                            {
                                // An empty history object with no headers or rows stands for "no
                                // local history".
                                calibrationHistory = new CalibrationHistoryDataOM();
                            });
                            break;
                        case CalibrationSource.Server:
                            // The server history method returns null, not an error object, on all
                            // its failure paths.
                            calibrationHistory = await this.GetHistoryFromZenvivanSPEEDServer(authToken, calibrationDetailsContext);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Swallowed like the revision check; calibrationHistory is returned as it
                    // stood when the exception was thrown.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unhandled Exception.", this.className, "GetCalibrationHistory", null, null, ex), LogLevel.ERROR);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, "GetCalibrationHistory", null, new ReturnValue
            {
                Type = "CalibrationHistoryDataOM",
                Value = calibrationHistory
            }, null), LogLevel.DEBUG);
            return calibrationHistory;
        }

        /// <summary>
        /// Preconditions are checked in a fixed order: token, internet, wrapper type, then access
        /// token. A failed token returns null, while each later failure returns a result carrying
        /// an ECUCalibrationError pair and writes an activity log entry under DOWNLOAD_CALIBRATION.
        /// </summary>
        public async Task<DownloadCalibrationResultDataOM> DownloadCalibration(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext, Action<ICalibrationDownloadProgress> downloadMonitorCallback = null)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> list = new List<Argument>();
                list.Add(new Argument
                {
                    Name = "authToken",
                    Value = authToken,
                    Type = "AuthToken"
                });
                list.Add(new Argument
                {
                    Name = "calibrationDetailsContext",
                    Value = calibrationDetailsContext,
                    Type = "ICalibrationDetailsContext"
                });
                list.Add(new Argument
                {
                    Name = "downloadMonitorCallback",
                    Value = downloadMonitorCallback,
                    Type = "Action<ICalibrationDownloadProgress>"
                });
                List<Argument> arguments = list;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, "DownloadCalibration", arguments, null, null), LogLevel.DEBUG);
            }
            // Unlike the later checks, a failed token gives null rather than an error result and
            // writes no activity log entry.
            if (!ZenvivanRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Invalid Token!", this.className, "DownloadCalibration", null, null, null), LogLevel.ERROR);
                return null;
            }
            // Connectivity is tested before the wrapper and token checks, so an offline tool
            // always reports error (10, 6) whatever else is wrong.
            if (!await this.internetConnectionChecker.IsConnectedToInternet(3000))
            {
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM = new DownloadCalibrationResultDataOM();
                downloadCalibrationResultDataOM.Error = new ECUCalibrationError(10, 6);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Internet connection Unavailable", this.className, "DownloadCalibration", null, new ReturnValue
                {
                    Type = "DownloadCalibrationResultDataOM",
                    Value = downloadCalibrationResultDataOM
                }, null), LogLevel.ERROR);
                // The activity log records the failure category and a code string separately from
                // the diagnostic log written just above.
                IActivityLogger instance = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("");
                instance.Log<string>("DOWNLOAD_CALIBRATION", "INTERNET_CONNECTION_UNAVAILABLE", "Error");
                return downloadCalibrationResultDataOM;
            }
            // Only this wrapper type offers the download-check and file-transfer calls that
            // ExecuteCalibrationDownload uses.
            CalOverWebWebservicesWrapper calOverWebWebservicesWrapper = this._webServiceWrapper as CalOverWebWebservicesWrapper;
            if (calOverWebWebservicesWrapper == null)
            {
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM2 = new DownloadCalibrationResultDataOM();
                downloadCalibrationResultDataOM2.Error = new ECUCalibrationError(-1, -1);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ZenvivanWebServiceWrapper type not supported", this.className, "DownloadCalibration", null, new ReturnValue
                {
                    Type = "DownloadCalibrationResultDataOM",
                    Value = downloadCalibrationResultDataOM2
                }, null), LogLevel.ERROR);
                IActivityLogger instance = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("");
                instance.Log<string>("DOWNLOAD_CALIBRATION", "INVALID_WEB_SERVICE_WRAPPER", "Error");
                return downloadCalibrationResultDataOM2;
            }
            // GetAccessTokenFromDB returns an empty string, never null, when no token is stored,
            // so IsNullOrEmpty covers both outcomes.
            string accessTokenFromDB = this.GetAccessTokenFromDB(authToken);
            if (string.IsNullOrEmpty(accessTokenFromDB))
            {
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM3 = new DownloadCalibrationResultDataOM();
                downloadCalibrationResultDataOM3.Error = new ECUCalibrationError(10, 5);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No valid Access Token", this.className, "DownloadCalibration", null, new ReturnValue
                {
                    Type = "DownloadCalibrationResultDataOM",
                    Value = downloadCalibrationResultDataOM3
                }, null), LogLevel.ERROR);
                IActivityLogger instance = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("");
                instance.Log<string>("DOWNLOAD_CALIBRATION", "NO_VALID_ACCESS_TOKEN", "Error");
                return downloadCalibrationResultDataOM3;
            }
            DownloadCalibrationResultDataOM result;
            try
            {
                // The version code and revision come from the context. The version code picks the
                // calibration on the server, and the revision is only copied into the final
                // result.
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM4 = await this.ExecuteCalibrationDownload(calOverWebWebservicesWrapper, accessTokenFromDB, calibrationDetailsContext.CalibrationVersionCode, calibrationDetailsContext.CalibrationRevision);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, "DownloadCalibration", null, new ReturnValue
                {
                    Type = "DownloadCalibrationResultDataOM",
                    Value = downloadCalibrationResultDataOM4
                }, null), LogLevel.DEBUG);
                result = downloadCalibrationResultDataOM4;
            }
            catch (Exception exception)
            {
                // Any exception from the download chain maps to (10, 3), the same pair used when
                // the download check returns no data.
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM6 = new DownloadCalibrationResultDataOM();
                downloadCalibrationResultDataOM6.Error = new ECUCalibrationError(10, 3);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error Downloading calibration", this.className, "DownloadCalibration", null, new ReturnValue
                {
                    Type = "DownloadCalibrationResultDataOM",
                    Value = downloadCalibrationResultDataOM6
                }, exception), LogLevel.ERROR);
                result = downloadCalibrationResultDataOM6;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list when the token check fails; otherwise returns the decrypter's list
        /// as is. Virtual, so derived services may replace the extraction.
        /// </summary>
        public virtual List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath)
        {
            string methodName = "ExtractCalibration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    },
                    new Argument
                    {
                        Name = "calibrationFilePath",
                        Value = calibrationFilePath,
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "outputFolderPath",
                        Value = outputFolderPath,
                        Type = "String"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            List<string> files = new List<string>();
            if (ZenvivanRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                // The decrypter does the extraction; this method adds only the token gate and
                // logging.
                files = this.CalFileDecrypter.ExtractCalibration(calibrationFilePath, outputFolderPath);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "List<string>",
                Value = files
            }, null), LogLevel.DEBUG);
            return files;
        }

        /// <summary>
        /// Returns an empty list on a failed token; otherwise returns what the decrypter reports
        /// for the package.
        /// </summary>
        public List<string> GetCalPackageDetails(AuthToken authToken, string calibrationFilePath)
        {
            string methodName = "GetCalPackageDetails";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    },
                    new Argument
                    {
                        Name = "calibrationFilePath",
                        Value = calibrationFilePath,
                        Type = "String"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            List<string> directories = new List<string>();
            if (ZenvivanRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                // The direct cast requires the decrypter given to the constructor, if any, to be a
                // SpeedCalibrationFileDecrypter; any other type makes the cast throw
                // InvalidCastException to the caller, since nothing here catches it.
                directories = ((SpeedCalibrationFileDecrypter)this.CalFileDecrypter).GetCalPackageDetails(calibrationFilePath, null);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "List<string>",
                Value = directories
            }, null), LogLevel.DEBUG);
            return directories;
        }

        /// <summary>
        /// Returns null when _dataService is not an IEcuCalibrationDataService, null included; no
        /// token check is made here.
        /// </summary>
        public async Task<Dictionary<string, string>> GetECUCalibrationFeatureParameters()
        {
            string methodName = "GetECUCalibrationFeatureParameters";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, null, null, null), LogLevel.DEBUG);
            }
            Dictionary<string, string> ecuCalibrationFeatureParameters = null;
            IEcuCalibrationDataService dataService = this._dataService as IEcuCalibrationDataService;
            if (dataService != null)
            {
                // ReadWriteFlags.None is passed as the read flag for the parameter read.
                ecuCalibrationFeatureParameters = await dataService.ReadECUCalibrationParameters(ReadWriteFlags.None);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "Dictionary<string, string>",
                Value = ecuCalibrationFeatureParameters
            }, null), LogLevel.DEBUG);
            return ecuCalibrationFeatureParameters;
        }

        /// <summary>
        /// Returns null when _dataService is not an IEcuCalibrationDataService, or when the data
        /// service's result is not the concrete CalibrationCompatibilityCheckResultOM type.
        /// </summary>
        public virtual ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string methodName = "CheckCalibrationCompatibility";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "compatibilityCheckParameters",
                        Value = compatibilityCheckParameters,
                        Type = "Dictionary<string, string>"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            CalibrationCompatibilityCheckResultOM calibrationCompatibilityCheckResultOM = null;
            IEcuCalibrationDataService ecuCalibrationDataService = this._dataService as IEcuCalibrationDataService;
            if (ecuCalibrationDataService != null)
            {
                // The as cast turns any other implementation of the result interface into null
                // rather than throwing.
                calibrationCompatibilityCheckResultOM = (ecuCalibrationDataService.CheckCalibrationCompatibility(compatibilityCheckParameters) as CalibrationCompatibilityCheckResultOM);
            }
            // The "Successful" text shows the result object's ToString, or an empty value when it
            // is null.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, string.Format("Compatibility check Successful={0}", calibrationCompatibilityCheckResultOM), this.className, methodName, null, null, null), LogLevel.DEBUG);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "ICalibrationCompatibilityCheckResultOM",
                Value = calibrationCompatibilityCheckResultOM
            }, null), LogLevel.DEBUG);
            return calibrationCompatibilityCheckResultOM;
        }

        /// <summary>
        /// Maps a GUID to one of the two helper services built in Initialize.
        /// </summary>
        public ICustomEcuCalibrationService GetEcuCustomCalibrationService(Guid type)
        {
            string methodName = "GetEcuCustomCalibrationService";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "type",
                        Value = type,
                        Type = "Guid"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            // Stays null for any unrecognised GUID, and the caller receives that null.
            ICustomEcuCalibrationService result = null;
            // Only the two GUIDs set in the constructor, and the two that the calibration screens
            // ask with for the same services, are recognised. Any other type returns null.
            if (type == this.localCalibrationServiceType || type == new Guid("485D7859-D283-4FA8-A11A-220B68B19CC9"))
            {
                result = this.localCalibrationService;
            }
            else if (type == this.preferenceServiceType || type == new Guid("05DCB1D5-505A-4D23-A189-C1EB3A30B924"))
            {
                result = this.preferenceService;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "ICustomEcuCalibrationService",
                Value = result
            }, null), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Always allows programming to proceed; virtual so derived services can add real checks.
        /// </summary>
        public virtual bool CheckPreProgrammingConditions(IReadOnlyDictionary<string, string> validationParameters)
        {
            return true;
        }

        /// <summary>
        /// Returns true only when a StepTitle parameter is present and the user picks Yes. A
        /// missing dictionary or key, a No answer or any exception gives false.
        /// </summary>
        public virtual bool ShowFlashConfirmationDialog(IReadOnlyDictionary<string, string> validationParameters)
        {
            string methodName = "ShowFlashConfirmationDialog";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "validationParameters",
                        Value = validationParameters,
                        Type = "IReadOnlyDictionary<string, string>"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            bool confirmed = false;
            try
            {
                string message = string.Empty;
                string stepTitle;
                // Without StepTitle no dialog is shown, and confirmed keeps its false default.
                if (validationParameters != null && validationParameters.TryGetValue("StepTitle", out stepTitle))
                {
                    // The translated text is used as a format string with the step title as
                    // argument {0}.
                    message = string.Format(this._metadataService.TranslationMetadata.Get("CONFIRM_DIALOG_TEXT_MESSAGE", TargetMetadataType.Default), stepTitle);
                    // The warning dialog offers Yes and No, with No as the default result.
                    DialogContext dialogContext = new DialogContext(message, MessageType.WARNING, ResultSelectionOptions.YesNo, DialogResult.No);
                    dialogContext.Title = this._metadataService.TranslationMetadata.Get("TITLE_MESSAGE", TargetMetadataType.Default);
                    dialogContext.Message = message;
                    // Only an explicit Yes confirms; every other dialog result counts as not
                    // confirmed.
                    confirmed = (ApplicationContext.ServiceLocator.GetInstance<IDialogService>("").CreateDialog(dialogContext).ShowDialog() == DialogResult.Yes);
                }
            }
            catch (Exception exception)
            {
                // Dialog or translation failures are logged with the current value, which is false
                // unless ShowDialog already returned Yes.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "UnHandled Exception.", this.className, methodName, null, new ReturnValue
                {
                    Type = "Boolean",
                    Value = confirmed
                }, exception), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "Boolean",
                Value = confirmed
            }, null), LogLevel.DEBUG);
            return confirmed;
        }

        /// <summary>
        /// Runs the download chain: server download check, check evaluation, archive transfer to a
        /// zip, extraction, then deletion of the zip. Each failed stage returns a result holding
        /// only an Error, and later stages are skipped.
        /// </summary>
        private async Task<DownloadCalibrationResultDataOM> ExecuteCalibrationDownload(CalOverWebWebservicesWrapper webservicesWrapper, string accessToken, string calibrationVersionCode, string revisionToDownload)
        {
            string methodName = "ExecuteCalibrationDownload";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "webservicesWrapper",
                        Value = webservicesWrapper,
                        Type = "CalOverWebWebservicesWrapper"
                    },
                    new Argument
                    {
                        Name = "accessToken",
                        Value = string.IsNullOrEmpty(accessToken) ? accessToken : "****",
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "calibrationVersionCode",
                        Value = calibrationVersionCode,
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "revisionToDownload",
                        Value = revisionToDownload,
                        Type = "String"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            // The check is keyed by the access token, the version code and the user name from the
            // current app settings.
            Dictionary<string, string> calDownloadCheckResult = await webservicesWrapper.ExecuteCalibrationDownloadCheck(accessToken, calibrationVersionCode, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName);
            DownloadCalibrationResultDataOM result;
            // A null or empty check response is treated as a general failure, error (10, 3).
            if (calDownloadCheckResult == null || calDownloadCheckResult.Count == 0)
            {
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM = new DownloadCalibrationResultDataOM
                {
                    Error = new ECUCalibrationError(10, 3)
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exited", this.className, methodName, null, new ReturnValue
                {
                    Type = "DownloadCalibrationResultDataOM",
                    Value = downloadCalibrationResultDataOM
                }, null), LogLevel.ERROR);
                result = downloadCalibrationResultDataOM;
            }
            else
            {
                // The evaluation decides from the Status value whether a file can be fetched and
                // supplies the FileID used for the transfer.
                ZenvivanCalibrationDownloadCheckResultDataOM zenvivanCalibrationDownloadCheckResultDataOM = this.CreateCalibrationDownloadCheckResult(calDownloadCheckResult);
                if (zenvivanCalibrationDownloadCheckResultDataOM.Error != null)
                {
                    DownloadCalibrationResultDataOM downloadCalibrationResultDataOM2 = new DownloadCalibrationResultDataOM
                    {
                        Error = zenvivanCalibrationDownloadCheckResultDataOM.Error
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exited", this.className, methodName, null, new ReturnValue
                    {
                        Type = "DownloadCalibrationResultDataOM",
                        Value = downloadCalibrationResultDataOM2
                    }, null), LogLevel.ERROR);
                    result = downloadCalibrationResultDataOM2;
                }
                else
                {
                    // The same user name is passed again, together with the FileID from the check;
                    // on success the tuple's second item is the local zip path.
                    Tuple<ECUCalibrationError, string> tuple = await this.DownloadCalibrationArchive(webservicesWrapper, accessToken, calibrationVersionCode, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName, zenvivanCalibrationDownloadCheckResultDataOM.FileID);
                    if (tuple.Item1 != null)
                    {
                        // A new error is built from the transfer error's two codes rather than
                        // reusing the object.
                        DownloadCalibrationResultDataOM downloadCalibrationResultDataOM3 = new DownloadCalibrationResultDataOM
                        {
                            Error = new ECUCalibrationError(tuple.Item1.ErrorCode, tuple.Item1.FailureReasonCode)
                        };
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exited", this.className, methodName, null, new ReturnValue
                        {
                            Type = "DownloadCalibrationResultDataOM",
                            Value = downloadCalibrationResultDataOM3
                        }, null), LogLevel.ERROR);
                        result = downloadCalibrationResultDataOM3;
                    }
                    else
                    {
                        // The revision is only recorded in the extraction result; the calibration
                        // version code there is derived from the .dat entry name.
                        DownloadCalibrationResultDataOM downloadCalibrationResultDataOM4 = await this.ExtractDownloadedCalibrationArchive(tuple.Item2, revisionToDownload);
                        // The zip is deleted after extraction whether or not extraction succeeded,
                        // since extraction reports errors in its result instead of throwing. The
                        // ZipFile has already been disposed by then, so the file is not held open.
                        File.Delete(tuple.Item2);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
                        {
                            Type = "DownloadCalibrationResultDataOM",
                            Value = downloadCalibrationResultDataOM4
                        }, null), LogLevel.DEBUG);
                        result = downloadCalibrationResultDataOM4;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the server's download-check dictionary into a check result with either no error or
        /// an ECUCalibrationError pair. Status takes priority over an Error key; a dictionary with
        /// neither key gives (10, 3).
        /// </summary>
        private ZenvivanCalibrationDownloadCheckResultDataOM CreateCalibrationDownloadCheckResult(Dictionary<string, string> calDownloadCheckResult)
        {
            string methodName = "CreateCalibrationDownloadCheckResult";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "calDownloadCheckResult",
                        Value = calDownloadCheckResult,
                        Type = "Dictionary<string, string>"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            ZenvivanCalibrationDownloadCheckResultDataOM zenvivanCalibrationDownloadCheckResultDataOM;
            // The Status key is tested first, so a response carrying both Status and Error is
            // judged by Status alone.
            if (calDownloadCheckResult.ContainsKey("Status"))
            {
                string key = "Status";
                string status = calDownloadCheckResult[key];
                // Comparison is exact and case-sensitive, so "success" in lower case falls into
                // the non-SUCCESS branches.
                if (!(status == "SUCCESS"))
                {
                    if (status == "FAILURE")
                    {
                        // FAILURE has its own pair, (10, 17).
                        zenvivanCalibrationDownloadCheckResultDataOM = new ZenvivanCalibrationDownloadCheckResultDataOM("", new ECUCalibrationError(10, 17));
                    }
                    else
                    {
                        // Any other Status text, such as an unknown word, gives the general (10,
                        // 3).
                        zenvivanCalibrationDownloadCheckResultDataOM = new ZenvivanCalibrationDownloadCheckResultDataOM("", new ECUCalibrationError(10, 3));
                    }
                }
                else if (calDownloadCheckResult.ContainsKey("FailureReason") && calDownloadCheckResult["FailureReason"] != " ")
                {
                    // On SUCCESS, the FailureReason value is passed as the first constructor
                    // argument with no error, and ExecuteCalibrationDownload then passes the
                    // result's FileID to the transfer. Only a single space is rejected, so an
                    // empty string still gets here.
                    zenvivanCalibrationDownloadCheckResultDataOM = new ZenvivanCalibrationDownloadCheckResultDataOM(calDownloadCheckResult["FailureReason"], null);
                }
                else
                {
                    // SUCCESS without a usable FailureReason, missing or a single space, gives
                    // (10, 11).
                    zenvivanCalibrationDownloadCheckResultDataOM = new ZenvivanCalibrationDownloadCheckResultDataOM("", new ECUCalibrationError(10, 11));
                }
            }
            else if (calDownloadCheckResult.ContainsKey("Error"))
            {
                // No Status but an Error key gives (10, 7), whatever the Error value is.
                zenvivanCalibrationDownloadCheckResultDataOM = new ZenvivanCalibrationDownloadCheckResultDataOM("", new ECUCalibrationError(10, 7));
            }
            else
            {
                // Neither key present gives the general (10, 3).
                zenvivanCalibrationDownloadCheckResultDataOM = new ZenvivanCalibrationDownloadCheckResultDataOM("", new ECUCalibrationError(10, 3));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "ZenvivanCalibrationDownloadCheckResultDataOM",
                Value = zenvivanCalibrationDownloadCheckResultDataOM
            }, null), LogLevel.DEBUG);
            return zenvivanCalibrationDownloadCheckResultDataOM;
        }

        /// <summary>
        /// Creates the calibration folder and asks the wrapper to write the archive to fileID.zip
        /// inside it. Returns (null, path) on success, or (error, "") on failure, with
        /// folder-access, I/O and other exceptions each mapped to their own pairs.
        /// </summary>
        private async Task<Tuple<ECUCalibrationError, string>> DownloadCalibrationArchive(CalOverWebWebservicesWrapper webWebservicesWrapper, string accessToken, string calibrationVersionCode, string userName, string fileID)
        {
            string methodName = "DownloadCalibrationArchive";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "webWebservicesWrapper",
                        Value = webWebservicesWrapper,
                        Type = "CalOverWebWebservicesWrapper"
                    },
                    new Argument
                    {
                        Name = "accessToken",
                        Value = string.IsNullOrEmpty(accessToken) ? accessToken : "****",
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "calibrationVersionCode",
                        Value = calibrationVersionCode,
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "userName",
                        Value = userName,
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "fileID",
                        Value = fileID,
                        Type = "String"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            Tuple<ECUCalibrationError, string> result;
            try
            {
                // The tool serial must be present and at least 5 bytes long; otherwise the
                // transfer is not attempted and (10, 12) is returned.
                if (AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolInstance == null || AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolInstance.Length < 5)
                {
                    Tuple<ECUCalibrationError, string> tuple = new Tuple<ECUCalibrationError, string>(new ECUCalibrationError(10, 12), "");
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Invalid Tool Serial Number!", this.className, methodName, null, new ReturnValue
                    {
                        Type = "ITuple<ECUCalibrationError, string>",
                        Value = tuple
                    }, null), LogLevel.ERROR);
                    result = tuple;
                }
                else
                {
                    // CreateDirectory does nothing when the folder already exists, and its access
                    // and I/O failures land in the catch blocks below.
                    Directory.CreateDirectory(this.calibrationDirectory);
                    // For FileID "F1" and the folder D:\Base\Cal, the archive goes to
                    // D:\Base\Cal\F1.zip.
                    string outputPath = Path.Combine(this.calibrationDirectory, fileID + ".zip");
                    // The serial bytes are sent as uppercase hex without dashes: bytes 0A 1B 2C 3D
                    // 4E become "0A-1B-2C-3D-4E" from BitConverter and then "0A1B2C3D4E". A false
                    // return from the transfer gives (10, 13).
                    if (!(await webWebservicesWrapper.ExecuteCalibrationFileTransfer(accessToken, calibrationVersionCode, userName, outputPath, fileID, BitConverter.ToString(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolInstance).Replace("-", ""))))
                    {
                        Tuple<ECUCalibrationError, string> tuple2 = new Tuple<ECUCalibrationError, string>(new ECUCalibrationError(10, 13), "");
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Calibration Archive Download Failure", this.className, methodName, null, new ReturnValue
                        {
                            Type = "ITuple<ECUCalibrationError, string>",
                            Value = tuple2
                        }, null), LogLevel.ERROR);
                        result = tuple2;
                    }
                    else
                    {
                        // A null first item marks success; ExecuteCalibrationDownload tests
                        // exactly that.
                        Tuple<ECUCalibrationError, string> tuple3 = new Tuple<ECUCalibrationError, string>(null, outputPath);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
                        {
                            Type = "ITuple<ECUCalibrationError, string>",
                            Value = tuple3
                        }, null), LogLevel.DEBUG);
                        result = tuple3;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied while creating the folder or writing the file gets its own
                // single-code pair.
                Tuple<ECUCalibrationError, string> tuple4 = new Tuple<ECUCalibrationError, string>(new ECUCalibrationError(33554946, 33554946), "");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unable to access or create calibration destination directory", this.className, methodName, null, new ReturnValue
                {
                    Type = "ITuple<ECUCalibrationError, string>",
                    Value = tuple4
                }, null), LogLevel.ERROR);
                result = tuple4;
            }
            catch (IOException ex)
            {
                Tuple<ECUCalibrationError, string> tuple5 = null;
                // This HResult is the one the branch logs as insufficient space on the device; it
                // gets a dedicated pair, and every other IOException gives (10, 14).
                if (ex.HResult == -2147024784)
                {
                    tuple5 = new Tuple<ECUCalibrationError, string>(new ECUCalibrationError(33554945, 33554945), "");
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unable to create the calibration destination directory because insufficent space is available on the device.", this.className, methodName, null, new ReturnValue
                    {
                        Type = "ITuple<ECUCalibrationError, string>",
                        Value = tuple5
                    }, null), LogLevel.ERROR);
                }
                else
                {
                    // Other I/O failures share (10, 14) with the general catch below.
                    tuple5 = new Tuple<ECUCalibrationError, string>(new ECUCalibrationError(10, 14), "");
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unable to create the calibration destination directory", this.className, methodName, null, new ReturnValue
                    {
                        Type = "ITuple<ECUCalibrationError, string>",
                        Value = tuple5
                    }, null), LogLevel.ERROR);
                }
                result = tuple5;
            }
            catch (Exception exception2)
            {
                // The general catch must come after the more specific ones; any remaining
                // exception also gives (10, 14).
                Tuple<ECUCalibrationError, string> tuple6 = new Tuple<ECUCalibrationError, string>(new ECUCalibrationError(10, 14), "");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Cannot Create Directory", this.className, methodName, null, new ReturnValue
                {
                    Type = "ITuple<ECUCalibrationError, string>",
                    Value = tuple6
                }, exception2), LogLevel.ERROR);
                result = tuple6;
            }
            return result;
        }

        /// <summary>
        /// Called once from each constructor, after the GUID fields and class name are set. It
        /// fills every other dependency; optional arguments left null are replaced with default
        /// implementations, and the two helper services are built last because they take the fields
        /// set before them.
        /// </summary>
        private void Initialize(string workingDir, ITranslationMetadataService translationMetadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null)
        {
            string methodName = "Initialize";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "workingDir",
                        Value = workingDir,
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "translationMetadataService",
                        Value = translationMetadataService,
                        Type = "ITranslationMetadata"
                    },
                    new Argument
                    {
                        Name = "webServiceWrapper",
                        Value = webServiceWrapper,
                        Type = "WebServiceWrapper"
                    },
                    new Argument
                    {
                        Name = "calFileDecrypter",
                        Value = calFileDecrypter,
                        Type = "ICalFileDecrypter"
                    },
                    new Argument
                    {
                        Name = "appSecurityMetadataService",
                        Value = appSecurityMetadataService,
                        Type = "IAppSecurityMetadataService"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            this._featureType = "ZenvivanSpeedEcuCalibrationService";
            // A null decrypter gets the default SpeedCalibrationFileDecrypter, which
            // GetCalPackageDetails relies on through its cast.
            this.CalFileDecrypter = (calFileDecrypter ?? new SpeedCalibrationFileDecrypter());
            // A null security service gets a default built over the working directory, which
            // GetAccessTokenFromDB then reads from.
            this.securityMetadataService = (appSecurityMetadataService ?? new AppSecurityMetadataService(workingDir));
            // A null wrapper gets a CalOverWebWebservicesWrapper built from both base URLs in the
            // application settings, so by default the server paths pass their wrapper type check.
            this._webServiceWrapper = (webServiceWrapper ?? new CalOverWebWebservicesWrapper(new CalOverWebServiceConfiguration
            {
                Base_URL = ApplicationSettingsDataProvider.Instance.GetTorlalorCOWBaseURL(),
                Zenvivan_Base_URL = ApplicationSettingsDataProvider.Instance.GetTorlalorZenvivanBaseURL()
            }));
            // The connectivity checker is always built here with null arguments; callers cannot
            // supply their own.
            this.internetConnectionChecker = new InternetConnectionChecker(null, null);
            // Fixes the calibration folder under the configured BaseDir; download, cleanup,
            // extraction and the containment test all resolve against this path.
            this.calibrationDirectory = Path.Combine(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.BaseDir, "ZenvivanCalibrations", "ZenvivanSpeedCalibrations");
            this.translationService = translationMetadataService;
            // The product list is only loaded together with creating the metadata service.
            if (this.applicationMetadataService == null)
            {
                this.applicationMetadataService = new ApplicationMetadataService(workingDir);
                this.supportedProducts = this.applicationMetadataService.GetSupportedProducts();
            }
            // The preference service is built before the local service because the local service
            // takes it as an argument.
            this.preferenceService = new ZenvivanCalPreferenceDBService(this.preferenceServiceType, workingDir);
            // The local service shares the supported products, the preference service, the
            // translation service, the calibration folder and the decrypter with this class; null
            // is passed as its last argument.
            this.localCalibrationService = new SpeedECUCalibrationLocalDBService(this.localCalibrationServiceType, this.supportedProducts, this.preferenceService, this.translationService, this.calibrationDirectory, this.CalFileDecrypter, null);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Runs the server revision check after three preconditions, returning an error result for
        /// each: internet connectivity, the wrapper type and a stored access token. Only then does
        /// it call ExecuteIsCalibrationRevisionAvailable.
        /// </summary>
        private async Task<CalibrationUpdateCheckResultDataOM> CheckUpdateOnZenvivanSPEEDServer(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext)
        {
            string methodName = "CheckUpdateOnZenvivanSPEEDServer";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    },
                    new Argument
                    {
                        Name = "calibrationDetailsContext",
                        Value = calibrationDetailsContext,
                        Type = "ICalibrationDetailsContext"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            CalibrationUpdateCheckResultDataOM result;
            // No connection gives a "no update, Server source, empty version" result carrying a
            // single-code error.
            if (!await this.internetConnectionChecker.IsConnectedToInternet(3000))
            {
                CalibrationUpdateCheckResultDataOM calibrationUpdateCheckResultDataOM = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33558786, 33558786));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No internet connection", this.className, methodName, null, new ReturnValue
                {
                    Type = "CalibrationUpdateCheckResultDataOM",
                    Value = calibrationUpdateCheckResultDataOM
                }, null), LogLevel.ERROR);
                result = calibrationUpdateCheckResultDataOM;
            }
            else if (!(this._webServiceWrapper is CalOverWebWebservicesWrapper))
            {
                // A wrapper of another type gets its own single-code error, the same pair that
                // ExecuteIsCalibrationRevisionAvailable uses for an unknown Status.
                CalibrationUpdateCheckResultDataOM calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33624065, 33624065));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exited", this.className, methodName, null, new ReturnValue
                {
                    Type = "CalibrationUpdateCheckResultDataOM",
                    Value = calibrationUpdateCheckResultDataOM2
                }, null), LogLevel.ERROR);
                result = calibrationUpdateCheckResultDataOM2;
            }
            else
            {
                // An empty or missing stored token gives a third single-code error without
                // contacting the server.
                string accessTokenFromDB = this.GetAccessTokenFromDB(authToken);
                if (string.IsNullOrEmpty(accessTokenFromDB))
                {
                    CalibrationUpdateCheckResultDataOM calibrationUpdateCheckResultDataOM3 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33624066, 33624066));
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exited", this.className, methodName, null, new ReturnValue
                    {
                        Type = "CalibrationUpdateCheckResultDataOM",
                        Value = calibrationUpdateCheckResultDataOM3
                    }, null), LogLevel.ERROR);
                    result = calibrationUpdateCheckResultDataOM3;
                }
                else
                {
                    // The virtual revision lookup does the actual server call and the mapping of
                    // its Status.
                    CalibrationUpdateCheckResultDataOM calibrationUpdateCheckResultDataOM4 = await this.ExecuteIsCalibrationRevisionAvailable(accessTokenFromDB, calibrationDetailsContext);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
                    {
                        Type = "CalibrationUpdateCheckResultDataOM",
                        Value = calibrationUpdateCheckResultDataOM4
                    }, null), LogLevel.DEBUG);
                    result = calibrationUpdateCheckResultDataOM4;
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the server for the current revision of the context's version code and maps the
        /// response Status to an update result. The as cast below expects a
        /// CalOverWebWebservicesWrapper, which the server check above has already ensured before
        /// calling this.
        /// </summary>
        protected virtual async Task<CalibrationUpdateCheckResultDataOM> ExecuteIsCalibrationRevisionAvailable(string accessToken, ICalibrationDetailsContext calibrationDetailsContext)
        {
            string methodName = "ExecuteIsCalibrationRevisionAvailable";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "accessToken",
                        Value = string.IsNullOrEmpty(accessToken) ? accessToken : "****",
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "calibrationDetailsContext",
                        Value = calibrationDetailsContext,
                        Type = "ICalibrationDetailsContext"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            Dictionary<string, string> revisionData = null;
            CalibrationUpdateCheckResultDataOM result;
            // Connectivity is tested again here, and a loss gives the same no-connection error as
            // the caller.
            if (!await this.internetConnectionChecker.IsConnectedToInternet(3000))
            {
                CalibrationUpdateCheckResultDataOM calibrationUpdateCheckResultDataOM = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33558786, 33558786));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No internet connection", this.className, methodName, null, new ReturnValue
                {
                    Type = "CalibrationUpdateCheckResultDataOM",
                    Value = calibrationUpdateCheckResultDataOM
                }, null), LogLevel.ERROR);
                result = calibrationUpdateCheckResultDataOM;
            }
            else
            {
                // The full version code from the context is sent to the server, not only its part
                // before the dot.
                revisionData = await (this._webServiceWrapper as CalOverWebWebservicesWrapper).ExecuteIsCalibrationRevisionAvailable(accessToken, calibrationDetailsContext.CalibrationVersionCode, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName);
                // An empty or null response gives its own error; everything below reads keys from
                // the dictionary without checking that they exist.
                if (revisionData == null || revisionData.Count == 0)
                {
                    result = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33624067, 33624067));
                }
                else
                {
                    CalibrationUpdateCheckResultDataOM calibrationUpdateCheckResultDataOM2;
                    // Status values are compared exactly; unrecognised ones fall through to the
                    // final else.
                    string status = revisionData["Status"];
                    if (status == "SUCCESS")
                    {
                        // Compares the server's RevisionNumber with the part after the first dot
                        // of the local version code. For "P1.R2" and a server revision "R2" the
                        // revisions match; a code without a dot never counts as the same revision.
                        bool isSameRevision = calibrationDetailsContext.CalibrationVersionCode.Contains(".") && revisionData["RevisionNumber"] == calibrationDetailsContext.CalibrationVersionCode.Split(new char[]
                        {
                            '.'
                        })[1];
                        // SUCCESS reports an update only when the revisions differ; the offered
                        // version is SoftwarePartNumber.RevisionNumber, e.g. "P1.R3", marked as
                        // Original.
                        calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(!isSameRevision, CalibrationSource.Server, revisionData["SoftwarePartNumber"] + "." + revisionData["RevisionNumber"], RevisonCalType.Original, null);
                    }
                    else if (status == "FAILURE")
                    {
                        bool isSameRevision = calibrationDetailsContext.CalibrationVersionCode.Contains(".") && revisionData["RevisionNumber"] == calibrationDetailsContext.CalibrationVersionCode.Split(new char[]
                        {
                            '.'
                        })[1];
                        // FAILURE still yields a clean "no update" result when the server revision
                        // equals the local one; otherwise it becomes the not-found error.
                        if (isSameRevision)
                        {
                            calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, revisionData["SoftwarePartNumber"] + "." + revisionData["RevisionNumber"], RevisonCalType.Original, null);
                        }
                        else
                        {
                            calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33624068, 33624068));
                        }
                    }
                    else if (status == "UNAUTHORIZED")
                    {
                        // UNAUTHORIZED maps to the pair (27, 27).
                        calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(27, 27));
                    }
                    else if (status == "NOT_FOUND")
                    {
                        // NOT_FOUND shares its error pair with the FAILURE case whose revision
                        // does not match.
                        calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33624068, 33624068));
                    }
                    else if (status == "REPLACED")
                    {
                        // REPLACED always reports an update, pointing at
                        // ReplacementPartNumber.ReplacementRevision marked as Replacement, even
                        // when the local code already matches it.
                        calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(true, CalibrationSource.Server, revisionData["ReplacementPartNumber"] + "." + revisionData["ReplacementRevision"], RevisonCalType.Replacement, null);
                    }
                    else
                    {
                        // Any other Status gives the same error pair used for an unsupported
                        // wrapper type.
                        calibrationUpdateCheckResultDataOM2 = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Server, string.Empty, RevisonCalType.None, new ECUCalibrationError(33624065, 33624065));
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
                    {
                        Type = "CalibrationUpdateCheckResultDataOM",
                        Value = calibrationUpdateCheckResultDataOM2
                    }, null), LogLevel.DEBUG);
                    result = calibrationUpdateCheckResultDataOM2;
                }
            }
            return result;
        }

        /// <summary>
        /// Passes straight through to the wrapper's list-returning revision lookup, with no logging
        /// or connectivity check, and without checking the as cast for null.
        /// </summary>
        protected async Task<List<Revision>> ExecuteIsCalibrationRevisionAvailable_ZenvivanVersion(string accessToken, string swPartnumber, string userName)
        {
            return await (this._webServiceWrapper as CalOverWebWebservicesWrapper).ExecuteIsCalibrationRevisionAvailable_ZenvivanVersion(accessToken, swPartnumber, userName);
        }

        /// <summary>
        /// Fetches the history for the part number of the context's version code and parses the
        /// JSON array response. Every failure path returns null rather than an error object.
        /// </summary>
        private async Task<CalibrationHistoryDataOM> GetHistoryFromZenvivanSPEEDServer(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext)
        {
            string methodName = "GetHistoryFromZenvivanSPEEDServer";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    },
                    new Argument
                    {
                        Name = "calibrationDetailsContext",
                        Value = calibrationDetailsContext,
                        Type = "ICalibrationDetailsContext"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            CalibrationHistoryDataOM result;
            // Either no connection or a wrapper of another type stops the call here; one shared
            // message is logged for both.
            if (!await this.internetConnectionChecker.IsConnectedToInternet(3000) || !(this._webServiceWrapper is CalOverWebWebservicesWrapper))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No internet connection or ZenvivanWebServiceWrapper type not supported", this.className, methodName, null, null, null), LogLevel.ERROR);
                result = null;
            }
            else
            {
                // The token is only read after the connectivity and wrapper checks pass.
                string accessTokenFromDB = this.GetAccessTokenFromDB(authToken);
                if (string.IsNullOrEmpty(accessTokenFromDB))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ACCESS TOKEN IS Empty or NULL", this.className, methodName, null, null, null), LogLevel.ERROR);
                    result = null;
                }
                else
                {
                    // Only the part before the first dot is sent: "P1.R2" becomes "P1", and a code
                    // without a dot is sent whole.
                    string swPartnumber = calibrationDetailsContext.CalibrationVersionCode.Contains('.') ? calibrationDetailsContext.CalibrationVersionCode.Split(new char[]
                    {
                        '.'
                    })[0] : calibrationDetailsContext.CalibrationVersionCode;
                    // The response is raw JSON text; null or empty text counts as no response.
                    string json = await ((CalOverWebWebservicesWrapper)this._webServiceWrapper).ExecuteCalibrationHistory(accessTokenFromDB, swPartnumber, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName);
                    if (string.IsNullOrEmpty(json))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No response.", this.className, methodName, null, null, null), LogLevel.ERROR);
                        result = null;
                    }
                    else
                    {
                        // Top-level JSON that is not an array, such as an object, becomes null
                        // through the as cast, and ParseJSONResponse then returns null.
                        JArray jsonParsedResult = JsonConvert.DeserializeObject(json) as JArray;
                        CalibrationHistoryDataOM parseJSONResponse = this.ParseJSONResponse(jsonParsedResult);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
                        {
                            Type = "CalibrationHistoryDataOM",
                            Value = parseJSONResponse
                        }, null), LogLevel.DEBUG);
                        result = parseJSONResponse;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The history table of the server's answer: one row per object, the first object's
        /// property names as the headers. No array gives no history.
        /// </summary>
        private CalibrationHistoryDataOM ParseJSONResponse(JArray jsonRows)
        {
            if (jsonRows == null)
            {
                return null;
            }
            var history = new CalibrationHistoryDataOM();
            // OfType skips array items that are not objects, such as plain numbers or strings, so
            // they add no row.
            foreach (JObject row in jsonRows.OfType<JObject>())
            {
                // Headers are fixed by the first object only; properties that appear only in later
                // objects are dropped.
                if (history.TableHeaders.Count == 0)
                {
                    history.TableHeaders.AddRange(row.Properties().Select(p => p.Name));
                }
                // Each row follows header order, and a missing value becomes "". With headers [a,
                // b], the object {"b":"2"} gives the row ["", "2"].
                history.TableRows.Add(new CalibrationHistoryTableRow(history.TableHeaders.Select(h => row[h]?.ToString() ?? string.Empty).ToList()));
            }
            return history;
        }

        /// <summary>
        /// Returns the stored token value, or "" when no token record exists, and masks any
        /// non-empty value in the exit log.
        /// </summary>
        private string GetAccessTokenFromDB(AuthToken authToken)
        {
            string methodName = "GetAccessTokenFromDB";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "authToken",
                        Value = authToken,
                        Type = "AuthToken"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            string tokenValue = "";
            // The token is looked up for this auth token under a fixed provider key.
            AppTokenDataOM appTokenDataOM = this.securityMetadataService.FetchAppToken(authToken, "Torlalor");
            if (appTokenDataOM != null)
            {
                // Only a found record changes tokenValue from "".
                tokenValue = appTokenDataOM.TokenValue;
            }
            // Only non-empty tokens are masked; an empty value is logged as it is.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "String",
                Value = string.IsNullOrEmpty(tokenValue) ? tokenValue : "****"
            }, null), LogLevel.DEBUG);
            return tokenValue;
        }

        /// <summary>
        /// Opens the downloaded zip, rejects it when any entry would land outside the calibration
        /// folder, removes old copies of its files, extracts everything and builds a result from
        /// the .dat entry's name. An archive with no entries gives null, and exceptions give error
        /// (15, 16).
        /// </summary>
        private async Task<DownloadCalibrationResultDataOM> ExtractDownloadedCalibrationArchive(string sourceZipFilePath, string revisionCode)
        {
            string methodName = "ExtractDownloadedCalibrationArchive";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "sourceZipFilePath",
                        Value = sourceZipFilePath,
                        Type = "String"
                    },
                    new Argument
                    {
                        Name = "revisionCode",
                        Value = revisionCode,
                        Type = "String"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            DownloadCalibrationResultDataOM result = null;
            try
            {
                // Entry names are read as UTF-8. The using block keeps the archive open across the
                // awaited extraction below and closes it before the caller deletes the zip.
                using (ZipFile zipFile = new ZipFile(sourceZipFilePath, Encoding.UTF8))
                {
                    // An empty archive returns null, not an error object, and DownloadCalibration
                    // passes that null on to its caller.
                    if (zipFile.EntryFileNames.Count <= 0)
                    {
                        DownloadCalibrationResultDataOM downloadCalibrationResultDataOM = null;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exited", this.className, methodName, null, new ReturnValue
                        {
                            Type = "DownloadCalibrationResultDataOM",
                            Value = downloadCalibrationResultDataOM
                        }, null), LogLevel.ERROR);
                        // The return inside the using block still disposes the ZipFile, and it
                        // skips the final exit log.
                        return downloadCalibrationResultDataOM;
                    }
                    else
                    {
                        // The list of entry names is reused for the containment check, the .dat
                        // lookup and the cleanup.
                        List<string> datFiles = zipFile.EntryFileNames.ToList<string>();
                        // All entries are tested before anything is deleted or written. A single
                        // escaping name throws, the catch below turns it into error (15, 16), and
                        // the folder stays untouched.
                        string outsideEntry = datFiles.FirstOrDefault((string name) => !this.IsInsideCalibrationDirectory(name));
                        if (outsideEntry != null)
                        {
                            throw new InvalidDataException("Archive entry resolves outside the calibration directory: " + outsideEntry);
                        }
                        // Takes the first entry whose name contains ".dat" anywhere, which also
                        // matches a name like "x.data".
                        string datFilePath = datFiles.FirstOrDefault((string name) => name.Contains(".dat"));
                        // Zip entry names use '/' as separator; a top-level entry has none, and
                        // the version code then stays "".
                        int separatorIndex = datFilePath.LastIndexOf('/');
                        string calibrationVersionCode = "";
                        // For "cal/P1.R2.dat" the file name is "P1.R2.dat".
                        if (separatorIndex != -1)
                        {
                            string fileName = datFilePath.Substring(separatorIndex + 1);
                            int extensionIndex = fileName.LastIndexOf('.');
                            // The last dot splits off the extension, so "P1.R2.dat" gives "P1.R2";
                            // a name ending in a dot leaves the code "".
                            if (extensionIndex != -1 && extensionIndex < fileName.Length - 1)
                            {
                                calibrationVersionCode = fileName.Substring(0, extensionIndex);
                            }
                        }
                        // The result path is the .dat entry's full path under the calibration
                        // folder, kept with its entry-name separators.
                        string fullDestPath = Path.Combine(this.calibrationDirectory, datFilePath);
                        // Existing files with the same entry paths are deleted before extraction.
                        this.CleanupDirectory(datFiles);
                        // Extraction runs on a worker thread and overwrites any remaining files
                        // without prompting.
                        await Task.Run(delegate()
                        {
                            zipFile.ExtractAll(this.calibrationDirectory, ExtractExistingFileAction.OverwriteSilently);
                        });
                        // The revision comes from the caller, while the version code comes from
                        // the .dat file name.
                        result = new DownloadCalibrationResultDataOM
                        {
                            DownloadedDate = DateTime.Now,
                            FilePath = fullDestPath,
                            Revision = revisionCode,
                            CalibrationVersionCode = calibrationVersionCode
                        };
                    }
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unhandled Exception.", this.className, methodName, null, null, exception), LogLevel.ERROR);
                // Any failure while opening, checking or extracting, including the containment
                // rejection, becomes (15, 16).
                DownloadCalibrationResultDataOM downloadCalibrationResultDataOM3 = new DownloadCalibrationResultDataOM
                {
                    Error = new ECUCalibrationError(15, 16)
                };
                result = downloadCalibrationResultDataOM3;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, new ReturnValue
            {
                Type = "DownloadCalibrationResultDataOM",
                Value = result
            }, null), LogLevel.DEBUG);
            return result;
        }

        /// <summary>
        /// Creates the calibration folder when it is missing; otherwise deletes each existing file
        /// named by an entry, skipping entries that resolve outside the folder.
        /// </summary>
        private void CleanupDirectory(List<string> files)
        {
            string methodName = "CleanupDirectory";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "files",
                        Value = files,
                        Type = "List<string>"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", this.className, methodName, arguments, null, null), LogLevel.DEBUG);
            }
            // A newly created folder has nothing to clean, so the loop runs only when the folder
            // already existed.
            if (!Directory.Exists(this.calibrationDirectory))
            {
                Directory.CreateDirectory(this.calibrationDirectory);
            }
            else
            {
                foreach (string path in files)
                {
                    // The same containment test as the archive check; an entry that fails it is
                    // skipped, not deleted.
                    if (!this.IsInsideCalibrationDirectory(path))
                    {
                        continue;
                    }
                    string filePath = Path.Combine(this.calibrationDirectory, path);
                    // Directory entries are not files, so File.Exists is false for them and
                    // folders are left in place.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited", this.className, methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Path-containment test for a zip entry name, resolved against calibrationDirectory. Both
        /// sides go through Path.GetFullPath, so ".." segments and mixed separators are collapsed
        /// before comparing. The base path is forced to end in exactly one separator, so a sibling
        /// folder that shares the prefix (e.g. "ZenvivanSpeedCalibrations2") does not match. The
        /// comparison ignores case, matching the Windows file system.
        /// </summary>
        private bool IsInsideCalibrationDirectory(string entryName)
        {
            string basePath = Path.GetFullPath(this.calibrationDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Path.Combine returns the entry itself when the entry is rooted, so an absolute entry
            // name is tested as it stands and fails unless it points inside the folder.
            string fullPath = Path.GetFullPath(Path.Combine(this.calibrationDirectory, entryName));
            // With the folder D:\B\S, the entry "sub/a.dat" resolves to D:\B\S\sub\a.dat and
            // passes, while "../../a.dat" resolves to D:\a.dat and fails.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
