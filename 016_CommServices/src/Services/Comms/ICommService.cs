using Common;
using Common.Models;
using MetadataServices.Metadata;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CommServices.Services.Comms
{
    /// <summary>
    /// One connection to a single controller: opening and closing it, reading and writing
    /// parameters, running routines, and raising an event when the connection status changes.
    /// </summary>
    public interface ICommService
    {
        /// <summary>
        /// Event to notify listeners whenever the connectivity status is changed.
        /// </summary>
        event EventHandler<ECUConnectionStatus> CommServiceConnectionStatusChanged;

        /// <summary>
        /// Queries if the connection is established with the controller.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Controller instance for which connection or disconnection is requested.
        /// </summary>
        Controller Controller { get; }

        /// <summary>
        /// Metadata service used by this communication service.
        /// </summary>
        IMetadataService MetadataService { get; }

        /// <summary>
        /// Method that establishes connection to the controller. 
        /// </summary>
        Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Method that terminates the connection for the requested controller. 
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Method to suspend connection
        /// </summary>
        void SuspendConnection();

        /// <summary>
        /// Method to resume connection
        /// </summary>
        Task<ICommsResult> ResumeConnection();

        /// <summary>
        /// Method that reads parameters from the controller. Don't bother about the implementation, it'd
        /// take care of requesting the parameter from controller or getting it from the cache if already
        /// read recently.
        /// </summary>
        List<ParameterValue> Read(List<string> ids);

        /// <summary>
        /// Method that reads given parameter from the controller. 
        /// </summary>
        ParameterValue Read(string id, bool useCachedIfAvailable = true);

        /// <summary>
        /// Method that writes parameters to the controller.
        /// </summary>
        List<string> Write(Dictionary<string, ParameterValue> values);

        /// <summary>
        /// Method that writes given parameter to the controller.
        /// </summary>
        string Write(string id, ParameterValue value);

        /// <summary>
        /// Method that executes the routine. It handles different type of outputs it may produce and updates
        /// the arguments with outputs accordingly.
        /// </summary>
        RoutineResponse Execute(string id, Dictionary<string, ParameterValue> args);

        /// <summary>
        /// Method that tears down the entire environment created for different set of operations.
        /// </summary>
        void Teardown();

        /// <summary>
        /// A quick reachability check that returns a flag instead of a result code.
        /// </summary>
        bool PingController();

        /// <summary>
        /// This property indicates the encoding mode to use when requesting for any metadata elements or DIDs. Setting this property has no impact
        /// on the parameters that are already loaded into the controller instance.
        /// </summary>
        LanguageCode LanguageCode { get; set; }

        /// <summary>
        /// Quickly check if whether a specific parameter can be read or not. This avoids checking for additional navigation conditions again.
        /// </summary>
        bool CheckParameterReadSuccess(string id, bool useCachedIfAvailable = true);

        /// <summary>
        /// Sometimes reading a DID may not yield a valid response, this method allows you read the status of reading along with the parameter value <see cref="IParameterReadResult"/>
        /// </summary>
        List<IParameterReadResult> ReadEx(List<string> ids);

        /// <summary>
        /// Sometimes reading a DID may not yield a valid response, this method allows you read the status of reading along with the parameter value <see cref="IParameterReadResult"/>
        /// </summary>
        IParameterReadResult ReadEx(string id, bool useCachedIfAvailable = true);

        /// <summary>
        /// Sometimes writing a DID may not yield a valid response, this method allows you write the status of write along with the write results <see cref="IParameterOperationResult"/>
        /// </summary>
        List<IParameterOperationResult> WriteEx(Dictionary<string, ParameterValue> values);

        /// <summary>
        /// Sometimes writing a DID may not yield a valid response, this method allows you write the status of write along with the write results <see cref="IParameterOperationResult"/>
        /// </summary>
        IParameterOperationResult WriteEx(string id, ParameterValue value);

        /// <summary>
        /// When a DID is broadcasting, you may collect the broadcasted values using ReadBroadcast method
        /// It returns the latest broadcast value from all the ECUs the given DID is being broadcasted from.
        /// </summary>
        Dictionary<uint, ParameterValue> ReadBroadcast(string id, bool useCachedIfAvailable = true);
    }
}
