/*
 * Exercises ELock7001 over a pseudo-terminal from Pty, with LockStandIn answering on the other end
 * in most tests. Every lock operation goes through Call, which opens a fresh ELock7001 on the
 * slave path, runs one operation and then closes it, so a config write and its read-back are two
 * separate sessions. ReadHistoryOf hands LockStandIn a temporary file of history lines, one record
 * per line as state;seconds;hex UID. The failure tests either leave the pty unanswered or have the
 * test itself play the lock and send a reply with a corrupted CRC.
 */
using ELock7001Stub;
using Lock7001Api;
using LockConfigurator.Models;
using LockConfigurator.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using Util;
using Xunit;

namespace LockConfigurator.Tests
{
    /// <summary>
    /// Drives ELock7001 as the tabs do (Open, one call, Close) against the lock's stand-in, which
    /// runs in-process on a pseudo-terminal.
    /// </summary>
    public class ELock7001Tests
    {
        /// <summary>
        /// Asserts that Open succeeded before running the call, and the finally closes the lock
        /// even when the call or that assertion throws, so a failing test does not leave the port
        /// open for the next session.
        /// </summary>
        private static T Call<T>(string port, Func<ELock7001, T> call)
        {
            var eLock = new ELock7001();
            try
            {
                Assert.True(eLock.Open(port));
                return call(eLock);
            }
            finally
            {
                eLock.Close();
            }
        }

