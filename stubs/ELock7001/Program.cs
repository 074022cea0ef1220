// Stand-in for the ELock7001 lock (see README): starts the lock on a pseudo-terminal and prints its port.
using System;
using System.Threading;

namespace ELock7001Stub
{
    internal static class Program
    {
        private const string USAGE = "usage: ELock7001 [--history FILE] [--voltage MV] [--firmware TEXT]";

        private static int Main(string[] args)
        {
            string history = null;
            ushort voltage = LockStandIn.DefaultVoltageMv;
            string firmware = LockStandIn.DefaultFirmware;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || (args[i] == "--voltage" && !ushort.TryParse(value, out voltage)))
                {
                    Console.Error.WriteLine(USAGE);
                    return 2;
                }
                if (args[i] == "--history") history = value;
                else if (args[i] == "--firmware") firmware = value;
                else if (args[i] != "--voltage")
                {
                    Console.Error.WriteLine(USAGE);
                    return 2;
                }
            }

            using var pty = new Pty();
            using var standIn = new LockStandIn(pty, history, voltage, firmware);
            Console.WriteLine(pty.SlavePath);
            Console.Out.Flush();

            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
