/*
 * Tests ReaderDetector.Watcher against a device table file named by the PNP_ENTITIES environment
 * variable, where each line holds a port, or a device's own ID, then a tab and the device ID. The
 * constructor points the variable at a fresh temp file for each test, and Dispose restores the old
 * value and deletes the file. WatcherCollection puts these tests in one collection with
 * parallelization off, because the variable is shared by the whole process. The event test
 * rewrites the table after StartWatch to make the device appear and then disappear.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ReaderDetector;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace LockConfigurator.Tests
{
    /// <summary>
    /// PNP_ENTITIES is process-wide, so these tests run alone, pointing the WMI stand-in at a temp
    /// device table.
    /// </summary>
    [CollectionDefinition(nameof(WatcherTests), DisableParallelization = true)]
    public class WatcherCollection
    {
    }

    [Collection(nameof(WatcherTests))]
    public class WatcherTests : IDisposable
    {
        private const string Mouse = "HID\\VID_046D&PID_C077\\6&1A2B3C4D&0&0000";
        private const string Reader = "USB\\VID_0483&PID_5750\\8D7A3B5C5049";
        private const string Lock = "USB\\VID_0483&PID_5740\\8D7A3B5C5050";

        private readonly string _table = Path.GetTempFileName();
        /// <summary>
        /// Keeps the previous value, which may be null, so that Dispose can put it back.
        /// </summary>
        private readonly string _saved = Environment.GetEnvironmentVariable("PNP_ENTITIES");

        public WatcherTests()
        {
            Environment.SetEnvironmentVariable("PNP_ENTITIES", _table);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PNP_ENTITIES", _saved);
            File.Delete(_table);
        }

        private void WriteTable(params string[] lines)
        {
            // Written aside and moved in, so the watcher never reads a half-written table.
            var temp = _table + ".new";
            File.WriteAllLines(temp, lines);
            // Moving with overwrite set replaces the existing table in a single step.
            File.Move(temp, _table, true);
        }

        [Fact]
        public void SearchDevice_ReturnsMatchingDeviceId_ThenNull()
        {
            // The lock line comes first but does not match DeviceId, so SearchDevice has to pass
            // over it to return the reader's port, COM3.
            WriteTable(Mouse + "\t" + Mouse, "COM4\t" + Lock, "COM3\t" + Reader);
            var watcher = new Watcher(NullLogger<Watcher>.Instance) { DeviceId = "USB\\VID_0483&PID_5750" };

            Assert.Equal("COM3", watcher.SearchDevice());
            // A second search of the same unchanged table is expected to return null.
            Assert.Null(watcher.SearchDevice());
        }

        [Fact]
        public void StartWatch_RaisesArrivedAndRemoved_ForTheDevice()
        {
            WriteTable(Mouse + "\t" + Mouse);
            // This DeviceId matches only the lock line, which is not yet in the table when
            // watching starts.
            var watcher = new Watcher(NullLogger<Watcher>.Instance) { DeviceId = "USB\\VID_0483&PID_5740" };
            string arrived = null;
            string removed = null;
            using var arrivedSignal = new ManualResetEventSlim();
            using var removedSignal = new ManualResetEventSlim();
            watcher.DeviceArrivedEvent += (s, e) =>
            {
                arrived = e.PortName;
                arrivedSignal.Set();
            };
            watcher.DeviceRemovedEvent += (s, e) =>
            {
                removed = e.PortName;
                removedSignal.Set();
            };

            watcher.StartWatch();
            try
            {
                // Adding the lock line should raise arrival with its port, and no removal.
                WriteTable(Mouse + "\t" + Mouse, "COM4\t" + Lock);
                Assert.True(arrivedSignal.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("COM4", arrived);
                Assert.False(removedSignal.IsSet);

                // Each watcher polls on its own (WITHIN 1), so the device stays a while for the
                // removal watcher to see it before it goes.
                Thread.Sleep(1500);
                WriteTable(Mouse + "\t" + Mouse);
                Assert.True(removedSignal.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("COM4", removed);
            }
            finally
            {
                // Stopping in the finally happens even when an assertion fails, so the watcher is
                // stopped before Dispose restores the variable and deletes the table.
                watcher.StopWatch();
            }
        }
    }
}
