/*
 * Defines the data types for a CANopen SDO exchange. A request bundles the message, a wait event,
 * a response slot and a request type. The response holds a success flag and the data bytes. These
 * classes only carry values, and they have the same shape as the J1939 read pair apart from the
 * added Type.
 */
using System;
using System.Threading;
using Applications.Core.DataModel;
using CommServices;
using CommServices.Services;
using CommServices.Services.VCIs;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace BraviMex.Models
{
    internal class SDORequest
    {
        CommServices.Services.VCIs.CANOpenMessage _message;
        public CommServices.Services.VCIs.CANOpenMessage Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// The event stays null until a caller assigns one, and nothing in this class signals or
        /// waits on it.
        /// </summary>
        ManualResetEvent _resetEvent;
        public ManualResetEvent ResetEvent
        {
            get { return _resetEvent; }
            set { _resetEvent = value; }
        }

        SDORsponse _response;

        public SDORsponse Rsponse
        {
            get { return _response; }
            set { _response = value; }
        }
        /// <summary>
        /// Type is the one member the J1939 request lacks. It holds an SDORequestType value so the
        /// same request shape can stand for different kinds of SDO exchange.
        /// </summary>
        SDORequestType _type;

        public SDORequestType Type
        {
            get { return _type; }
            set { _type = value; }
        }

    }

    class SDORsponse
    {
        /// <summary>
        /// Both fields keep their defaults until set: Success is false and Data is null, so an
        /// unanswered response reads as a failure.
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
