/*
 * Talks to an ELock7001 lock over a serial port: GetInfo, ReadConfig, WriteConfig and ReadHistory
 * each pass a command and DATA to Request and decode the returned DATA at fixed little-endian
 * offsets. Request frames the command, clears stale input, writes, then reads the 3-byte header
 * and the rest of the reply through ReadExactly before checking CRC and the echoed command. Open
 * must succeed first; the shared _port is what every exchange uses. Detected failures surface as
 * ELock7001Exception with one of the MSG_ texts.
 */
using LockConfigurator.Models;
using LockConfigurator.ViewModels;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using Util;

namespace Lock7001Api
{
    /// <summary>
    /// Host side of the ELock7001 serial protocol (see ELOCK7001-PROTOCOL.md): one request, one
    /// reply, frames 0x02 | CMD | LEN | DATA | CRC16 (low byte first) over CMD, LEN and DATA.
    /// </summary>
    public class ELock7001
    {
        private const byte STX = 0x02;
        private const byte CMD_GET_INFO = 0x01;
        private const byte CMD_READ_CONFIG = 0x02;
        private const byte CMD_WRITE_CONFIG = 0x03;
        private const byte CMD_READ_HISTORY = 0x04;
        private const byte CMD_ERROR = 0xFF;
        /// <summary>
        /// 2 lock number + 1 mode + 1 repetitions + 2 threshold + 1 sector + 2 key types + 3×8
        /// master cards + 16 site key + 1 SubFID + 9×4 FIDs + 4 clock bytes = 90.
        /// </summary>
        private const int CONFIG_LEN = 90;
        /// <summary>
        /// 1 state byte, 4 time bytes and 8 UID bytes, as split in ReadHistory.
        /// </summary>
        private const int HISTORY_RECORD_LEN = 13;
        private const int SITE_KEY_LEN = 16;

        private const string MSG_NOT_OPEN = "Порт замка не открыт";
        private const string MSG_NO_REPLY = "Замок не отвечает";
        private const string MSG_BAD_REPLY = "Неверный ответ замка";
        private const string MSG_BAD_CRC = "Ошибка контрольной суммы в ответе замка";
        private const string MSG_REJECTED = "Замок отклонил запрос";

        /// <summary>
        /// Null while closed, so Request refuses to send; it is only assigned after port.Open
        /// succeeds.
        /// </summary>
        private SerialPort _port;

        /// <summary>
        /// Opens the port at 115200 8N1; false when it cannot be opened.
        /// </summary>
        public bool Open(string portName)
        {
            // Drops any earlier port first, so a failed Open leaves the object closed rather than
            // on the old port.
            Close();
            // ReadTimeout applies to each Read call, so a reply that keeps trickling in can take
            // longer than 1000 ms in total.
            var port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = 1000, WriteTimeout = 1000 };
            try
            {
                port.Open();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is InvalidOperationException)
            {
                // Only these open failures give false; any other exception reaches the caller.
                port.Dispose();
                return false;
            }
            _port = port;
            return true;
        }

        public void Close()
        {
            _port?.Dispose();
            _port = null;
        }

