/*
 * Base class for per-node services: it holds the node id, the node model and the comm service,
 * leaves Read and OnMessageReceived to subclasses, and supplies default behaviour for the rest.
 * DTC and freeze frame reads return empty lists unless overridden, while the diagnostic session
 * methods and Write throw NotImplementedException. Lock and Unlock are public entry points that
 * forward to the protected OnLock and OnUnlock hooks, which return false by default.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommServices.Services.VCIs;
using Torlalor.Utilities;
using BraviMex.Models;
using MetadataServices.Models;
using System.Runtime.CompilerServices;

namespace BraviMex.Services.Comms
{
    public abstract class BP74ENodeService : IBP74ENodeService
    {
        protected IBP74ECommService _commService;
        protected object _lock;
        protected Dictionary<string, Common.Models.ParameterValue> _parameterCache;
        protected ManualResetEvent _readResetEvent;


        /// <summary>
        /// Id and Node can be set only in the constructor, because their setters are private.
        /// </summary>
        public byte Id { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }    
        public BP74ENode Node { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        public abstract Common.Models.ParameterValue Read(string id, ParameterProperties properties);
        public abstract void OnMessageReceived(CANMessageEx messageEx);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected BP74ENodeService(byte id, IBP74ECommService commService, BP74ENode node)
        {
            // The lock object, parameter cache and reset event are created fresh for each
            // instance; the event starts unsignalled.
            this._lock = new object();
           
            this.Id = id;
            this._commService = commService;
            this._parameterCache = new Dictionary<string, Common.Models.ParameterValue>();
            this._readResetEvent = new ManualResetEvent(false);
            this.Node = node;
        }

        /// <summary>
        /// These return empty lists rather than null, so callers can iterate the result even for a
        /// node without J1939 support.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<BP74EJ1939DTC> ReadJ1939ActiveDTC()
        {
            return new List<BP74EJ1939DTC>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<BP74EJ1939DTC> ReadJ1939InactiveDTC()
        {           
            return new List<BP74EJ1939DTC>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame()
        {
            return new List<BP74EJ1939DTCFreezeFrame>();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool EnterDiagnosticSession()
        {
            // Subclasses that support diagnostic sessions must override this, because the base
            // throws.
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool ExitDiagnosticSession()
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool Write(ParameterProperties properties, byte[] data)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Unlock()
        {
            // Subclasses change unlocking only through the OnUnlock hook, since this public method
            // just forwards to it.
            return OnUnlock();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool OnUnlock()
        {
            // by default, does nothing.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool OnLock()
        {
            // by default, does nothing.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Lock()
        {
            return OnLock();
        }
    }
}
