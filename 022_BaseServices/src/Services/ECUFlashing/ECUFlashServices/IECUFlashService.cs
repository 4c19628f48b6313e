using BaseServices.Factory;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

// The ECU Flashing service provides a basic handling processing workflow for reflashing.
// However, due to the inherent diverse nature of reflashing steps,
// it's not practical to define an all-encompassing reflashing step workflow to suit every reflashing session needs or requirements.
// The core component of the reflashing session is the state machine framework
// which handles the sequence of steps to be executed and manages their completion status and step data passing.
// The 'FlashFileReader' component provides access to the flash file storage structure.
namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    #region Definitions
    /// <summary>
    /// Details how to connect to the device for the reflash
    /// </summary>
    public interface IECUFlashServiceContext
    {
        /// <summary>
        /// The VehicleSystem object retrieved from a ConnectionService ScanSystemIdentifier.
        /// </summary>
        IVehicleSystem VehicleSystem { get; }

        /// <summary>
        /// the commService service
        /// </summary>
        ICommService CommService { get; }

        /// <summary>
        /// application working directory for storing temporary files
        /// </summary>
        string WorkingDirectoryPath { get; }

        /// <summary>
        /// Gives the flash service access to the other factories.
        /// </summary>
        IFactoryProvider FactoryProvider { get; }
    }

    /// <summary>
    /// Common result object from ECU flash functions to output success status and error message.
    /// </summary>
    public interface IECUFlashServiceResult
    {
        /// <summary>
        /// When false, ErrorCode and ErrorMessage give the reason.
        /// </summary>
        bool Success { get; } /**< Success or Failure of the function. */
        FlashServiceErrorCodes ErrorCode { get; } /**< Error code of the failure. */
        string ErrorMessage { get; } /**< Error message from the failure. */
    };

    /// <summary>
    /// Result of PrepareForFlashing with the steps that will run.
    /// </summary>
    public interface IFlashingPreparationResult
    {
        /// <summary>
        /// Success or failure of the preparation.
        /// </summary>
        IECUFlashServiceResult Result { get; }
        /// <summary>
        /// Steps in state machine order, for showing progress before the flash starts.
        /// </summary>
        List<IFlashingStep> FlashingSteps { get; }
    };

    /// <summary>
    /// One step of the reflash sequence.
    /// </summary>
    public interface IFlashingStep
    {
        /// <summary>
        /// Refers to the order of calling sequence from framework state machine
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Name of function
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Type of the Progress
        /// </summary>
        ProgressType ProgressType { get; }
    };

    /// <summary>
    /// Progress of one flash step.
    /// </summary>
    public interface IFlashingProgressEventArgs
    {
        /// <summary>
        /// Progress Txt that could be displayed for user
        /// </summary>
        string StateDescription { get; }

        /// <summary>
        /// Updated State Status
        /// </summary>
        FlashingStateStatus StepStatus { get; }

        /// <summary>
        /// Current Progress Value, if PercentageStep is the type this value should be between zero to Maximum progress value
        /// </summary>
        double ProgressValue { get; }

        /// <summary>
        /// Maximum Progress Value, if PercentageStep is the type this value should be < 100, or 100 for all other types.
        /// </summary>

        double ProgressMaximumValue { get; }

        /// <summary>
        /// results from the Step
        /// </summary>
        IResultData Data { get; }
    }

    #endregion
    /// <summary>
    /// Runs the reflash sequence and reports progress through events.
    /// </summary>
    public interface IECUFlashService
    {
        /// <summary>
        /// This event registers the Callback that handles progress updates from the ECU Flash Service.
        /// </summary>
        /// <returns>Returns FlashingProgressEventArgs</returns>
        event EventHandler<IFlashingProgressEventArgs> ProgressChanged;

        /// <summary>
        /// This step prepares the ECU Flash Service for a Flash Download or an Erase Memory operation
        /// This prepares the states to be revieved by the ProgressUpdate events and allows the client application to peek at the 
        /// State machine to know the states involved and message descriptions for progress update.
        /// This step is not necessarily needed because flash download operations through the ECUFlashService will self prepare
        /// </summary>
        /// <param name="ecuFlashConnectionConfig"></param>
        /// <returns>IFlashingPreparationResult is a structure that wraps the success/failure/error message and any return information</returns>
        IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig);

        /// <summary>
        /// This is the basic all-in-one single operation flash download method for ECUs that support UDS Programming.  
        /// Calling this method will kick-off a State Machine that begins at the first state that connects and begins the entire reflashing sequence and therefore 
        /// can take a long time before completion(up to 10 minutes).
        /// Remember to call Subscribe before calling this method to receive progress updates.
        /// Note that this method can throw exceptions of type OperationCanceledException
        /// </summary>
        /// <returns>ReflashResult is a structure that wraps the success/failure/error message and any return information</returns>
        Task<IActionData> Reflash(String flashFilePath = "");

        /// <summary>
        /// Raised with the controller once a reflash completes.
        /// </summary>
        event EventHandler<Controller> OnReflashCompleted;
    };
}