        public ELock7001Info GetInfo()
        {
            var data = Request(CMD_GET_INFO, Array.Empty<byte>());
            // Needs 4 clock bytes and 2 millivolt bytes; everything after offset 6 is ASCII
            // firmware text, possibly empty. E.g. 3300 becomes 3.3 V.
            if (data.Length < 6) throw new ELock7001Exception(MSG_BAD_REPLY);
            return new ELock7001Info
            {
                DateTime = new TimeContext(BinaryPrimitives.ReadUInt32LittleEndian(data)).DateTime,
                VoltageUnder = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(4)) / 1000.0,
                FirmwareVersion = Encoding.ASCII.GetString(data, 6, data.Length - 6)
            };
        }

        public ELock7001Config? ReadConfig()
        {
            var d = Request(CMD_READ_CONFIG, Array.Empty<byte>());
            // Exactly 90 bytes are required, so none of the offsets below can run past the buffer.
            if (d.Length != CONFIG_LEN) throw new ELock7001Exception(MSG_BAD_REPLY);
            var s = d.AsSpan();
            return new ELock7001Config
            {
                LockNumber = BinaryPrimitives.ReadUInt16LittleEndian(s),
                WorkMode = (ELock7001WorkMode)d[2],
                ReadRepetitions = d[3],
                UseCounterThreshold = BinaryPrimitives.ReadUInt16LittleEndian(s.Slice(4)),
                SectorNumber = d[6],
                ReadKey = (ELock7001KeyType)d[7],
                WriteKey = (ELock7001KeyType)d[8],
                MasterCard1 = BinaryPrimitives.ReadUInt64LittleEndian(s.Slice(9)),
                MasterCard2 = BinaryPrimitives.ReadUInt64LittleEndian(s.Slice(17)),
                MasterCard3 = BinaryPrimitives.ReadUInt64LittleEndian(s.Slice(25)),
                SiteKey = s.Slice(33, SITE_KEY_LEN).ToArray(),
                SubFID = d[49],
                Fid02 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(50)),
                Fid03 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(54)),
                Fid04 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(58)),
                Fid05 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(62)),
                Fid06 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(66)),
                Fid07 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(70)),
                Fid08 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(74)),
                Fid09 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(78)),
                Fid10 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(82)),
                dateTime = new TimeContext(BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(86))).DateTime
            };
        }

        /// <summary>
        /// Writes the settings; the lock also sets its clock from cfg.dateTime.
        /// </summary>
        public void WriteConfig(ref ELock7001Config cfg)
        {
            var d = new byte[CONFIG_LEN];
            var s = d.AsSpan();
            BinaryPrimitives.WriteUInt16LittleEndian(s, cfg.LockNumber);
            d[2] = (byte)cfg.WorkMode;
            d[3] = cfg.ReadRepetitions;
            BinaryPrimitives.WriteUInt16LittleEndian(s.Slice(4), cfg.UseCounterThreshold);
            d[6] = cfg.SectorNumber;
            d[7] = (byte)cfg.ReadKey;
            d[8] = (byte)cfg.WriteKey;
            BinaryPrimitives.WriteUInt64LittleEndian(s.Slice(9), cfg.MasterCard1);
            BinaryPrimitives.WriteUInt64LittleEndian(s.Slice(17), cfg.MasterCard2);
            BinaryPrimitives.WriteUInt64LittleEndian(s.Slice(25), cfg.MasterCard3);
            // A null SiteKey leaves offsets 33 to 48 as the zeros the new array starts with.
            if (cfg.SiteKey != null)
                cfg.SiteKey.AsSpan(0, Math.Min(cfg.SiteKey.Length, SITE_KEY_LEN)).CopyTo(s.Slice(33));
            d[49] = cfg.SubFID;
            // Fid02..Fid10 go to 50 + 4·i: i = 0 gives 50, i = 8 gives 82, ending just before the
            // clock at 86.
            uint[] fids = { cfg.Fid02, cfg.Fid03, cfg.Fid04, cfg.Fid05, cfg.Fid06, cfg.Fid07, cfg.Fid08, cfg.Fid09, cfg.Fid10 };
            for (int i = 0; i < fids.Length; i++)
                BinaryPrimitives.WriteUInt32LittleEndian(s.Slice(50 + 4 * i), fids[i]);
            // ReadConfig decodes these same four bytes back through TimeContext.
            BinaryPrimitives.WriteUInt32LittleEndian(s.Slice(86), (uint)TimeContext.FromDateTime(cfg.dateTime).UtsSeconds);

            // A write is acknowledged with empty DATA; any payload counts as a bad reply.
            if (Request(CMD_WRITE_CONFIG, d).Length != 0) throw new ELock7001Exception(MSG_BAD_REPLY);
        }

        /// <summary>
        /// Reads history records by index from 0 until the lock replies with no data.
        /// </summary>
        public List<LockHistory> ReadHistory()
        {
            var history = new List<LockHistory>();
            // The index is one byte, so at most 256 records are read; the loop stops there even
            // without an empty reply.
            for (int i = 0; i <= byte.MaxValue; i++)
            {
                var d = Request(CMD_READ_HISTORY, new[] { (byte)i });
                if (d.Length == 0) break;
                if (d.Length != HISTORY_RECORD_LEN) throw new ELock7001Exception(MSG_BAD_REPLY);
                // Offset 0 is the state, 1 to 4 the time, 5 to 12 the UID bytes copied out.
                history.Add(new LockHistory((LockHistory.States)d[0], BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(1)), d.AsSpan(5, 8).ToArray()));
            }
            return history;
        }

        /// <summary>
        /// Sends one request and returns the DATA of its reply.
        /// </summary>
        private byte[] Request(byte cmd, byte[] data)
        {
            // Checked before building the frame, so a closed object fails with the not-open
            // message, not a null reference.
            if (_port == null) throw new ELock7001Exception(MSG_NOT_OPEN);

            // 5 + LEN bytes: e.g. GET_INFO with no DATA is 5 bytes, WRITE_CONFIG with 90 is 95.
            // LEN is one byte, so DATA has to stay within 255 bytes.
            var frame = new byte[5 + data.Length];
            frame[0] = STX;
            frame[1] = cmd;
            frame[2] = (byte)data.Length;
            data.CopyTo(frame, 3);
            var crc = frame.AsSpan(1, 2 + data.Length).ToArray().GetCrc();
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);

            byte[] reply;
            try
            {
                // Drops bytes left over from an earlier exchange, such as a late reply after a
                // timeout, so they are not read as this reply's header.
                _port.DiscardInBuffer();
                _port.Write(frame, 0, frame.Length);
                var header = new byte[3];
                // No header within the timeout means a silent lock; a reply that starts but stops
                // short is reported as bad instead.
                ReadExactly(header, 0, MSG_NO_REPLY);
                if (header[0] != STX) throw new ELock7001Exception(MSG_BAD_REPLY);
                // 3 header bytes + LEN + 2 CRC bytes, e.g. LEN 90 gives a 95-byte buffer.
                reply = new byte[header.Length + header[2] + 2];
                header.CopyTo(reply, 0);
                ReadExactly(reply, header.Length, MSG_BAD_REPLY);
            }
            catch (IOException)
            {
                // Port I/O errors read as no reply; ELock7001Exception is not an IOException and
                // passes through unchanged.
                throw new ELock7001Exception(MSG_NO_REPLY);
            }

            int len = reply[2];
            ushort replyCrc = (ushort)(reply[3 + len] | reply[4 + len] << 8);
            // The CRC is checked before the command byte, so an error reply only counts as a
            // rejection when it arrives intact.
            if (reply.AsSpan(1, 2 + len).ToArray().GetCrc() != replyCrc) throw new ELock7001Exception(MSG_BAD_CRC);
            if (reply[1] == CMD_ERROR) throw new ELock7001Exception(MSG_REJECTED);
            if (reply[1] != cmd) throw new ELock7001Exception(MSG_BAD_REPLY);
            return reply.AsSpan(3, len).ToArray();
        }

        /// <summary>
        /// Fills buffer from offset on; a timeout raises ELock7001Exception with the given message.
        /// </summary>
        private void ReadExactly(byte[] buffer, int offset, string timeoutMessage)
        {
            try
            {
                // SerialPort.Read may return fewer bytes than asked, so this loops until the
                // buffer is full.
                while (offset < buffer.Length)
                    offset += _port.Read(buffer, offset, buffer.Length - offset);
            }
            catch (TimeoutException)
            {
                // Only timeouts are translated, with the caller's message telling a silent lock
                // from a cut-off reply.
                throw new ELock7001Exception(timeoutMessage);
            }
        }
    }
}
