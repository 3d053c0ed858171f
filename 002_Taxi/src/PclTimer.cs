using System;
using System.Threading;
using System.Threading.Tasks;

namespace Taxi
{
    /// <summary>
    /// Runs an action repeatedly until stopped; the interval passed in is ignored and the pause is
    /// always three seconds.
    /// </summary>
    public class PclTimer : IDisposable
    {
        private bool _timerRunning;

        private Task _currentTimerTask;

        private Action _action;

        private CancellationTokenSource _cancellationTokenSource;

        public PclTimer(TimeSpan interval, Action action)
        {
            _timerRunning = false;
            _action = action;
        }

        /// <summary>
        /// A loop already running is stopped first, so only the loop started here goes on.
        /// </summary>
        public void Start()
        {
            Invalidate();
            _cancellationTokenSource = new CancellationTokenSource();

            OnTimerEvent();
        }

        public void Invalidate()
        {
            _timerRunning = false;

            if (_cancellationTokenSource != null &&
                !_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Runs the action first, then waits; clearing the running flag or cancelling this loop's
        /// token ends the loop only after the current delay.
        /// </summary>
        private async void OnTimerEvent()
        {
            var token = _cancellationTokenSource.Token;
            _timerRunning = true;

            while (_timerRunning && !token.IsCancellationRequested)
            {
                _action();

                // The delay is not tied to the cancellation token, so cancelling does not cut the
                // wait short.
                _currentTimerTask = Task.Delay(TimeSpan.FromSeconds(3));

                await _currentTimerTask;
            }
        }

        public void Dispose()
        {
            _timerRunning = false;

            if (_cancellationTokenSource != null &&
                !_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
                // The token source is disposed but kept in the field; a later Start replaces it.
                _cancellationTokenSource.Dispose();
            }

            _currentTimerTask = null;
        }

        public bool IsRunning => _timerRunning;
    }
}
