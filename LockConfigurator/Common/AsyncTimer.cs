/*
 * Runs a repeating loop that waits Interval with Task.Delay, raises the synchronous Tick event and
 * then awaits TickAsync, so ticks never overlap and the next wait starts only after the handlers
 * return. Start creates a fresh CancellationTokenSource and launches the loop. Stop cancels it
 * without waiting, while StopAsync also awaits the loop task. The lock covers reads of the
 * interval and the state swaps in Stop and StopAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LockConfigurator.Common
{
    public delegate Task AsyncTickEventHandler(object sender, EventArgs e, CancellationToken cancellationToken);

    public class AsyncTimer
    {
        private bool _isEnabled;
        private TimeSpan _interval;
        private CancellationTokenSource? _cts;
        private Task? _timerTask;
        private readonly object _lockObject = new();

        public AsyncTimer() { }

        public event EventHandler? Tick;
        public event AsyncTickEventHandler? TickAsync;

        public bool IsEnabled
        {
            get
            {
                lock (_lockObject)
                    return _isEnabled;
            }
        }

        public TimeSpan Interval
        {
            get
            {
                lock (_lockObject)
                    return _interval;
            }
            set
            {
                if (value.TotalMilliseconds < 0)
                    throw new ArgumentOutOfRangeException(nameof(value), "Интервал не может быть меньше 0");
                // The upper bound is Int32.MaxValue milliseconds, the largest delay Task.Delay
                // accepts: 24 days (2,073,600,000 ms) is accepted, while 25 days (2,160,000,000
                // ms) ends in the exception below.
                if (value.TotalMilliseconds > Int32.MaxValue)
                {
                    if (value.Ticks > Int32.MaxValue * TimeSpan.TicksPerMillisecond)
                        throw new ArgumentOutOfRangeException(nameof(value), "Интервал не может быть больше 2147483647.0");
                    do
                    {
                        value = TimeSpan.FromTicks(value.Ticks - 1);
                    }
                    while (value.TotalMilliseconds > Int32.MaxValue);
                }

                lock (_lockObject)
                    _interval = value;
            }
        }

        public void Start()
        {
            if (!_isEnabled)
            {
                _isEnabled = true;
                _cts = new CancellationTokenSource();
                // The async method runs synchronously up to its first incomplete await; the
                // returned task is kept so StopAsync can await the loop's end.
                _timerTask = RunTimerLoopAsync(_cts.Token);
            }
        }

        public void Stop()
        {
            CancellationTokenSource? ctsToCancel = null;

            lock (_lockObject)
            {
                if (!_isEnabled) return;

                _isEnabled = false;
                ctsToCancel = _cts;
                _cts = null;
                _timerTask = null;
            }

            // Cancel can run registered callbacks synchronously, so it is called only after the
            // lock is released; a tick already running may still finish after Stop returns.
            if (ctsToCancel != null)
            {
                ctsToCancel.Cancel();
                ctsToCancel.Dispose();
            }
        }

        public async Task StopAsync()
        {
            CancellationTokenSource? ctsToCancel = null;
            Task? taskToWait = null;

            lock (_lockObject)
            {
                if (_isEnabled)
                {
                    _isEnabled = false;
                    ctsToCancel = _cts;
                    taskToWait = _timerTask;
                    _cts = null;
                    _timerTask = null;
                }
            }

            if (ctsToCancel != null)
            {
                ctsToCancel.Cancel();
                ctsToCancel.Dispose();
            }

            if (taskToWait != null)
            {
                try
                {
                    // StopAsync therefore returns only after any running tick handler completes.
                    await taskToWait;
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private async Task RunTimerLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                TimeSpan currentInterval;
                // The interval is re-read on each pass, so a change applies from the next wait.
                lock (_lockObject)
                    currentInterval = _interval;

                try
                {
                    await Task.Delay(currentInterval, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                try
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                    // Tick still fires if cancellation arrives right after the delay, but
                    // TickAsync is then skipped.
                    if (TickAsync != null && !token.IsCancellationRequested)
                    {
                        await TickAsync.Invoke(this, EventArgs.Empty, token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // An OperationCanceledException from a handler ends the loop; any other
                    // exception is swallowed and ticking continues.
                    break;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
