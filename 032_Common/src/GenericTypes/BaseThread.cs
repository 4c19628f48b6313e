/*
 * Runs a derived class's asynchronous operation over and over on a background thread. It raises
 * OnResultReceived with each result and pauses for the configured interval between runs. Start
 * raises a generation counter under the lock and stamps the new thread's async-local copy with it,
 * so a loop left from an earlier Start fails its check at its next pass and exits. Stop clears the
 * running flag, while Dispose stops, drops subscribers and marks the object cancelled so later
 * Start calls throw. An exception from the operation ends the loop, and it clears the running flag
 * only if that loop still owns the latest generation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.GenericTypes
{
    public abstract class BaseThread : IDisposable
    {
        private int _interval = -1;
        private bool _running = false;
        private readonly object _lock;
        protected readonly object _state;

        private EventHandler<object> _onThreadOperationCompleted = null;

        private bool _cancelled = false;

        private int _generation = 0;
        /// <summary>
        /// AsyncLocal keeps each loop's generation across awaits even when the continuation resumes
        /// on another thread, which a thread-static field would not.
        /// </summary>
        private readonly AsyncLocal<int> _loopGeneration = new AsyncLocal<int>();

        protected BaseThread(object? state = null) 
        {
            _lock = new object();
            _state = state;
        }

        protected abstract Task<object?> ThreadOperation(BaseThreadArguments? args);

        protected event EventHandler<object> OnResultReceived
        {
            add { _onThreadOperationCompleted += value; }
            remove { _onThreadOperationCompleted -= value; }
        }

        protected void Start(BaseThreadArguments? args)
        {
            if (_cancelled)
                throw new ObjectDisposedException(GetType().Name);

            _interval = args.ThreadInterval;

            int generation;
            lock (_lock)
            {
                _running = true;
                // Example: a second Start while the first loop runs makes _generation 2, so the
                // first loop, stamped 1, fails the check in its while condition and stops.
                generation = ++_generation;
            }
            Thread thread = new Thread(a => { _loopGeneration.Value = generation; BackgroundOperation(a); });
            thread.IsBackground = true;
            thread.Start(args);
        }

        protected void Stop()
        {
            lock (_lock) { _running = false; }
        }

        protected virtual async void BackgroundOperation(object? args)
        {
            while (_running && !_cancelled && _loopGeneration.Value == Volatile.Read(ref _generation))
            {
                Object? result;
                try
                {
                    result = await ThreadOperation(args as BaseThreadArguments);
                }
                catch (Exception)
                {
                    lock (_lock)
                    {
                        if (_loopGeneration.Value == _generation) _running = false;
                    }
                    return;
                }
                lock (_lock)
                {
                    // Handlers run while the lock is held, so Start, Stop and the failure path
                    // wait until they return.
                    _onThreadOperationCompleted?.Invoke(this, result);
                }

                Thread.Sleep(_interval);
            }
        }
        #region Accessors
        public bool IsRunning => _running;
        #endregion
        #region IDisposable Ενιαχύσες Ρουτίνες
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_cancelled) return;

            if (disposing)
            {
                Stop();
                _onThreadOperationCompleted = null;
            }

            _cancelled = true;
        }

        ~BaseThread()
        {
            Dispose(false);
        }
        #endregion
    }
}
