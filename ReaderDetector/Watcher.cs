using Microsoft.Extensions.Logging;
using System;
using System.Management;

namespace ReaderDetector
{
    public class Watcher
    {
        /// <summary>
        /// WITHIN 1 has WMI poll for new Win32_PnPEntity instances about every second; every device
        /// arrival matches here, and the DeviceId filter is applied later in OnPortChangedEvent.
        /// </summary>
        private const string INSERT_WQL_STR = "SELECT * FROM __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'";
        private const string REMOVE_WQL_STR = "SELECT * FROM __InstanceDeletionEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'";
        private const string SEARCHER_WQL_STR = "SELECT * FROM Win32_PnPEntity";

        /// <summary>
        /// Name last returned by SearchDevice, used there to avoid returning the same device twice;
        /// cleared when a matching device is removed.
        /// </summary>
        private string _currentDevice;

        private readonly ILogger<Watcher> _logger;

        private readonly ManagementEventWatcher _insertWatcher;
        private readonly ManagementEventWatcher _removeWatcher;

        public event DeviceArrivedEventHandler DeviceArrivedEvent; // デバイス接続
        public event DeviceRemovedEventHandler DeviceRemovedEvent; // デバイス切断

        public string DeviceId { get; set; } // USB VIDおよびPID

        public Watcher(ILogger<Watcher> logger)
        {
            _logger = logger;

            var insertWql = new WqlEventQuery(INSERT_WQL_STR);
            _insertWatcher = new ManagementEventWatcher(insertWql);

            _insertWatcher.EventArrived += new EventArrivedEventHandler((s, e) =>
            {
                _logger.LogInformation("Device arrived");
                // TargetInstance is the Win32_PnPEntity that appeared; comPort is null when it
                // does not match DeviceId, yet DeviceArrivedEvent is still raised with that null
                // PortName.
                var comPort = OnPortChangedEvent((ManagementBaseObject)e.NewEvent["TargetInstance"]);
                DeviceArrivedEvent?.Invoke(this, new DeviceEventArgs(comPort));
            });

            var removewql = new WqlEventQuery(REMOVE_WQL_STR);
            _removeWatcher = new ManagementEventWatcher(removewql);

            _removeWatcher.EventArrived += new EventArrivedEventHandler((s, e) =>
            {
                _logger.LogInformation("Device removed");
                var comPort = OnPortChangedEvent((ManagementBaseObject)e.NewEvent["TargetInstance"]);
                DeviceRemovedEvent?.Invoke(this, new DeviceEventArgs(comPort));
                // Clearing the remembered port when the device goes lets SearchDevice report the
                // same port again after it returns.
                if (comPort != null)
                    _currentDevice = null;
            });
        }

        /// <summary>
        /// Stops both watchers when the object is finalized.
        /// </summary>
        ~Watcher()
        {
            StopWatch();
        }

        /// <summary>
        /// No events arrive until both watchers are started; DeviceId is read by every event, so it
        /// should be set first.
        /// </summary>
        public void StartWatch()
        {
            _insertWatcher.Start();
            _removeWatcher.Start();
        }

        public void StopWatch()
        {
            _insertWatcher.Stop();
            _removeWatcher.Stop();
        }

        /// <summary>
        /// Scans every PnP entity and returns the first matching name that differs from
        /// _currentDevice, storing it. With one matching device attached, the first call returns
        /// its name and a second call returns null until a removal event clears _currentDevice.
        /// </summary>
        public string SearchDevice()
        {
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", SEARCHER_WQL_STR);
            using var results = searcher.Get();

            foreach (var queryObj in results)
            {
                var obj = queryObj as ManagementObject;
                var comPort = OnPortChangedEvent(obj);
                if ((comPort != null)
                        && (_currentDevice != comPort))
                {
                    _currentDevice = comPort;
                    return _currentDevice;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the entity's DeviceID property as the name, but only when its PNPDeviceID
        /// contains DeviceId as a substring; otherwise returns null.
        /// </summary>
        private string OnPortChangedEvent(ManagementBaseObject targetInstance)
        {
            var caption = targetInstance["DeviceID"]?.ToString();
            var deviceId = targetInstance["PNPDeviceID"]?.ToString();

            // Comparing with true makes a missing PNPDeviceID count as no match.
            if (deviceId?.Contains(DeviceId) == true)
            {
                _logger.LogInformation("Device detected: {Name}, ID: {ID}", caption, deviceId);
                return caption;
            }

            return null;
        }
    }


    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Null when the added or removed entity did not match DeviceId.
        /// </summary>
        public string PortName { get; set; }

        public DeviceEventArgs(string portName)
        {
            PortName = portName;
        }
    }

    public delegate void DeviceArrivedEventHandler(object sender, DeviceEventArgs e);
    public delegate void DeviceRemovedEventHandler(object sender, DeviceEventArgs e);
}
