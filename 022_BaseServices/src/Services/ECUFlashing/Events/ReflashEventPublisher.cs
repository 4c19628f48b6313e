/*
 * Delivers ReflashEvent values to observers through the IObservable pattern. Observers are kept in
 * one list, and each publish reaches every current observer in subscription order. TearDown sends
 * completion to the observers and then empties the list.
 */
using System;
using System.Collections.Generic;

namespace BaseServices.Services.ECUFlashing.Events
{
    public class ReflashEventPublisher : IObservable<ReflashEvent>
    {
        private readonly List<IObserver<ReflashEvent>> observers;

        public ReflashEventPublisher()
        {
            observers = new List<IObserver<ReflashEvent>>();
        }

        /// <summary>
        /// A duplicate subscription is not added again, but it still gets its own Unsubscriber.
        /// Disposing any of those removes the single entry.
        /// </summary>
        public IDisposable Subscribe(IObserver<ReflashEvent> observer)
        {
            if (!observers.Contains(observer))
                observers.Add(observer);
            return new Unsubscriber(observers, observer);
        }

        public void PublishReflashEvent(ReflashEvent reflashEvent)
        {
            // Walks a copy so observers may unsubscribe or subscribe others from inside OnNext.
            foreach (IObserver<ReflashEvent> observer in observers.ToArray())
            {
                observer.OnNext(reflashEvent);
            }
        }

        public void TearDown()
        {
            // Walks a copy and checks membership again, so an observer removed during an earlier
            // observer's OnCompleted call is not notified.
            foreach (IObserver<ReflashEvent> observer in observers.ToArray())
                if (observers.Contains(observer))
                    observer.OnCompleted();

            // Unsubscribers still held after clearing do nothing harmful, because Dispose checks
            // membership first.
            observers.Clear();
        }

        private class Unsubscriber : IDisposable
        {
            /// <summary>
            /// This is the publisher's own list, not a copy, so a removal here takes effect for
            /// later publishes.
            /// </summary>
            private readonly List<IObserver<ReflashEvent>> _observers;
            private readonly IObserver<ReflashEvent> _observer;

            public Unsubscriber(List<IObserver<ReflashEvent>> observers, IObserver<ReflashEvent> observer)
            {
                this._observers = observers;
                this._observer = observer;
            }

            public void Dispose()
            {
                if (_observer != null && _observers.Contains(_observer))
                    _observers.Remove(_observer);
            }
        }
    }
}