        /// <summary>
        /// The usings dispose LockStandIn and then the pty when the try block ends, so the finally
        /// deletes the history file only after LockStandIn is gone.
        /// </summary>
        private static System.Collections.Generic.List<LockHistory> ReadHistoryOf(params string[] lines)
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, lines);
                using var pty = new Pty();
                using var standIn = new LockStandIn(pty, file);
                return Call(pty.SlavePath, l => l.ReadHistory());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetInfo_ReturnsFirmwareVoltageInVoltsAndClock()
        {
            using var pty = new Pty();
            using var standIn = new LockStandIn(pty, null, 3712, "FW-2.3");

            var info = Call(pty.SlavePath, l => l.GetInfo());

            Assert.Equal("FW-2.3", info.FirmwareVersion);
            // LockStandIn was given 3712 and the reading comes back in volts, a factor of 1000
            // down, so 3712 becomes 3.712, compared to three decimal places.
            Assert.Equal(3.712, info.VoltageUnder, 3);
            // The clock is only checked to lie within five seconds of the test's own time.
            Assert.InRange(info.DateTime, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void WriteConfig_ThenReadConfig_ReturnsTheSameFields()
        {
            using var pty = new Pty();
            using var standIn = new LockStandIn(pty, null);
            // Several values sit at the top of their field's width, such as MasterCard2 at all
            // ones and Fid06 at 0xFFFFFFFF, so any truncation on the round trip would change them.
            var written = new ELock7001Config
            {
                LockNumber = 513, WorkMode = ELock7001WorkMode.FreeLockerUniqueNumber, ReadRepetitions = 3,
                UseCounterThreshold = 36000, SectorNumber = 4, ReadKey = ELock7001KeyType.KeyB, WriteKey = ELock7001KeyType.KeyA,
                MasterCard1 = 0x0102030405060708, MasterCard2 = 0xFFFFFFFFFFFFFFFF, MasterCard3 = 0x04A1B2C3,
                SiteKey = Converters.StringToByteArray("00112233445566778899AABBCCDDEEFF"), SubFID = 7,
                Fid02 = 0x02, Fid03 = 0x0300, Fid04 = 0x040000, Fid05 = 0x05000000, Fid06 = 0xFFFFFFFF,
                Fid07 = 7, Fid08 = 8, Fid09 = 9, Fid10 = 0x10,
                dateTime = new DateTime(2024, 5, 6, 7, 8, 9)
            };

            // WriteConfig takes the config by ref, and the lambda returns 0 only because Call
            // needs a result.
            Call(pty.SlavePath, l => { l.WriteConfig(ref written); return 0; });
            var read = Call(pty.SlavePath, l => l.ReadConfig()).Value;

            // The lock's clock runs on from the written time, so it may be a second or two ahead.
            Assert.InRange(read.dateTime, written.dateTime, written.dateTime.AddSeconds(2));
            read.dateTime = written.dateTime;
            // SiteKey is an array, so it is compared by content here and then copied across,
            // leaving the last Equal to settle the other fields.
            Assert.Equal(written.SiteKey, read.SiteKey);
            read.SiteKey = written.SiteKey;
            Assert.Equal(written, read);
        }

        [Fact]
        public void ReadHistory_ReturnsTheRecordsInOrder()
        {
            var history = ReadHistoryOf("0;1700000000;04A1B2C3", "3;1700000100;0102030405060708", "1;1700000200;AABBCCDDEEFF11");

            // State codes 0, 3 and 1 are expected as OpenByUser, CloseByMaster and CloseByUser, in
            // the order of the file's lines.
            Assert.Equal(new[] { LockHistory.States.OpenByUser, LockHistory.States.CloseByMaster, LockHistory.States.CloseByUser },
                history.ConvertAll(r => r.State));
            Assert.Equal(new long[] { 1700000000, 1700000100, 1700000200 }, history.ConvertAll(r => r.TimeUtsSecs));
            // UIDs come back padded with zero bytes to eight bytes, so the 4-byte 04A1B2C3 becomes
            // 04A1B2C300000000 and the 7-byte UID gains one 00.
            Assert.Equal(new[] { "04A1B2C300000000", "0102030405060708", "AABBCCDDEEFF1100" },
                history.ConvertAll(r => Converters.ByteArrayToString(r.CardUid)));
        }

        [Fact]
        public void ReadHistory_WithNoRecords_ReturnsEmptyList()
        {
            // An empty file gives an empty list, not null.
            Assert.Empty(ReadHistoryOf());
        }

        [Fact]
        public void Open_MissingPort_ReturnsFalse()
        {
            var eLock = new ELock7001();

            // A port that does not exist makes Open return false instead of throwing, and Close is
            // still called on the unopened lock afterwards.
            Assert.False(eLock.Open("/dev/ttyELock7001-missing"));
            eLock.Close();
        }

        [Fact]
        public void GetInfo_WithoutAnswer_Throws()
        {
            using var pty = new Pty();

            // Nothing serves the pty here, so GetInfo gets no reply and has to end in
            // ELock7001Exception.
            Assert.Throws<ELock7001Exception>(() => Call(pty.SlavePath, l => l.GetInfo()));
        }

        [Fact]
        public async Task GetInfo_ReplyWithBadCrc_Throws()
        {
            using var pty = new Pty();
            // Runs on another task because the test plays the lock on the pty's master side while
            // the call waits for its reply.
            var call = Task.Run(() => Call(pty.SlavePath, l => l.GetInfo()));

            // Waits for the whole 5-byte GET_INFO request, then answers with a corrupted CRC.
            var request = new byte[16];
            int got = 0, n;
            // Reads until five bytes are in; a read returning zero or less ends the loop early,
            // and the assert then requires exactly five.
            while (got < 5 && (n = pty.Read(request, 2000)) > 0)
                got += n;
            Assert.Equal(5, got);
            var reply = new byte[] { 0x02, 0x01, 0x06, 0x00, 0x00, 0x00, 0x00, 0xE8, 0x0E, 0x00, 0x00 };
            // The CRC over bytes 1 to 8 is flipped in every bit by the XOR with 0xFFFF and stored
            // low byte first at 9 and 10, so it can never equal GetCrc of those bytes.
            var crc = (ushort)(reply.AsSpan(1, 8).ToArray().GetCrc() ^ 0xFFFF);
            reply[9] = (byte)crc;
            reply[10] = (byte)(crc >> 8);
            pty.Write(reply);

            await Assert.ThrowsAsync<ELock7001Exception>(() => call);
        }
    }
}
