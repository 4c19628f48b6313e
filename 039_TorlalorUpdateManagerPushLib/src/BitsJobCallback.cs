/*
 * Receives BITS job notifications over COM, records the outcome in two volatile flags and signals
 * a caller-supplied AutoResetEvent so a waiting thread can wake before its timeout. Exceptions
 * inside the callbacks are swallowed, so none propagate back into BITS.
 */
using Bits10_0;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Torlalor.UpdateManager.PushLib
{
    
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class BitsJobCallback : IBackgroundCopyCallback
    {
        
      
        
        /// <summary>
        /// Owned by the caller; this class only sets it.
        /// </summary>
        private readonly AutoResetEvent _waitHandle;

        public volatile   bool Downloaded;
        public volatile bool Failed;

        public BitsJobCallback(AutoResetEvent waitHandle)
        {
            _waitHandle = waitHandle;
        }

       
        /// <summary>
        /// Completes the job before updating flags; if Complete throws, the flags stay unchanged
        /// and the event is not signalled, so the waiter falls back to its timeout.
        /// </summary>
        public void JobTransferred(IBackgroundCopyJob pJob)
        {
            try
            {
                pJob.Complete();
                Downloaded = true;
                Failed = false;
                _waitHandle.Set();
            }
            catch (Exception)
            {
                // ignore
            }
        }
      
        /// <summary>
        /// The error details are read and discarded; only the flags and the wake-up signal carry
        /// information to the waiter.
        /// </summary>
        public void JobError(IBackgroundCopyJob pJob, IBackgroundCopyError pError)
        {
            try
            {
                Downloaded = false;
                Failed = true;
                if (pError != null)
                {
                    pError.GetError(out _, out _);
                }
                _waitHandle.Set();
            }
            catch (Exception)
            {
                // ignore
            }
        }
        public void JobModification(IBackgroundCopyJob pJob, uint dwReserved)
        {
        }
    }
}
