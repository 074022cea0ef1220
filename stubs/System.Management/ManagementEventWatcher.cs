// Stand-in for WMI (System.Management) used off Windows; see README.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// Polls the device table at the query's WITHIN interval and raises EventArrived for each entity
    /// added (__InstanceCreationEvent) or removed (__InstanceDeletionEvent) since the last reading.
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly bool _deletion;
        private readonly TimeSpan _interval;
        private readonly object _sync = new object();
        private List<(string DeviceId, string PnpDeviceId)> _entities;
        private Timer _timer;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            var text = query.QueryString;
            _deletion = text.Contains("__InstanceDeletionEvent", StringComparison.OrdinalIgnoreCase);

            var within = Regex.Match(text, @"\bWITHIN\s+([0-9.]+)", RegexOptions.IgnoreCase);
            var seconds = within.Success ? double.Parse(within.Groups[1].Value, CultureInfo.InvariantCulture) : 1;
            _interval = TimeSpan.FromSeconds(seconds);
        }

        public void Start()
        {
            lock (_sync)
            {
                _entities = PnpEntities.Read();
                _timer?.Dispose();
                _timer = new Timer(_ => Poll(), null, _interval, _interval);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Poll()
        {
            List<(string DeviceId, string PnpDeviceId)> changed;
            lock (_sync)
            {
                if (_timer == null)
                {
                    return;
                }

                var current = PnpEntities.Read();
                changed = _deletion ? _entities.Except(current).ToList() : current.Except(_entities).ToList();
                _entities = current;
            }

            // Handlers run on the timer thread, outside the lock, as WMI raises events on its own threads.
            // As WMI's sink does, what a handler throws is dropped (here written to standard error),
            // and the other handlers still get the event.
            foreach (var entity in changed)
            {
                var args = new EventArrivedEventArgs(new ManagementBaseObject(new Dictionary<string, object>
                {
                    ["TargetInstance"] = PnpEntities.ToObject(entity),
                }));
                foreach (var handler in EventArrived?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    try
                    {
                        ((EventArrivedEventHandler)handler)(this, args);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            }
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; }

        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }
    }
}
