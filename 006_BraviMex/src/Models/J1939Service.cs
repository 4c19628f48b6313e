/*
 * Defines the data types for a J1939 read. The parameter properties add a PGN number. A request
 * carries the outgoing message, a wait event and a slot for the response. The response holds a
 * success flag and the returned bytes. None of these classes sends, waits or signals by itself.
 */
using System.Threading;
using Applications.Core.DataModel;
using CommServices;
using CommServices.Services;
using CommServices.Services.VCIs;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace BraviMex.Models
{
    internal class J1939ParameterProperties : ParameterProperties
    {
        /// <summary>
        /// The attribute fixes the JSON key as "PGN", so renaming the property does not change what
        /// gets serialized.
        /// </summary>
        [JsonProperty("PGN")]
        public uint PGN { get; set; }
        public J1939ParameterProperties()
        {

        }
    }
    internal class J1939ReadRequest
    {
        CommServices.Services.VCIs.J1939Message _message;
        public CommServices.Services.VCIs.J1939Message Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Nothing here creates, sets or waits on this event, so it stays null until a caller
        /// assigns one.
        /// </summary>
        ManualResetEvent _resetEvent;
        public ManualResetEvent ResetEvent
        {
            get { return _resetEvent; }
            set { _resetEvent = value; }
        }

        J1939ReadRsponse _response;

        public J1939ReadRsponse Rsponse
        {
            get { return _response; }
            set { _response = value; }
        }
        
    }

    class J1939ReadRsponse
    {
        /// <summary>
        /// Success starts false and Data starts null, so a response that was never filled in reads
        /// as a failure with no bytes.
        /// </summary>
        bool _success;

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }
        byte[] _data;

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
        
    }
}
