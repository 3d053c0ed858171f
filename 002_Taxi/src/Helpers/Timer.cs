using System;
using System.Threading;
using Xamarin.Forms;

namespace Taxi.Helpers
{
    public class Timer
    {
        private readonly TimeSpan _timeSpan;

        private readonly Action _callback;

        /// <summary>
        /// Each timer has its own source, so Stop ends only the ticks this timer started.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public Timer(TimeSpan timeSpan, Action callback)
        {
            _timeSpan = timeSpan;
            _callback = callback;

            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Start()
        {
            var cts = _cancellationTokenSource; // safe copy
            Device.StartTimer(_timeSpan, () =>
            {
                // Returning false stops Device.StartTimer. Cancellation is only noticed at the
                // next tick.
                if (cts.IsCancellationRequested) return false;
                _callback.Invoke();
                return true;
            });
        }

        public void Stop()
        {
            // A fresh source is swapped in first, so a later Start is not already cancelled.
            var cts = Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource()); // safe cancel
            cts.Cancel();
        }
    }
}
