// Stand-in for the ELock7001 lock (see README): answers the lock's serial protocol on a Pty.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Util;

namespace ELock7001Stub
{
    /// <summary>
    /// Plays the lock on the master side of a Pty on a background thread until disposed: keeps the
    /// written config, runs a clock from the written time, reports fixed voltage and firmware and
    /// serves history records read from a file.
    /// </summary>
    public sealed class LockStandIn : IDisposable
    {
        public const ushort DefaultVoltageMv = 3300;
        public const string DefaultFirmware = "7001-standin-1.0";

        private const byte STX = 0x02;
        private const byte CMD_GET_INFO = 0x01;
        private const byte CMD_READ_CONFIG = 0x02;
        private const byte CMD_WRITE_CONFIG = 0x03;
        private const byte CMD_READ_HISTORY = 0x04;
        private const byte CMD_ERROR = 0xFF;
        private const int CONFIG_LEN = 90;
        private const int TIME_OFFSET = 86;

        private readonly Pty _pty;
        private readonly ushort _voltageMv;
        private readonly string _firmware;
        private readonly List<byte[]> _history;
        private readonly byte[] _config = new byte[CONFIG_LEN];
        private readonly Stopwatch _sinceClockSet = Stopwatch.StartNew();
        private long _clockSetTo = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private readonly Thread _thread;
        private volatile bool _stop;

        /// <summary>
        /// historyFile: a record a line, "state;unixtime;uid in hex" (UID up to 8 bytes); null for
        /// no records.
        /// </summary>
        public LockStandIn(Pty pty, string historyFile, ushort voltageMv = DefaultVoltageMv, string firmware = DefaultFirmware)
        {
            _pty = pty;
            _voltageMv = voltageMv;
            _firmware = firmware;
            _history = historyFile == null ? new List<byte[]>()
                : File.ReadLines(historyFile).Where(l => l.Trim().Length > 0).Select(ParseRecord).ToList();
            _thread = new Thread(Serve) { IsBackground = true, Name = "ELock7001 stand-in" };
            _thread.Start();
        }

        public void Dispose()
        {
            _stop = true;
            _thread.Join();
        }

        private uint Clock => (uint)(_clockSetTo + (long)_sinceClockSet.Elapsed.TotalSeconds);

        private static byte[] ParseRecord(string line)
        {
            var parts = line.Split(';');
            var record = new byte[13];
            record[0] = byte.Parse(parts[0].Trim());
            BinaryPrimitives.WriteUInt32LittleEndian(record.AsSpan(1), uint.Parse(parts[1].Trim()));
            Convert.FromHexString(parts[2].Trim()).CopyTo(record, 5);
            return record;
        }

        private void Serve()
        {
            var input = new List<byte>();
            var buffer = new byte[256];
            while (!_stop)
            {
                int n = _pty.Read(buffer, 100);
                input.AddRange(buffer.Take(n));
                for (var frame = TakeFrame(input); frame != null; frame = TakeFrame(input))
                    Answer(frame);
            }
        }

        /// <summary>
        /// Drops bytes before STX and takes one whole frame off the input; null when none is complete.
        /// </summary>
        private static byte[] TakeFrame(List<byte> input)
        {
            int start = input.IndexOf(STX);
            input.RemoveRange(0, start < 0 ? input.Count : start);
            if (input.Count < 3 || input.Count < 5 + input[2]) return null;
            var frame = input.GetRange(0, 5 + input[2]).ToArray();
            input.RemoveRange(0, frame.Length);
            return frame;
        }

        private void Answer(byte[] frame)
        {
            byte cmd = frame[1];
            int len = frame[2];
            ushort crc = (ushort)(frame[3 + len] | frame[4 + len] << 8);
            byte[] reply = frame.AsSpan(1, 2 + len).ToArray().GetCrc() == crc ? Handle(cmd, frame.AsSpan(3, len).ToArray()) : null;
            _pty.Write(reply == null ? Frame(CMD_ERROR, Array.Empty<byte>()) : Frame(cmd, reply));
        }

        /// <summary>
        /// Reply DATA for a request; null for an unknown CMD or a wrong LEN.
        /// </summary>
        private byte[] Handle(byte cmd, byte[] data)
        {
            switch (cmd)
            {
                case CMD_GET_INFO when data.Length == 0:
                    var firmware = Encoding.ASCII.GetBytes(_firmware);
                    var info = new byte[6 + firmware.Length];
                    BinaryPrimitives.WriteUInt32LittleEndian(info, Clock);
                    BinaryPrimitives.WriteUInt16LittleEndian(info.AsSpan(4), _voltageMv);
                    firmware.CopyTo(info, 6);
                    return info;
                case CMD_READ_CONFIG when data.Length == 0:
                    var config = (byte[])_config.Clone();
                    BinaryPrimitives.WriteUInt32LittleEndian(config.AsSpan(TIME_OFFSET), Clock);
                    return config;
                case CMD_WRITE_CONFIG when data.Length == CONFIG_LEN:
                    data.CopyTo(_config, 0);
                    _clockSetTo = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(TIME_OFFSET));
                    _sinceClockSet.Restart();
                    return Array.Empty<byte>();
                case CMD_READ_HISTORY when data.Length == 1:
                    return data[0] < _history.Count ? _history[data[0]] : Array.Empty<byte>();
                default:
                    return null;
            }
        }

        private static byte[] Frame(byte cmd, byte[] data)
        {
            var frame = new byte[5 + data.Length];
            frame[0] = STX;
            frame[1] = cmd;
            frame[2] = (byte)data.Length;
            data.CopyTo(frame, 3);
            var crc = frame.AsSpan(1, 2 + data.Length).ToArray().GetCrc();
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);
            return frame;
        }
    }
}
