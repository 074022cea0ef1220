/*
 * Runs CardWorkerHelper's ELock7019 card jobs end to end against a card image on disk: PutCard
 * writes a blank image, the helper encodes or reads it, and the result is checked through a helper
 * or through raw blocks from ReadBlock. Most successful encodes, reads and resets end by throwing
 * SuccessOperationException, so tests assert that throw, while refusals come as
 * InvalidOperationException or ReaderException. All tests share one opened Reader from
 * ReaderFixture, but each Helper call builds a new CardWorkerHelper, so properties set or read in
 * one helper do not show in another. Dispose deletes the card file, so each test starts with no
 * card.
 */
using LockConfigurator.Common;
using LockConfigurator.Models;
using LockConfigurator.Properties;
using LockConfigurator.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TorveRel;
using TorveRel.Cards;
using Util;
using Xunit;
using CardTypes = LockConfigurator.Models.CardTypes;

namespace LockConfigurator.Tests
{
    /// <summary>
    /// One service provider for the process, built as App.ConfigureServices builds it: the reader
    /// may be created only once.
    /// </summary>
    public class ReaderFixture
    {
        /// <summary>
        /// Shared by every test of the class through IClassFixture, so the Reader it resolves stays
        /// open from one test to the next.
        /// </summary>
        public IServiceProvider Provider { get; }

