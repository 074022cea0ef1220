// Stand-in for the ELock7001 lock (see README): the pseudo-terminal that plays the lock's serial port.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ELock7001Stub
{
    /// <summary>
    /// A Linux pseudo-terminal pair. The program opens SlavePath as its serial port; the stand-in
    /// reads and writes the master. The slave stays open here, so the master never sees a hang-up
    /// when the program closes its port.
    /// </summary>
    public sealed class Pty : IDisposable
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 0x1;
        private const int TCSANOW = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        private readonly int _master;
        private readonly int _slave;

        public string SlavePath { get; }

        public Pty()
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0) throw Error("posix_openpt");
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));
            _slave = open(SlavePath, O_RDWR | O_NOCTTY);
            if (_slave < 0) throw Error("open " + SlavePath);
            // struct termios is passed as an opaque buffer larger than it is (60 bytes on Linux).
            var termios = new byte[256];
            if (tcgetattr(_slave, termios) != 0) throw Error("tcgetattr");
            cfmakeraw(termios);
            if (tcsetattr(_slave, TCSANOW, termios) != 0) throw Error("tcsetattr");
        }

        /// <summary>
        /// Reads what has arrived on the master, waiting up to timeoutMs; 0 when nothing came.
        /// </summary>
        public int Read(byte[] buffer, int timeoutMs)
        {
            var pfd = new PollFd { fd = _master, events = POLLIN };
            if (poll(ref pfd, 1, timeoutMs) <= 0 || (pfd.revents & POLLIN) == 0) return 0;
            var n = read(_master, ref buffer[0], buffer.Length);
            return n > 0 ? (int)n : 0;
        }

        public void Write(byte[] data)
        {
            for (int done = 0; done < data.Length;)
            {
                var n = write(_master, ref data[done], data.Length - done);
                if (n < 0) throw Error("write");
                done += (int)n;
            }
        }

        public void Dispose()
        {
            close(_slave);
            close(_master);
        }

        private static Exception Error(string what) => new Win32Exception(Marshal.GetLastPInvokeError(), what);

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint count, int timeoutMs);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, ref byte buf, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, ref byte buf, nint count);
    }
}
