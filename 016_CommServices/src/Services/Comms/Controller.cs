using System;
using System.Collections.Generic;
using Common;
using Common.Models;
using CommServices.Services.VCIs;
using MetadataServices.Models;

namespace CommServices.Services.Comms
{
    /// <summary>
    /// Represents controller
    /// </summary>
    public class Controller : ECU
    {
        #region Variables
        /// <summary>
        /// Gets or sets the default system product identifier.
        /// </summary>
        /// <value>The default system product identifier.</value>
        public string DefaultSystemProductId { get; set; }

        /// <summary>
        /// Gets or sets the type of the comm.
        /// </summary>
        /// <value>The type of the comm.</value>
        public CommType CommType { get; set; }

        /// <summary>
        /// Gets or sets the type of the system.
        /// </summary>
        /// <value>The type of the system.</value>
        public string SystemType { get; set; }

        /// <summary>
        /// Gets or sets the selected baud rate.
        /// </summary>
        /// <value>The selected baud rate.</value>
        public CommsBaudRate SelectedBaudRate { get; set; }

        /// <summary>
        /// Gets or sets the selected protocol.
        /// </summary>
        /// <value>The selected protocol.</value>
        public string SelectedProtocol { get; set; }



        /// <summary>
        /// Gets or sets the connection status.
        /// </summary>
        /// <value>The connection status.</value>
        public ECUConnectionStatus ConnectionStatus { get; set; }



        /// <summary>
        /// Gets or sets the v c i channel.
        /// </summary>
        /// <value>The v c i channel.</value>
        public virtual IVCIChannel VCIChannel { get; set; }



        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        /// <value>The origin.</value>
        public Origin Origin { get; set; }

        /// <summary>
        /// Gets or sets the override simulator file.
        /// </summary>
        /// <value>The override simulator file.</value>
        public string OverrideSimulatorFile { get; set; }

        /// <summary>
        /// Gets or sets the additional arguments.
        /// </summary>
        /// <value>The additional arguments.</value>
        public Dictionary<string, string> AdditionalArgs { get; set; }

        /// <summary>
        /// Gets or sets the system identifier.
        /// </summary>
        /// <value>The system identifier.</value>
        public string SystemId { get; set; }

        /// <summary>
        /// Gets or sets the system category.
        /// </summary>
        /// <value>The system category.</value>
        public string SystemCategory { get; set; }

        /// <summary>
        /// Gets or sets the system identifiers.
        /// </summary>
        /// <value>The system identifiers.</value>
        public Dictionary<string, Object> SystemIdentifiers { get; set; }

        /// <summary>Controller name as the connection keeps it among the system identifiers (the value read for it).</summary>
        public string ControllerName => SystemIdentifiers != null && SystemIdentifiers.TryGetValue("ControllerName", out object name) ? (name as ParameterValue)?.Value?.ToString() : null;

        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Controller"/> class.
        /// </summary>
        public Controller() : base() { }
        #endregion

    }

    /// <summary>
    /// Class RoutineResponse.
    /// </summary>
    public class RoutineResponse
    {
        #region Variables

        /// <summary>
        /// Gets or sets a value indicating whether this instance is succesful.
        /// </summary>
        /// <value><c>true</c> if this instance is succesful; otherwise, <c>false</c>.</value>
        public bool IsSuccesful { get; set; }

        /// <summary>
        /// Gets or sets the return code.
        /// </summary>
        /// <value>The return code.</value>
        public int ReturnCode { get; set; }

        /// <summary>
        /// Gets or sets the output arg.
        /// </summary>
        /// <value>The output arg.</value>
        public List<ParameterValue> OutputArg { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutineResponse"/> class.
        /// </summary>
        public RoutineResponse()
        {
            // A new response starts as a failure, so a routine that never fills it in reads as
            // unsuccessful rather than as a silent pass; callers must set this to true explicitly
            // once the routine has run and its result checked.
            IsSuccesful = false;
            // The return code starts at -1 so an unset response is not mistaken for one carrying a
            // real code; a routine that completes without assigning a code keeps -1. OutputArg is
            // not initialised here and stays null until a caller assigns a list, so readers of a
            // fresh response must allow for a null output list rather than assume it is empty.
            ReturnCode = -1;
        }
        #endregion
    }

}