        public ReaderFixture()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            TorveRel.DependencyInjection.AddTorveRel(services);
            services.AddSingleton<CardWorkerHelper>();
            Provider = services.BuildServiceProvider();
            // Opening happens here once, so tests find the reader already open; a second Open
            // throws AllreadyAttached, as Reader_StillPlugged_OpensAgainAsAlreadyAttached checks.
            Provider.GetRequiredService<Reader>().Open();
        }
    }

    /// <summary>
    /// The ELock7019 card jobs through CardWorkerHelper, on the reader's stand-in, whose card is
    /// the file torverel_card.bin in the current directory.
    /// </summary>
    public class CardJobsTests : IClassFixture<ReaderFixture>, IDisposable
    {
        /// <summary>
        /// Each test writes this file through PutCard and Dispose deletes it; deleting it mid-test,
        /// as CardCheckTab_ClientCardLifted_HidesItsData does, lifts the card from the field.
        /// </summary>
        private const string CardFile = "torverel_card.bin";
        /// <summary>
        /// Six bytes, which the helper accepts; a seven-byte key is refused in
        /// Encoding_WithKeyOfWrongLength_IsRefused.
        /// </summary>
        private static readonly byte[] Key = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
        /// <summary>
        /// Default UID of every card PutCard makes; its length goes into byte 0 of the image, so
        /// block offsets follow any UID size.
        /// </summary>
        private static readonly byte[] Uid = { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 };
        /// <summary>
        /// Four bytes, shorter than Uid: used where a stored admin UID and the card's UID differ in
        /// length, and as the UID of a card that a settings card has named as an admin card.
        /// </summary>
        private static readonly byte[] AdminUid = { 0x3C, 0x4D, 0x5E, 0x6F };

        private readonly IServiceProvider _provider;

        public CardJobsTests(ReaderFixture fixture)
        {
            _provider = fixture.Provider;
        }

        public void Dispose()
        {
            // Runs after each test, so the next one starts with no card; tests that call the
            // helper before PutCard rely on this to get CardNotFound or a null UID. File.Delete
            // does not throw when the test has already removed the file.
            File.Delete(CardFile);
        }

        private CardWorkerHelper Helper(WorkMode mode = WorkMode.FreeKey)
        {
            // ActivatorUtilities builds a new instance on each call, taking constructor arguments
            // from the shared provider even though CardWorkerHelper is also registered as a
            // singleton, so properties set on one helper never leak into another.
            var helper = ActivatorUtilities.CreateInstance<CardWorkerHelper>(_provider);
            // FreeKey unless a test asks for Rent; the settings card carries both the mode and
            // AccessKey, as the settings test reads them back into a helper that had neither.
            helper.WorkingMode = mode;
            helper.AccessKey = Key;
            return helper;
        }

        /// <summary>
        /// A blank card in the field: UID, SAK, then the blocks with factory trailers.
        /// </summary>
        private static void PutCard(bool fourK = false, byte[] uid = null)
        {
            uid ??= Uid;
            int blocks = fourK ? 256 : 64;
            // Image layout: byte 0 the UID length, then the UID, one SAK byte, then 16 bytes a
            // block. With the 7-byte Uid and 64 blocks that is 2 + 7 + 1024 = 1033 bytes; 256
            // blocks give 2 + 7 + 4096 = 4105.
            var image = new byte[2 + uid.Length + blocks * 16];
            image[0] = (byte)uid.Length;
            uid.CopyTo(image, 1);
            // 0x18 goes with the 256-block image and 0x08 with the 64-block one;
            // HistoryCard_NeedsA4KCard relies on the helper refusing the 64-block image.
            image[1 + uid.Length] = (byte)(fourK ? 0x18 : 0x08);
            for (uint blk = 0; blk < blocks; blk++)
            {
                // Only trailer blocks get these bytes and data blocks stay zero, so a blank card
                // reads as all zeros and its sectors open with Constants.MifareDefaultKey, as
                // GetCardStatus_TellsNoCardWrongKeyAndGoodCard shows.
                if (MifareUtil.IsSectorTrailer(blk))
                    new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x07, 0x80, 0x69, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }
                        .CopyTo(image, 2 + uid.Length + blk * 16);
            }
            File.WriteAllBytes(CardFile, image);
        }

        private static byte[] ReadBlock(int blk)
        {
            var image = File.ReadAllBytes(CardFile);
            // The offset uses the stored UID length in byte 0, so this works for cards made with
            // AdminUid as well: block 62 of a card with a 7-byte UID starts at 2 + 7 + 62 * 16 =
            // 1001.
            return image.Skip(2 + image[0] + blk * 16).Take(16).ToArray();
        }

        private static void WriteBlock(int blk, byte[] data)
        {
            var image = File.ReadAllBytes(CardFile);
            // The whole file is read, patched and written back; only data.Length bytes change, so
            // a shorter array leaves the rest of the block as it was.
            data.CopyTo(image, 2 + image[0] + blk * 16);
            File.WriteAllBytes(CardFile, image);
        }

        /// <summary>
        /// Writes a block as the lock does: data, then the M-Bus CRC high byte first at crcAt.
        /// </summary>
        private static void WriteBlockWithCrc(int blk, byte[] data, int crcAt)
        {
            // Bytes past data stay zero: at 413, twelve data bytes fill 0-11, the CRC lands in
            // 12-13, and 14-15 stay zero.
            var block = new byte[16];
            data.CopyTo(block, 0);
            // GetCrcMbus is given crcAt, and its result is stored high byte first in crcAt and
            // crcAt + 1, so crcAt can be at most 14.
            var crc = block.GetCrcMbus(crcAt);
            block[crcAt] = (byte)(crc >> 8);
            block[crcAt + 1] = (byte)crc;
            WriteBlock(blk, block);
        }

        private static void SetSectorKey(int blk, byte[] key)
        {
            // The key is copied into bytes 0-5 (key A) and 10-15 (key B) of the sector's trailer,
            // while bytes 6-9 keep the access bytes from PutCard or from the test; for block 62
            // the trailer is block 63.
            var trailer = ReadBlock((int)MifareUtil.GetSectorTrailer((uint)blk));
            key.CopyTo(trailer, 0);
            key.CopyTo(trailer, 10);
            WriteBlock((int)MifareUtil.GetSectorTrailer((uint)blk), trailer);
        }

        /// <summary>
        /// Writes the settings card in each mode and reads it back with a helper that has no mode,
        /// key or limits set, so every asserted value must have come from the card.
        /// </summary>
        [Theory]
        [InlineData(WorkMode.FreeKey)]
        [InlineData(WorkMode.Rent)]
        public void SettingsCard_EncodedThenReadBackIntoFreshHelper(WorkMode mode)
        {
            PutCard();
            var writer = Helper(mode);
            writer.BlockNumber = 33;
            writer.FromLockNumber = 300;
            writer.ToLockNumber = 420;
            writer.CurrentTime = new TimeContext(1700000000);
            writer.AdminCardId1 = new byte[] { 1, 2, 3, 4, 5, 6, 7 };
            writer.AdminCardId2 = new byte[] { 8, 9, 10, 11, 12, 13, 14 };
            writer.ProgrammingCardId = new byte[] { 21, 22, 23, 24, 25, 26, 27 };

            // The predicate matches only the test card's Uid; the read below expects
            // SettingsCardUid to be that same UID.
            Assert.Throws<SuccessOperationException>(() => writer.EncodingSettingsCard(uid => uid.SequenceEqual(Uid)));

            var reader = ActivatorUtilities.CreateInstance<CardWorkerHelper>(_provider);
            bool notified = false;
            // A successful read calls the given action and reports success with
            // ExMsg_CardSuccessRead as the exception's message.
            var done = Assert.Throws<SuccessOperationException>(() => reader.ReadSettingsCard(() => notified = true));

            Assert.Equal(Resources.ExMsg_CardSuccessRead, done.Message);
            Assert.True(notified);
            Assert.Equal(mode, reader.WorkingMode);
            Assert.Equal(Key, reader.AccessKey);
            Assert.Equal(300, reader.FromLockNumber);
            Assert.Equal(420, reader.ToLockNumber);
            Assert.Equal(Uid, reader.SettingsCardUid);
            // FreeKey settings carry the block number and the three card IDs; Rent settings carry
            // the time instead and leave the IDs null.
            if (WorkMode.FreeKey == mode)
            {
                Assert.Equal(33, reader.BlockNumber);
                Assert.Equal(writer.AdminCardId1, reader.AdminCardId1);
                Assert.Equal(writer.AdminCardId2, reader.AdminCardId2);
                Assert.Equal(writer.ProgrammingCardId, reader.ProgrammingCardId);
            }
            else
            {
                Assert.Equal(1700000000, reader.CurrentTime.UtsSeconds);
                Assert.Null(reader.AdminCardId1);
                Assert.Null(reader.ProgrammingCardId);
            }
            // Once read, the card is known by its UID.
            Assert.Equal(CardTypes.SettingsCard, reader.DetectCard().CardType);
        }

        [Fact]
        public void BattaryCard_IsEncodedAndDetected()
        {
            PutCard();

            Assert.Throws<SuccessOperationException>(() => Helper().EncodingBattaryCard());

            // A battery card is known by its type alone and yields no CardData.
            var card = Helper().DetectCard();
            Assert.Equal(CardTypes.BattaryCard, card.CardType);
            Assert.Null(card.CardData);
        }

        [Fact]
        public void FreeKeyClientCard_IsEncodedAndDetectedWithLockData()
        {
            PutCard();
            var helper = Helper();
            // The client card is bound to block 62, the same block the test then writes as the
            // lock would and that DetectCard decodes.
            helper.BlockNumber = 62;

            Assert.Throws<SuccessOperationException>(() => helper.EncodingFreeKeyClientCard());
            // The lock then writes locker 17, closed, into the block.
            WriteBlockWithCrc(62, new byte[] { 0, 0, 0, 0, 17, 0, 0, 0, 72, 78, 49, 0x08 }, 12);

            var card = helper.DetectCard();
            // With last data byte 0x08, locker 17 reads back as Close and the safe as number 0 in
            // state None.
            Assert.Equal(CardTypes.ClientCard, card.CardType);
            var data = Assert.IsType<ClientFreeKeyData>(card.CardData);
            Assert.Equal(17, data.LockerNumber);
            Assert.Equal(LockState.Close, data.LockerState);
            Assert.Equal(0, data.SafeNumber);
            Assert.Equal(LockState.None, data.SafeState);
        }

        [Fact]
        public async Task CardCheckTab_ClientCardLifted_HidesItsData()
        {
            PutCard();
            var helper = Helper();
            Assert.Throws<SuccessOperationException>(() => helper.EncodingFreeKeyClientCard());
            var tab = new ELock7019CardCheckTab(_provider.GetRequiredService<ILogger<ELock7019ConfigureLockTab>>(), helper);
            // One 10-second deadline bounds both waits together, so a tab that never changes fails
            // the asserts instead of hanging the run.
            var deadline = DateTime.UtcNow.AddSeconds(10);

            // After OnNavigatedTo the tab checks the card in the background, as HaveData later
            // turning true shows; the loops below yield with Task.Delay while it runs.
            tab.OnNavigatedTo(null);
            try
            {
                while (!tab.HaveData && DateTime.UtcNow < deadline)
                    await Task.Delay(50);
                Assert.True(tab.HaveData);
                // Deleting the file lifts the card, after which the tab must report CardTypes.None
                // and drop HaveData.
                File.Delete(CardFile);
                while (CardTypes.None != tab.CardType && DateTime.UtcNow < deadline)
                    await Task.Delay(50);

                Assert.Equal(CardTypes.None, tab.CardType);
                Assert.False(tab.HaveData);
            }
            finally
            {
                // Stops the tab's checking even when an assert fails, so it does not keep running
                // into later tests that share the reader.
                tab.OnNavigatedFrom(null);
            }
        }

        [Fact]
        public void ResetFreeKeyBlock_ClearsTheBinding()
        {
            PutCard();
            var helper = Helper();
            helper.BlockNumber = 62;
            Assert.Throws<SuccessOperationException>(() => helper.EncodingFreeKeyClientCard());
            WriteBlockWithCrc(62, new byte[] { 0, 0, 0, 0, 17, 0, 0, 0, 72, 78, 49, 0x09 }, 12);

            var done = Assert.Throws<SuccessOperationException>(() => helper.ResetFreeKeyBlock(62, Key));

            Assert.Equal(Resources.ExMsg_CardSuccessReset, done.Message);
            // Bytes 0-11 of block 62 are zero after the reset; the CRC bytes 12-13 are not
            // checked.
            Assert.Equal(0, ReadBlock(62).Take(12).Count(b => b != 0));
            // The sector opens with MifareDefaultKey after the reset, and DetectCard then finds no
            // card type.
            Assert.Equal(CardStatus.GoodCard, helper.GetCardStatus(62, Constants.MifareDefaultKey));
            Assert.Equal(CardTypes.None, helper.DetectCard().CardType);
        }

        [Fact]
        public void ResetFreeKeyBlock_WhereTheTrailerWantsKeyB_LogsInWithTheCardsKeyB()
        {
            PutCard();
            // Key goes into both key slots of sector 62's trailer, block 63.
            SetSectorKey(62, Key);
            // Trailer condition 4: the keys are rewritten under key B.
            var trailer = ReadBlock(63);
            new byte[] { 0xF7, 0x8F, 0x00 }.CopyTo(trailer, 6);
            WriteBlock(63, trailer);

            // ResetFreeKeyBlock is given only Key, which must be used as key B for the trailer to
            // be rewritten.
            Assert.Throws<SuccessOperationException>(() => Helper().ResetFreeKeyBlock(62, Key));

            // Bytes 10-15 of the trailer, key B, now equal the first six bytes of
            // MifareDefaultKey.
            Assert.Equal(Constants.MifareDefaultKey.Take(6), ReadBlock(63).Skip(10));
        }

        [Fact]
        public void Reader_StillPlugged_OpensAgainAsAlreadyAttached()
        {
            // The program opens the reader again on every device removal to see if it is still there.
            var reader = _provider.GetRequiredService<Reader>();

            var again = Assert.Throws<ReaderException>(() => reader.Open());

            Assert.Equal(ReaderErrors.AllreadyAttached, again.Error);
            Assert.True(reader.IsOpen);
            // Unplugged and plugged in again, it opens anew.
            reader.Close();
            // Ending with the reader open matters: besides the fixture's single Open this is the
            // only one, and later tests need the reader open.
            Assert.True(reader.Open());
        }

        [Fact]
        public void RentClientCard_IsEncodedAndDetectedWithLocksAndValidity()
        {
            PutCard();
            var helper = Helper(WorkMode.Rent);
            // 65534 sits near the top of ushort, and the unsorted order must come back unchanged.
            foreach (ushort n in new ushort[] { 5, 300, 7, 65534 })
                helper.LockList.Add(n);
            helper.BeginValidationTime = new TimeContext(1700000000);
            // End is 86400 seconds, one day, after begin.
            helper.EndValidationTime = new TimeContext(1700086400);

            Assert.Throws<SuccessOperationException>(() => helper.EncodingRentClientCard());

            // A new Rent helper with only the key set decodes the lock list and validity from the
            // card alone.
            var card = Helper(WorkMode.Rent).DetectCard();
            Assert.Equal(CardTypes.ClientCard, card.CardType);
            var data = Assert.IsType<ClientRentData>(card.CardData);
            Assert.Equal(new ushort[] { 5, 300, 7, 65534 }, data.LockList);
            Assert.Equal(1700000000, data.BeginValidationTime.UtsSeconds);
            Assert.Equal(1700086400, data.EndValidationTime.UtsSeconds);
        }

        [Fact]
        public void RentClientCard_WithBadSecondBlock_IsDetectedWithoutData()
        {
            PutCard();
            var helper = Helper(WorkMode.Rent);
            helper.LockList.Add(5);
            Assert.Throws<SuccessOperationException>(() => helper.EncodingRentClientCard());
            var block = ReadBlock(53);
            // Flipping the first byte of block 53, the card's second block, leaves the card
            // detectable as a client card but drops its data.
            block[0] ^= 0xFF;
            WriteBlock(53, block);

            var card = Helper(WorkMode.Rent).DetectCard();

            Assert.Equal(CardTypes.ClientCard, card.CardType);
            Assert.Null(card.CardData);
        }

        [Fact]
        public void AdminCard_IsEncodedAndDetectedWithValidity()
        {
            PutCard();
            // In Rent mode the admin card carries a validity period, read back as AdminRentData.
            var helper = Helper(WorkMode.Rent);
            helper.BeginValidationTime = new TimeContext(1700000000);
            helper.EndValidationTime = new TimeContext(1700086400);

            Assert.Throws<SuccessOperationException>(() => helper.EncodingAdminCard());

            var card = Helper(WorkMode.Rent).DetectCard();
            Assert.Equal(CardTypes.AdminCard, card.CardType);
            var data = Assert.IsType<AdminRentData>(card.CardData);
            Assert.Equal(1700000000, data.BeginValidationTime.UtsSeconds);
            Assert.Equal(1700086400, data.EndValidationTime.UtsSeconds);
        }

        [Fact]
        public void TimeCard_IsEncodedAndDetectedWithTime()
        {
            PutCard();
            var helper = Helper(WorkMode.Rent);
            // An odd second count shows the time is kept to the second.
            helper.CurrentTime = new TimeContext(1700000123);

            Assert.Throws<SuccessOperationException>(() => helper.EncodingTimeCard());

            var card = Helper(WorkMode.Rent).DetectCard();
            Assert.Equal(CardTypes.TimeCard, card.CardType);
            Assert.Equal(1700000123, Assert.IsType<TimeRentData>(card.CardData).Time.UtsSeconds);
        }

        [Fact]
        public void HistoryCard_NeedsA4KCard()
        {
            PutCard();
            var refused = Assert.Throws<InvalidOperationException>(() => Helper().EncodingHistoryCard());
            Assert.Equal(Resources.ExMsg_FailedEncodingInvalidCardType, refused.Message);

            PutCard(fourK: true);
            // Block 200 exists only on the 256-block image; filling it with 0xAA lets the assert
            // below show that encoding clears it to zero.
            WriteBlock(200, Enumerable.Repeat((byte)0xAA, 16).ToArray());
            Assert.Throws<SuccessOperationException>(() => Helper().EncodingHistoryCard());

            // Byte 8 of block 52 holds the card type, the same place
            // ReadHistory_ReadsLockAndCardRecords puts it.
            Assert.Equal((byte)CardTypes.HistoryCard, ReadBlock(52)[8]);
            Assert.All(ReadBlock(200), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ReadHistory_ReadsLockAndCardRecords()
        {
            PutCard(fourK: true);
            // Key goes on the sectors holding block 52, blocks 128-143 and blocks 144-159, so
            // every block written below, 145-147 included, reads with Key.
            SetSectorKey(52, Key);
            SetSectorKey(128, Key);
            SetSectorKey(144, Key);
            // 16 lock records fill blocks 128-142 and, past the trailer 143, block 144.
            const byte LockRecords = 16;
            // Header in block 52: type in byte 8, lock-record count 16 in byte 9, card-record
            // count 2 in byte 10, CRC in bytes 14-15.
            WriteBlockWithCrc(52, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, (byte)CardTypes.HistoryCard, LockRecords, 2 }, 14);
            for (int i = 0, blk = 128; i < LockRecords; i++, blk++)
            {
                // Skipping the trailer: i = 0-14 go to blocks 128-142, and i = 15 would hit 143,
                // so it moves on to 144.
                if (MifareUtil.IsSectorTrailer((uint)blk))
                    blk++;
                var record = new byte[16];
                // State in byte 0 cycles 0-3, the time goes in bytes 1-4 in BitConverter's machine
                // byte order, and byte 8 becomes the first UID byte; record 15 gets state 3, time
                // 1700000015 and UID byte 15.
                record[0] = (byte)(i % 4);
                BitConverter.GetBytes(1700000000 + i).CopyTo(record, 1);
                record[8] = (byte)i;
                WriteBlock(blk, record);
            }
            // Two 20-byte card records packed from block 145: a time card and a battery card.
            var cards = new byte[48];
            // Record 0, bytes 0-19: type 0x02, time at 1, earlier time at 5, UID byte at 13; it
            // reads back as TimeCardHistory.
            cards[0] = 0x02;
            BitConverter.GetBytes(1700001000).CopyTo(cards, 1);
            BitConverter.GetBytes(1699999000).CopyTo(cards, 5);
            cards[13] = 0xC1;
            // Record 1, bytes 20-39: type 0x04, time at 21, two ushorts at 25 and 27; it reads
            // back as BattaryCardHistory, with the one at 27 as LockActionCount 9.
            cards[20] = 0x04;
            BitConverter.GetBytes(1700002000).CopyTo(cards, 21);
            BitConverter.GetBytes((ushort)512).CopyTo(cards, 25);
            BitConverter.GetBytes((ushort)9).CopyTo(cards, 27);
            // The 48 bytes fill blocks 145-147; bytes 40-47 stay zero.
            for (int i = 0; i < 3; i++)
                WriteBlock(145 + i, cards.Skip(i * 16).Take(16).ToArray());

            // Unlike the encoders, ReadHistory returns its result instead of throwing on success.
            var history = Helper().ReadHistory(Key);

            Assert.Equal(LockRecords, history.LockActionCount);
            Assert.Equal(LockRecords, history.LockHistory.Count);
            // 15 % 4 = 3 reads back as CloseByMaster.
            Assert.Equal(LockHistory.States.CloseByMaster, history.LockHistory[15].State);
            Assert.Equal(1700000015, history.LockHistory[15].TimeUtsSecs);
            Assert.Equal(15, history.LockHistory[15].CardUid[0]);
            Assert.Equal(2, history.CardHistory.Count);
            var time = Assert.IsType<TimeCardHistory>(history.CardHistory[0]);
            Assert.Equal(1700001000, time.TimeUtsSecs);
            Assert.Equal(1699999000, time.BeforeTimeUtsSecs);
            Assert.Equal(0xC1, time.CardUid[0]);
            var battary = Assert.IsType<BattaryCardHistory>(history.CardHistory[1]);
            Assert.Equal(3, battary.LastVoltage);
            Assert.Equal(9, battary.LockActionCount);
        }

        [Fact]
        public void ReadHistory_RefusesAnotherCardType()
        {
            PutCard();
            Assert.Throws<SuccessOperationException>(() => Helper().EncodingBattaryCard());

            var refused = Assert.Throws<InvalidOperationException>(() => Helper().ReadHistory(Key));

            Assert.Equal(Resources.ExMsg_UnableCardType, refused.Message);
        }

        [Fact]
        public void GetCardStatus_TellsNoCardWrongKeyAndGoodCard()
        {
            var helper = Helper();
            // Dispose removed the card file, so before PutCard there is no card at all.
            Assert.Equal(CardStatus.CardNotFound, helper.GetCardStatus(52, Key));

            PutCard();
            // A blank card's sectors still hold the default key, so Key fails with BadCard while
            // MifareDefaultKey passes.
            Assert.Equal(CardStatus.BadCard, helper.GetCardStatus(52, Key));
            Assert.Equal(CardStatus.GoodCard, helper.GetCardStatus(52, Constants.MifareDefaultKey));
        }

        [Fact]
        public void GetCardUid_ReturnsTheCardInTheField()
        {
            Assert.Null(Helper().GetCardUid());

            PutCard();
            Assert.Equal(Uid, Helper().GetCardUid());
        }

        [Fact]
        public void Encoding_WithoutCard_RaisesCardNotFound()
        {
            // With no card, encoding fails with ReaderException, not the InvalidOperationException
            // used for refusals.
            var error = Assert.Throws<ReaderException>(() => Helper().EncodingTimeCard());

            Assert.Equal(ReaderErrors.CardNotFound, error.Error);
        }

        [Fact]
        public void Encoding_WithKeyOfWrongLength_IsRefused()
        {
            PutCard();
            var helper = Helper();
            // Seven bytes, one more than Key.
            helper.AccessKey = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 };

            var refused = Assert.Throws<InvalidOperationException>(() => helper.EncodingTimeCard());

            Assert.Equal(Resources.ExMsg_InvalidAccessKey, refused.Message);
        }

        [Fact]
        public void ReadSettingsCard_WithCrcMismatch_IsRefused()
        {
            PutCard();
            var helper = Helper(WorkMode.Rent);
            Assert.Throws<SuccessOperationException>(() => helper.EncodingSettingsCard(uid => true));
            var block = ReadBlock(52);
            // Flipping byte 12 of block 52 makes its contents disagree with the stored CRC, so a
            // fresh helper refuses the read with ExMsg_CrcError.
            block[12] ^= 0xFF;
            WriteBlock(52, block);

            var refused = Assert.Throws<InvalidOperationException>(() => Helper().ReadSettingsCard());

            Assert.Equal(Resources.ExMsg_CrcError, refused.Message);
        }

        [Fact]
        public void DetectCard_WithShorterStoredAdminUid_DetectsByContent()
        {
            PutCard();
            Assert.Throws<SuccessOperationException>(() => Helper().EncodingBattaryCard());
            var helper = Helper();
            // A 4-byte AdminCardId1 against the card's 7-byte UID must not stop detection by
            // content.
            helper.AdminCardId1 = AdminUid;

            Assert.Equal(CardTypes.BattaryCard, helper.DetectCard().CardType);
        }

        [Fact]
        public void Encoding_OverAdminCardReadFromSettingsCard_IsRefused()
        {
            PutCard();
            var writer = Helper();
            // The settings card stores AdminUid as the first admin card, and the reader helper
            // below picks it up from the card.
            writer.AdminCardId1 = AdminUid;
            writer.AdminCardId2 = new byte[] { 8, 9, 10, 11, 12, 13, 14 };
            writer.ProgrammingCardId = new byte[] { 21, 22, 23, 24, 25, 26, 27 };
            Assert.Throws<SuccessOperationException>(() => writer.EncodingSettingsCard(uid => true));
            var reader = ActivatorUtilities.CreateInstance<CardWorkerHelper>(_provider);
            Assert.Throws<SuccessOperationException>(() => reader.ReadSettingsCard());
            // A new blank card whose UID is AdminUid replaces the settings card; byte 0 of the
            // image is now 4.
            PutCard(uid: AdminUid);

            // The reader helper now knows AdminUid as an admin card, so it refuses to encode over
            // that card.
            var refused = Assert.Throws<InvalidOperationException>(() => reader.EncodingTimeCard());

            Assert.Equal(Resources.ExMsg_FailedEncodingUidAsAdminCard, refused.Message);
        }

        [Fact]
        public void Encoding_OverAnotherCardType_IsRefused()
        {
            PutCard();
            Assert.Throws<SuccessOperationException>(() => Helper().EncodingBattaryCard());

            // A Rent time card may not overwrite the battery card encoded in FreeKey, and the
            // message names the card type found.
            var refused = Assert.Throws<InvalidOperationException>(() => Helper(WorkMode.Rent).EncodingTimeCard());

            Assert.Equal(Resources.ExMsg_FailedEncodingIsBattaryCard, refused.Message);
        }
    }
}
