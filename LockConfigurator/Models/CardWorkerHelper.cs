/*
 * Encodes and reads the blocks of MIFARE lock cards: settings, client, admin, time, battery and
 * history cards, plus classifying whatever card is on the reader. Bindable state such as the
 * access key, work mode, card IDs, lock range and times is shared by all operations.
 * ReadSettingsCard fills that state from a settings card, and the encoding and detection methods
 * then use it, so AccessKey and WorkingMode must be set before client or rent-mode cards are
 * handled. Writes pass through WriteRentBlock (CRC in bytes 14–15) or WriteFreeKeyBlock (CRC in
 * bytes 12–13) to JustWriteBlock, and reads pass through JustReadBlock. Finished operations throw
 * SuccessOperationException instead of returning, and refusals throw InvalidOperationException
 * with resource messages, so callers must catch both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Extensions.Logging;
using TorveRel;
using TorveRel.Cards;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Util;
using LockConfigurator.Properties;
using LockConfigurator.Common;

namespace LockConfigurator.Models
{
    public class CardWorkerHelper : Common.Notifier
    {
        /// <summary>
        /// Length of the access key. It fills bytes 0–5 of the first settings block, and
        /// JustWriteBlock rejects any key of another length before touching the card.
        /// </summary>
        private const int ACCESS_KEY_LEN = 6;

        private readonly ILogger<CardWorkerHelper> _logger;
        /// <summary>
        /// Set only in the constructor. Every operation asks it for a fresh card worker, so each
        /// call acts on whichever card is on the reader at that moment.
        /// </summary>
        private TorveRel.Cards.CardDetector CardDetector
        {
            get;
        }
        #region Members

        /// <summary>
        /// In free-key mode this value is written to byte 6 of the first settings block and is the
        /// target block for EncodingFreeKeyClientCard. It is cast to byte there, so only the low 8
        /// bits survive.
        /// </summary>
        private short _blockNumber = Definitions.LOCKER_BLOCK;
        public short BlockNumber
        {
            get => _blockNumber;
            set
            {
                _blockNumber = value;
                OnPropertyChanged(nameof(BlockNumber));
            }
        }

        private ushort _lockerNumber = 0;
        public ushort LockerNumber
        {
            get => _lockerNumber;
            set
            {
                _lockerNumber = value;
                OnPropertyChanged(nameof(LockerNumber));
            }
        }

        private ushort _safeNumber = 0;
        public ushort SafeNumber
        {
            get => _safeNumber;
            set 
            {
                _safeNumber = value;
                OnPropertyChanged("SafeNumber");
            }
        }

        /// <summary>
        /// Chooses the settings-card layout (rent mode stores a time and skips admin and
        /// programming IDs), the client-card encoder, and how UpdateCardData decodes a card.
        /// </summary>
        private WorkMode _workingMode = WorkMode.FreeKey;
        public WorkMode WorkingMode 
        { 
            get => _workingMode;
            set 
            { 
                _workingMode = value; 
                OnPropertyChanged("WorkingMode"); 
            } 
        }

        private LockState _lockerState = LockState.None;
        public LockState LockerState 
        {
            get => _lockerState;
            set
            {
                _lockerState = value;
                OnPropertyChanged("LockerState");
            }
        }

        private LockState _safeState = LockState.None;
        public LockState SafeState
        {
            get => _safeState;
            set
            {
                _safeState = value;
                OnPropertyChanged("SafeState");
            }
        }

        /// <summary>
        /// Written little-endian into bytes 10–13 of a rent-mode settings card and bytes 0–3 of a
        /// time card. ReadSettingsCard restores it from the card.
        /// </summary>
        private TimeContext _currentTime = new TimeContext();
        public TimeContext CurrentTime 
        { 
            get => _currentTime;
            set
            {
                _currentTime = value;
                OnPropertyChanged(nameof(CurrentTime));
            }
        }

        /// <summary>
        /// Together with EndValidationTime, stored in bytes 0–7 of rent client and admin cards:
        /// begin at 0–3, end at 4–7, both as 32-bit little-endian seconds.
        /// </summary>
        private TimeContext _beginValidationTime = new TimeContext();
        public TimeContext BeginValidationTime
        {
            get => _beginValidationTime;
            set
            {
                _beginValidationTime = value;
                OnPropertyChanged(nameof(BeginValidationTime));
            }
        }

        private TimeContext _endValidationTime = new TimeContext();
        public TimeContext EndValidationTime
        {
            get => _endValidationTime;
            set
            {
                _endValidationTime = value;
                OnPropertyChanged(nameof(EndValidationTime));
            }
        }

        /// <summary>
        /// Stored as a 16-bit little-endian value in bytes 0–1 of the third settings block, so only
        /// the low 16 bits are kept. For example, 300 becomes 0x2C, 0x01.
        /// </summary>
        private int _fromLockNumber = 0;
        public int FromLockNumber 
        { 
            get => _fromLockNumber; 
            set 
            { 
                _fromLockNumber = value; 
                OnPropertyChanged("FromLockNumber"); 
            } 
        }

        /// <summary>
        /// Stored like FromLockNumber, in bytes 2–3 of the third settings block.
        /// </summary>
        private int _toLockNumber = 0;
        public int ToLockNumber 
        { 
            get => _toLockNumber; 
            set 
            { 
                _toLockNumber = value; 
                OnPropertyChanged("ToLockNumber"); 
            } 
        }

        /// <summary>
        /// Must hold six bytes before any encoding. EncodingSettingsCard copies it with Array.Copy,
        /// which throws on null, and JustWriteBlock refuses other lengths. It also authenticates
        /// every non-settings rent block and the history blocks.
        /// </summary>
        private byte[] _accessKey  = null;
        public byte[] AccessKey 
        { 
            get => _accessKey; 
            set 
            { 
                _accessKey = value; 
                OnPropertyChanged("AccessKey"); 
            }
        }

        /// <summary>
        /// Written to bytes 7–13 of the third settings block outside rent mode, with zero padding
        /// to seven bytes. Detected UIDs are compared against its leading bytes.
        /// </summary>
        private byte[] _programmingCardId = null;
        public byte[] ProgrammingCardId
        {
            get => _programmingCardId;
            set
            {
                _programmingCardId = value;
                OnPropertyChanged(nameof(ProgrammingCardId));
            }
        }

        /// <summary>
        /// Occupies bytes 0–6 of the second settings block. AdminCardId2 follows at 7–13, and both
        /// are written only outside rent mode.
        /// </summary>
        private byte[] _adminCardId1 = null;
        public byte[] AdminCardId1 
        { 
            get => _adminCardId1; 
            set
            {
                _adminCardId1 = value;
                OnPropertyChanged(nameof(AdminCardId1));
            } 
        }

        private byte[] _adminCardId2 = null;
        public byte[] AdminCardId2 
        { 
            get => _adminCardId2;
            set
            {
                _adminCardId2 = value;
                OnPropertyChanged(nameof(AdminCardId2));
            }
        }

        /// <summary>
        /// UID of the last settings card read successfully. DetectCardByUid checks it first, so
        /// that card is recognised without reading its content.
        /// </summary>
        private byte[] _settingsCardUid = null;
        public byte[] SettingsCardUid
        {
            get => _settingsCardUid;
            set
            {
                _settingsCardUid = value;
                OnPropertyChanged(nameof(SettingsCardUid));
            }
        }

        /// <summary>
        /// Lock numbers for rent client cards, two bytes each in an 18-byte buffer. Two go in the
        /// first block and seven in the second, so at most nine fit. A tenth entry would index past
        /// the buffer and throw.
        /// </summary>
        private readonly ObservableCollection<ushort> _lockList = new ObservableCollection<ushort>();
        public ObservableCollection<ushort> LockList => _lockList;
        #endregion

        /// <summary>
        /// Only stores the dependencies; no card is accessed until an operation runs.
        /// </summary>
        public CardWorkerHelper(ILogger<CardWorkerHelper> logger, TorveRel.Cards.CardDetector cardDetector)
        {
            _logger = logger;
            CardDetector = cardDetector;
        }

        /// <summary>
        /// Pairs a target block with the six-byte key used to authenticate it. EncodingSettingsCard
        /// reuses one instance and changes only blockNum between writes.
        /// </summary>
        private struct WriteBlockParams
        {
            public byte blockNum;
            public byte[] accessKey;
        }

        /// <summary>
        /// The checks callback receives the card UID and can cancel by returning false; in that
        /// case nothing is written and no exception is thrown. A card whose client blocks no longer
        /// open with the default key is refused. Otherwise up to three blocks are written with
        /// SETTINGS_CARD_KEY, and the second is skipped in rent mode.
        /// </summary>
        public void EncodingSettingsCard(Func<byte[], bool> checks)
        {
            _logger.LogDebug("Start for encoding settings card");

            var worker = CardDetector.GetCardWorker();
            if (!checks(worker.Uid))
                return;

            #region First block
            // IsFreeKeyClientCard is true when either client block rejects the default key.
            // Refusing here keeps an already keyed client card from being turned into a settings
            // card.
            if (IsFreeKeyClientCard(worker))
                throw new InvalidOperationException(Resources.ExMsg_FailedEncodingIsClientCard);

            var param = new WriteBlockParams
            {
                blockNum = Definitions.SETTINGS_SECTOR_BLOCK_FST,
                accessKey = Definitions.SETTINGS_CARD_KEY
            };
            // First block layout: 0–5 access key, 6 free-key block number, 7–8 the constant id, 9
            // work mode, 10–13 current time in rent mode, and 14–15 the CRC added by
            // WriteRentBlock. Byte 8 is what ReadSettingsCard and IsSettingsCard compare with
            // CardTypes.SettingsCard.
            WriteRentBlock(worker, param, blk =>
            {
                int p = 0;

                Array.Copy(AccessKey, 0, blk, p, ACCESS_KEY_LEN);
                p += ACCESS_KEY_LEN; // access key
                // In rent mode byte 6 is skipped and keeps the zero of the freshly allocated
                // buffer.
                if (WorkMode.FreeKey == WorkingMode)
                    blk[p++] = (byte)BlockNumber;
                else
                    ++p; // reserved

                #region Constant id
                blk[p++] = 0;
                blk[p++] = 1;
                #endregion
                blk[p++] = (byte)WorkingMode; // work mode

                #region Rent mode 
                if (WorkMode.Rent == WorkingMode){
                    // Only the low 32 bits are stored, least significant byte first. For example,
                    // 0x12345678 is written as 78 56 34 12.
                    long v = CurrentTime.UtsSeconds;
                    blk[p++] = (byte)((v >> 0) & 0xFF);
                    blk[p++] = (byte)((v >> 8) & 0xFF);
                    blk[p++] = (byte)((v >> 16) & 0xFF);
                    blk[p++] = (byte)((v >> 24) & 0xFF);
                }
                #endregion                   
            });
            #endregion

            #region Second block
            // Each admin ID is zero-padded to seven bytes by AddCardUid. Both must be non-null,
            // because Array.Copy throws on null, and no longer than seven bytes, or the first ID
            // spills into the second's slot.
            if (WorkMode.Rent != WorkingMode)
            {
                param.blockNum = Definitions.SETTINGS_SECTOR_BLOCK_SND;
                WriteRentBlock(worker, param, blk =>
                {
                    AddCardUid(blk, 0, AdminCardId1);
                    AddCardUid(blk, 7, AdminCardId2);
                });
            }
            #endregion

            #region Third block
            // Bytes 4–6 stay zero as reserved, and ProgrammingCardId starts at byte 7, which is
            // the offset ReadSettingsCard reads from.
            param.blockNum = Definitions.SETTINGS_SECTOR_BLOCK_THD;
            WriteRentBlock(worker, param, blk =>
            {
                blk[0] = (byte)((FromLockNumber >> 0) & 0xFF);
                blk[1] = (byte)((FromLockNumber >> 8) & 0xFF);
                blk[2] = (byte)((ToLockNumber >> 0) & 0xFF);
                blk[3] = (byte)((ToLockNumber >> 8) & 0xFF);

                if (WorkMode.Rent != WorkingMode)
                    AddCardUid(blk, 7, ProgrammingCardId);
            });
            #endregion

            // Reaching this line means every write returned Ok; success is reported to the caller
            // as an exception.
            throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
        }

        /// <summary>
        /// A mode other than FreeKey or Rent does nothing and throws nothing.
        /// </summary>
        public void EncodingClientCardByMode()
        {
            if (WorkMode.FreeKey == WorkingMode)
                EncodingFreeKeyClientCard();
            else if (WorkMode.Rent == WorkingMode)
                EncodingRentClientCard();
        }

        /// <summary>
        /// Writes 16 zero bytes to block BlockNumber using AccessKey. JustWriteBlock adds no CRC,
        /// so bytes 12–13 stay zero. CanEncoding either returns true or throws, so the success
        /// exception always follows a write.
        /// </summary>
        public void EncodingFreeKeyClientCard()
        {
            var worker = CardDetector.GetCardWorker();

            if (CanEncoding(worker, CardTypes.ClientCard))
            {
                var param = new WriteBlockParams
                {
                    blockNum = (byte)BlockNumber,
                    accessKey = AccessKey
                };

                var data = new byte[16];
                JustWriteBlock(worker, param, data);

                throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
            }
        }

        /// <summary>
        /// Packs LockList little-endian into an 18-byte buffer. The first four bytes go to bytes
        /// 10–13 of the first block and the remaining fourteen to bytes 0–13 of the second. For
        /// example, {5, 300} gives 05 00 2C 01 followed by zeros.
        /// </summary>
        public void EncodingRentClientCard()
        {
            var worker = CardDetector.GetCardWorker();

            if (CanEncoding(worker, CardTypes.ClientCard))
            {
                int blkOffset = 0;
                // locks
                var lockNumberArr = new byte[18];
                int arrOffs = 0;
                foreach (var n in LockList)
                {
                    // Little Endian
                    lockNumberArr[arrOffs++] = (byte)((n >> 0) & 0xFF);
                    lockNumberArr[arrOffs++] = (byte)((n >> 8) & 0xFF);
                }

                int count = lockNumberArr.Length - arrOffs;
                if (0 < count)
                    while (arrOffs < lockNumberArr.Length)
                        lockNumberArr[arrOffs++] = 0;

                // The lambdas capture blkOffset and arrOffs, so the values they hold here matter.
                // After the first block arrOffs is 4, and the second block continues from
                // lockNumberArr[4]. blkOffset is reset again before the second write.
                blkOffset = 0;
                arrOffs = 0;
                var param = new WriteBlockParams
                {
                    blockNum = Definitions.SETTINGS_SECTOR_BLOCK_FST,
                    accessKey = AccessKey
                };
                // Layout: 0–3 begin time, 4–7 end time, 8 card type (0), 9 reserved, 10–13 the
                // first two lock numbers. OnRentModeClientCard decodes this same layout.
                WriteRentBlock(worker, param, block =>
                {
                    #region Valid time
                    long il = BeginValidationTime.UtsSeconds;
                    block[blkOffset++] = (byte)((il >> 0) & 0xFF);
                    block[blkOffset++] = (byte)((il >> 8) & 0xFF);
                    block[blkOffset++] = (byte)((il >> 16) & 0xFF);
                    block[blkOffset++] = (byte)((il >> 24) & 0xFF);

                    il = EndValidationTime.UtsSeconds;
                    block[blkOffset++] = (byte)((il >> 0) & 0xFF);
                    block[blkOffset++] = (byte)((il >> 8) & 0xFF);
                    block[blkOffset++] = (byte)((il >> 16) & 0xFF);
                    block[blkOffset++] = (byte)((il >> 24) & 0xFF);
                    #endregion

                    // card type
                    block[blkOffset++] = 0;
                    // reserved
                    blkOffset++;

                    #region Locks
                    for (int i = 0; i < 4; i++)
                        block[blkOffset++] = lockNumberArr[arrOffs++];
                    #endregion
                });

                blkOffset = 0;
                param.blockNum = Definitions.SETTINGS_SECTOR_BLOCK_SND;
                // Fills bytes 0–13 from lockNumberArr[4..17], which consumes the buffer exactly.
                // Bytes 14–15 then take the CRC.
                WriteRentBlock(worker, param, block =>
                {
                    while (blkOffset < 14) block[blkOffset++] = lockNumberArr[arrOffs++];
                });

                throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
            }
        }

        /// <summary>
        /// Admin cards exist only in rent mode; in any other mode the method returns silently
        /// without touching the card.
        /// </summary>
        public void EncodingAdminCard()
        {
            if (WorkMode.Rent != WorkingMode)
                return;

            var worker = CardDetector.GetCardWorker();

            if (CanEncoding(worker , CardTypes.AdminCard))
            {
                var param = new WriteBlockParams
                {
                    blockNum = Definitions.SETTINGS_SECTOR_BLOCK_FST,
                    accessKey = AccessKey
                };
                // Begin and end times go in bytes 0–7 as in a client card, and byte 8 carries
                // CardTypes.AdminCard. DetectByContent later reads that byte back as the card
                // type.
                WriteRentBlock(worker, param, block =>
                {
                    long il = BeginValidationTime.UtsSeconds;
                    block[0] = (byte)((il >> 0) & 0xFF);
                    block[1] = (byte)((il >> 8) & 0xFF);
                    block[2] = (byte)((il >> 16) & 0xFF);
                    block[3] = (byte)((il >> 24) & 0xFF);

                    il = EndValidationTime.UtsSeconds;
                    block[4] = (byte)((il >> 0) & 0xFF);
                    block[5] = (byte)((il >> 8) & 0xFF);
                    block[6] = (byte)((il >> 16) & 0xFF);
                    block[7] = (byte)((il >> 24) & 0xFF);

                    block[8] = (byte)CardTypes.AdminCard;
                });

                throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
            }
        }

        public void EncodingTimeCard()
        {
            var worker = CardDetector.GetCardWorker();

            if (CanEncoding(worker, CardTypes.TimeCard))
            {
                var param = new WriteBlockParams
                {
                    blockNum = Definitions.SETTINGS_SECTOR_BLOCK_FST,
                    accessKey = AccessKey
                };
                // Bytes 0–3 hold the current time and byte 8 the type; bytes 4–7 stay zero.
                // OnRentModeTimeCard reads only bytes 0–3.
                WriteRentBlock(worker, param, block =>
                {
                    long il = CurrentTime.UtsSeconds;
                    block[0] = (byte)((il >> 0) & 0xFF);
                    block[1] = (byte)((il >> 8) & 0xFF);
                    block[2] = (byte)((il >> 16) & 0xFF);
                    block[3] = (byte)((il >> 24) & 0xFF);

                    block[8] = (byte)CardTypes.TimeCard;
                });

                throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
            }
        }

        public void EncodingBattaryCard()
        {
            var worker = CardDetector.GetCardWorker();

            if (CanEncoding(worker, CardTypes.BattaryCard))
            {
                var param = new WriteBlockParams
                {
                    blockNum = Definitions.SETTINGS_SECTOR_BLOCK_FST,
                    accessKey = AccessKey
                };
                // Only the type byte is set. Everything else in bytes 0–13 stays zero before the
                // CRC is added.
                WriteRentBlock(worker, param, block =>
                {
                    block[8] = (byte)CardTypes.BattaryCard;
                });

                throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
            }
        }

        /// <summary>
        /// After marking the type, zeroes every data block from 128 through 245, skipping sector
        /// trailers so access keys are not overwritten. Requires a reader card type of MifareClassic_4K,
        /// which CanEncoding enforces.
        /// </summary>
        public void EncodingHistoryCard()
        {
            var worker = CardDetector.GetCardWorker();

            if (CanEncoding(worker, CardTypes.HistoryCard))
            {
                var param = new WriteBlockParams
                {
                    blockNum = Definitions.SETTINGS_SECTOR_BLOCK_FST,
                    accessKey = AccessKey
                };
                // Bytes 9 and 10 stay zero. ReadHistory reads them as the lock-action and
                // card-record counts, so a freshly encoded history card reports no records.
                WriteRentBlock(worker, param, block =>
                {
                    block[8] = (byte)CardTypes.HistoryCard;
                });

                // blkNum stays below 246, so the byte counter never wraps. These zero blocks are
                // written raw, without a CRC.
                for (byte blkNum = 128; blkNum < 246; blkNum++)
                {
                    if (MifareUtil.IsSectorTrailer(blkNum))
                        continue;

                    param = new WriteBlockParams
                    {
                        blockNum = blkNum,
                        accessKey = AccessKey
                    };
                    var data = new byte[16];
                    JustWriteBlock(worker, param, data);
                }
                throw new SuccessOperationException(Resources.ExMsg_CardSuccessWritten);
            }
        }

        /// <summary>
        /// Reads three blocks with SETTINGS_CARD_KEY and copies their fields into this object's
        /// properties. If a block cannot be read at all, ReadRentBlock calls neither callback, the
        /// properties from that block stay unchanged, and the method carries on.
        /// </summary>
        public void ReadSettingsCard(Action onResult = null)
        {
            var worker = CardDetector.GetCardWorker();
            ReadRentBlock(worker, Definitions.SETTINGS_SECTOR_BLOCK_FST, Definitions.SETTINGS_CARD_KEY, blockData =>
            {
                // A CRC-valid block that is not a settings card is refused before any property
                // changes.
                if ((byte)CardTypes.SettingsCard != blockData[8])
                    throw new InvalidOperationException(Resources.ExMsg_FailedEncodingIsSettingsCard);

                var blk = (Span<byte>)blockData;
                int p = 0;
                AccessKey = blk.Slice(p, ACCESS_KEY_LEN).ToArray();
                p += ACCESS_KEY_LEN; // key
                // WorkingMode is updated from byte 9 before the checks below, so the rest of this
                // read follows the card's mode, not the previous one.
                WorkingMode = (WorkMode)blockData[9];

                if (WorkMode.FreeKey == WorkingMode)
                    BlockNumber = blockData[6];

                // block number, constant id, work mode
                p += 4;

                if (WorkMode.Rent == WorkingMode)
                {
                    int timeV = blk[p + 0] | blk[p + 1] << 8 | blk[p + 2] << 16 | blk[p + 3] << 24;
                    p += 4; // current time
                    CurrentTime = new TimeContext(timeV);
                }
            }, () => throw new InvalidOperationException(Resources.ExMsg_CrcError));

            // In rent mode the second block is not read and the admin IDs are cleared, because
            // EncodingSettingsCard does not write them in that mode.
            if (WorkMode.Rent != WorkingMode)
            {
                ReadRentBlock(worker, Definitions.SETTINGS_SECTOR_BLOCK_SND, Definitions.SETTINGS_CARD_KEY, blockData =>
                {
                    var blk = (Span<byte>)blockData;
                    int p = 0;
                    AdminCardId1 = blk.Slice(p, 7).ToArray(); p += 7;
                    AdminCardId2 = blk.Slice(p, 7).ToArray(); p += 7;

                }, () => throw new InvalidOperationException(Resources.ExMsg_CardReadBreak));
            }
            else
            {
                AdminCardId1 = null;
                AdminCardId2 = null;
            }

            ReadRentBlock(worker, Definitions.SETTINGS_SECTOR_BLOCK_THD, Definitions.SETTINGS_CARD_KEY, blockData =>
            {
                var blk = (Span<byte>)blockData;
                int p = 0;

                // C# evaluates operands left to right, so the first p++ reads the low byte and the
                // second the high byte. After the two lines p is 4, and skipping three reserved
                // bytes puts it at 7.
                FromLockNumber = blk[p++] | blk[p++] << 8; // from lock number
                ToLockNumber = blk[p++] | blk[p++] << 8; // to lock number

                // reserved
                p += 3;

                if (WorkMode.Rent != WorkingMode)
                    ProgrammingCardId = blk.Slice(p, 7).ToArray();// programming card id
                else
                    ProgrammingCardId = null;

            }, () => throw new InvalidOperationException(Resources.ExMsg_CardReadBreak));

            // Set only after all reads passed, so DetectCardByUid recognises this card from now
            // on. onResult runs before the success exception is thrown.
            SettingsCardUid = worker.Uid;
            onResult?.Invoke();

            throw new SuccessOperationException(Resources.ExMsg_CardSuccessRead);
        }

        /// <summary>
        /// Maps the reader state to a card status: CardNotFound means no card; any other error means a
        /// bad card.
        /// </summary>
        public CardStatus GetCardStatus(byte blk, in byte[] key)
        {
            ReaderErrors ex = CardDetector.GetCardWorker(out CardWorker cw);
            // With a worker in hand, status comes from a real authentication attempt in the
            // private overload.
            if (ex == ReaderErrors.None)
                return GetCardStatus(cw, blk, key);

            if (ReaderErrors.CardNotFound == ex)
                return CardStatus.CardNotFound;

            return CardStatus.BadCard;
        }

        /// <summary>
        /// Task.Yield returns control to the caller before polling starts. Detection is then
        /// retried every 10 ms until a UID appears or cancellation is requested. The delay is not
        /// given the token, so a cancellation is noticed at the next loop check.
        /// </summary>
        public async Task<string> CaptureCardAsync(CancellationToken cancellationToken)
        {
            await Task.Yield();

            byte[] uid = null;
            while (uid == null && !cancellationToken.IsCancellationRequested)
            {
                uid = CardDetector.Detect()?.Uid;
                await Task.Delay(TimeSpan.FromMilliseconds(10));
            }
            
            return Converters.ByteArrayToString(uid);
        }

        /// <summary>
        /// Any exception from detection is swallowed, so null means either no card or a failed
        /// detection.
        /// </summary>
        public byte[] GetCardUid()
        {
            byte[] uid = null;

            try
            {
                uid = CardDetector.Detect()?.Uid;
            }
            catch (Exception) {}

            return uid;
        }

        /// <summary>
        /// Clears a free-key binding: writes an empty block (with its CRC) and puts the factory
        /// key back into the block's sector. Success is signalled by SuccessOperationException.
        /// </summary>
        public void ResetFreeKeyBlock(byte blk, byte[] accessKey)
        {
            var worker = CardDetector.GetCardWorker();
            var param = new WriteBlockParams
            {
                blockNum = blk,
                accessKey = accessKey
            };
            // The zero block gets its CRC in bytes 12–13 and is written while the sector still
            // answers to accessKey. ResetClientSector then changes the keys of that sector.
            WriteFreeKeyBlock(worker, param, new byte[16]);
            ResetClientSector(worker, blk, accessKey);

            throw new SuccessOperationException(Resources.ExMsg_CardSuccessReset);
        }

        /// <summary>
        /// Reads a history card: the counters from the first settings block, the lock records one
        /// a block from block 128 on, then the packed card records right after them.
        /// </summary>
        public ELock7019History ReadHistory(byte[] accessKey)
        {
            var worker = CardDetector.GetCardWorker();
            byte[] settings = null;
            // A CRC mismatch throws through the error callback. A block that cannot be read at all
            // leaves settings null, which the next check turns into an exception.
            ReadRentBlock(worker, Definitions.SETTINGS_SECTOR_BLOCK_FST, accessKey, blk => settings = blk,
                () => throw new InvalidOperationException(Resources.ExMsg_CrcError));
            if (null == settings)
                throw new InvalidOperationException(Resources.ExMsg_FailedReadBlock);
            if ((byte)CardTypes.HistoryCard != settings[8])
                throw new InvalidOperationException(Resources.ExMsg_UnableCardType);

            // Both counts are single bytes, so each ranges from 0 to 255.
            var history = new ELock7019History
            {
                LockActionCount = settings[9],
                CardApplyCount = settings[10]
            };

            int blockNum = 128;
            // One lock record per block, stepping over a sector trailer when blockNum lands on
            // one. An unreadable record block aborts the whole read.
            for (int i = 0; i < history.LockActionCount; i++, blockNum++)
            {
                if (MifareUtil.IsSectorTrailer((uint)blockNum))
                    blockNum++;
                var record = ReadLockBlock(worker, blockNum, accessKey)
                    ?? throw new InvalidOperationException(Resources.ExMsg_FailedReadBlock);
                history.AddLockHistory(record);
            }

            // Card records start right after the last lock block. ReadCardHistoryBlocks returns
            // null for a zero count, so CardHistory can be null.
            if (MifareUtil.IsSectorTrailer((uint)blockNum))
                blockNum++;
            history.CardHistory = ReadCardHistoryBlocks(worker, blockNum, history.CardApplyCount, accessKey);

            return history;
        }

        /// <summary>
        /// Tries three stages in order: a reader error gives None, a UID that matches a known card
        /// gives its type without data, and otherwise the type comes from the content and
        /// UpdateCardData decodes its data.
        /// </summary>
        public CardInfo DetectCard()
        {
            ReaderErrors status = CardDetector.GetCardWorker(out CardWorker cw);
            if (status != ReaderErrors.None)
                return new CardInfo(CardTypes.None, null);

            CardTypes card = DetectCardByUid(cw);
            if (CardTypes.None != card)
                return new CardInfo(card, null);

            #region Detect by content
            card = DetectByContent(cw);
            if (CardTypes.None == card)
                return new CardInfo(CardTypes.None, null);
            #endregion           

            var d = UpdateCardData(cw, card);
            return new CardInfo(card, d);
        }

        /// <summary>
        /// Settings wins over programming, which wins over admin.
        /// </summary>
        private CardTypes DetectCardByUid(in CardWorker cw)
        {
            byte[] uid = cw.Uid;
            var card = CardTypes.None;

            if(IsSameUid(uid, SettingsCardUid))
                card = CardTypes.SettingsCard;
            else if (IsSameUid(uid, ProgrammingCardId))
                card = CardTypes.ProgramCard;
            else if (IsSameUid(uid, AdminCardId1))
                card = CardTypes.AdminCard;
            else if(IsSameUid(uid, AdminCardId2))
                card = CardTypes.AdminCard;

            return card;
        }

        /// <summary>
        /// Comparison uses the detected UID's length, so a stored ID is matched on its leading
        /// bytes only (a 4-byte UID read back from a settings card is padded with zeros to 7). A
        /// stored ID shorter than the UID cannot be that card.
        /// </summary>
        private static bool IsSameUid(byte[] uid, byte[] storedId)
        {
            return null != storedId && storedId.Length >= uid.Length && ArrayExtend.Cmp(uid, storedId, uid.Length);
        }

        /// <summary>
        /// Checks run in order. The settings key on the first settings block decides settings or
        /// None outright. Then both client blocks are tried with the default key, and a rejection
        /// on either means a keyed client card. Last, AccessKey on the first settings block yields
        /// byte 8 as the card type.
        /// </summary>
        private CardTypes DetectByContent(in CardWorker cw)
        {
            CardStatus status = GetCardStatus(cw, Definitions.SETTINGS_SECTOR_BLOCK_FST, Definitions.SETTINGS_CARD_KEY);
            if (CardStatus.GoodCard == status)
                return IsSettingsCard(cw) ? CardTypes.SettingsCard : CardTypes.None;

            // The second client block is tried only if the first authenticated. A CardNotFound
            // result is not BadCard, so it falls through to the AccessKey check.
            status = GetCardStatus(cw, Definitions.CLIENT_SECTOR_BLOCK, Constants.MifareDefaultKey);
            if (CardStatus.GoodCard == status)
                status = GetCardStatus(cw, Definitions.CLIENT_SECTOR_BLOCK_GEN, Constants.MifareDefaultKey);
            if (CardStatus.BadCard == status)
                return CardTypes.ClientCard;

            // A null AccessKey makes GetCardStatus return BadCard, and a CRC failure makes the
            // read return null; both end in None.
            if (CardStatus.GoodCard == GetCardStatus(cw, Definitions.SETTINGS_SECTOR_BLOCK_FST, AccessKey))
            {
                byte[] blockData = ReadRentBlock(cw, Definitions.SETTINGS_SECTOR_BLOCK_FST, AccessKey);
                return null == blockData ? CardTypes.None : (CardTypes)blockData[8];
            }
            return CardTypes.None;
        }
           
        /// <summary>
        /// Free-key mode only decodes client cards. Rent mode decodes client, time and admin cards
        /// from the AccessKey blocks. Anything else, or an unreadable first block (or a client
        /// card's unreadable second block), yields null.
        /// </summary>
        private IClientData UpdateCardData(in CardWorker cw, CardTypes card)
        {
            if (WorkMode.FreeKey == WorkingMode)
            {
                if(CardTypes.ClientCard == card)
                    return OnFreeKeyClientCard(cw);
            }
            else if (WorkMode.Rent == WorkingMode)
            {
                byte[] blk = null;
                // Exceptions from this read are swallowed, and an unreadable or CRC-failing block
                // gives null data.
                try{ blk = ReadRentBlock(cw, Definitions.SETTINGS_SECTOR_BLOCK_FST, AccessKey); }
                catch{}      

                if (null == blk)
                    return null;

                if (CardTypes.ClientCard == card)
                {
                    // Unlike the first read, this second read is not wrapped in try, and a null
                    // second block drops the data entirely.
                    byte[][] block = { blk, ReadRentBlock(cw, Definitions.SETTINGS_SECTOR_BLOCK_SND, AccessKey) };
                    return null == block[1] ? null : OnRentModeClientCard(block);
                }                   
                if (CardTypes.TimeCard == card)
                    return OnRentModeTimeCard(new byte[][] { blk });
                if (CardTypes.AdminCard == card)
                    return OnRentModeAdminCard(new byte[][] { blk });
            }

            return null;
        }

        /// <summary>
        /// The locker comes from CLIENT_SECTOR_BLOCK_GEN and the safe from CLIENT_SECTOR_BLOCK.
        /// Each read is isolated, so a failure in one leaves only that half at 0/None. An
        /// unreadable block or a CRC mismatch never calls the setters, which has the same effect.
        /// </summary>
        private ClientFreeKeyData OnFreeKeyClientCard(in CardWorker worker)
        {
            ushort lockerNumber = 0;
            ushort safeNumber = 0;
            LockState lockerState = LockState.None;
            LockState safeState = LockState.None;

            try
            {
                ReadClientBlock(worker, Definitions.CLIENT_SECTOR_BLOCK_GEN, n => lockerNumber = n, s => lockerState = s);
            }
            catch
            {
                lockerNumber = 0;
                lockerState = LockState.None;
            }

            try
            {
                ReadClientBlock(worker, Definitions.CLIENT_SECTOR_BLOCK, n => safeNumber = n, s => safeState = s);
            }
            catch
            {
                safeNumber = 0;
                safeState = LockState.None;
            }
            return new ClientFreeKeyData(lockerNumber, lockerState, safeNumber, safeState);

            // The constants in bytes 8–10 are only logged on mismatch; decoding continues anyway.
            // The number is little-endian in bytes 4–5.
            void ReadClientBlock(in CardWorker cw, int blockNum, Action<ushort> setNumber, Action<LockState> setState)
            {
                ReadFreeKeyBlock(cw, blockNum, AccessKey, blk =>
                {
                    var blkSpan = (Span<byte>)blk;

                    if (!Definitions.POCKET_CONSTANTS.SequenceEqual(blkSpan.Slice(8, 3).ToArray()))
                        _logger.LogDebug("Failed to read card in freekey mode: unexpected constants in block {0}", blockNum);

                    setNumber((ushort)(blk[4] | blk[5] << 8));

                    // Clears bits 3–5 of byte 11 before matching. For example, 0x29 gives 1, which
                    // is Open; 0x38 gives 0, which is Close; and 0x40 or 0x02 gives None.
                    const int StateMask = ~0x38;
                    switch (blk[11] & StateMask)
                    {
                        case 0:
                            setState(LockState.Close);
                            break;

                        case 1:
                            setState(LockState.Open);
                            break;

                        default:
                            setState(LockState.None);
                            break;
                    }

                }, null);
            }
        }

        /// <summary>
        /// Reads locks from bytes 10–13 of the first block and bytes 0–13 of the second, the layout
        /// EncodingRentClientCard writes. Zero entries are skipped, so lock number 0 cannot appear
        /// and padding is dropped. For example, first-block bytes 10–13 of 05 00 00 00 give [5].
        /// </summary>
        private ClientRentData OnRentModeClientCard(params byte[][] blk)
        {
            TimeContext beg = new TimeContext(blk[0][0] | blk[0][1] << 8 | blk[0][2] << 16 | blk[0][3] << 24);           
            TimeContext end = new TimeContext(blk[0][4] | blk[0][5] << 8 | blk[0][6] << 16 | blk[0][7] << 24);
            
            var locks = new List<ushort>();
            for (int x = 0; x < 2; x++)
            {
                int pos = 0 == x ? 10 : 0;
                for (; pos < 14; pos += 2)
                {
                    ushort lock_no = (ushort)(blk[x][pos] | blk[x][pos + 1] << 8);
                    if (lock_no != 0)
                        locks.Add(lock_no);
                }
            }

            return new ClientRentData(locks, beg, end);
        }

        /// <summary>
        /// Uses the same begin and end layout in bytes 0–7 that EncodingAdminCard writes.
        /// </summary>
        private AdminRentData OnRentModeAdminCard(params byte[][] blk)
        {
            TimeContext beg = new TimeContext(blk[0][0] | blk[0][1] << 8 | blk[0][2] << 16 | blk[0][3] << 24);            
            TimeContext end = new TimeContext(blk[0][4] | blk[0][5] << 8 | blk[0][6] << 16 | blk[0][7] << 24);
            return new AdminRentData(beg, end);
        }

        /// <summary>
        /// Only bytes 0–3 are used; they hold the current time written by EncodingTimeCard.
        /// </summary>
        private TimeRentData OnRentModeTimeCard(params byte[][] blk)
        { 
            TimeContext t = new TimeContext(blk[0][0] | blk[0][1] << 8 | blk[0][2] << 16 | blk[0][3] << 24);
            return new TimeRentData(t);
        }

        /// <summary>
        /// The CRC is stored big-endian in bytes 12–13 over bytes 0–11. A stored value one higher
        /// in its high byte is also accepted: for a computed 0x12AB, both 0x12AB and 0x13AB pass.
        /// An unreadable block returns without calling either callback.
        /// </summary>
        private void ReadFreeKeyBlock(in CardWorker cw, int blockNum, in byte[] accessKey, Action<byte[]> onData, Action onError)
        {
            var blk = JustReadBlock(cw, blockNum, accessKey);
            if (null == blk)
                return;

            int crcV = (blk[12] << 8) | blk[13];
            ushort crcC = Util.Crc16.GetCrcMbus(blk, 12);
            if (crcV != crcC && crcV != crcC + 0x100)
            {
                _logger.LogDebug("Failed to read card in freekey mode: the crc of {blockNum} block is wrong", blockNum);
                onError?.Invoke();
            }
            else
                onData?.Invoke(blk);
        }

        /// <summary>
        /// A null key gives BadCard without touching the card. Otherwise TryAuth true gives
        /// GoodCard, false gives BadCard, and no result gives CardNotFound.
        /// </summary>
        private CardStatus GetCardStatus(CardWorker cw, byte blk, in byte[] key)
        {
            if (null == key)
                return CardStatus.BadCard;

            var status = cw.TryAuth(new MifareMeta { MifareGeneralBlock = blk, key = key, data = null });
            if (status.HasValue)
                return status.Value ? CardStatus.GoodCard : CardStatus.BadCard;

            return CardStatus.CardNotFound;
        }

        private bool IsSettingsCard(in CardWorker cw)
        {
            byte[] blockData = ReadRentBlock(cw, Definitions.SETTINGS_SECTOR_BLOCK_FST, Definitions.SETTINGS_CARD_KEY);
            // Requires a CRC-valid first block opened with the settings key whose byte 8 is the
            // settings type.
            return blockData != null && blockData.Length != 0 && (byte)CardTypes.SettingsCard == blockData[8]; 
        }

        /// <summary>
        /// Returns true when the default key fails on either client block. If the first attempt has
        /// no result it counts as a failure, but a missing result on the second keeps checks true
        /// and so counts as a success.
        /// </summary>
        private bool IsFreeKeyClientCard(in CardWorker cw)
        {
            bool checks = cw.TryAuth(new MifareMeta
            {
                MifareGeneralBlock = Definitions.CLIENT_SECTOR_BLOCK,
                key = Definitions.DEFAULT_CARD_KEY,
                data = null
            }).GetValueOrDefault(false);

            if (checks)
            {
                checks = cw.TryAuth(new MifareMeta
                {
                    MifareGeneralBlock = Definitions.CLIENT_SECTOR_BLOCK_GEN,
                    key = Definitions.DEFAULT_CARD_KEY,
                    data = null
                }).GetValueOrDefault(checks);
            }

            return !checks;               
        }

        #region Read/Write
        /// <summary>
        /// Returns null for a null key, an unreadable block or a CRC mismatch; callers cannot tell
        /// these cases apart.
        /// </summary>
        public byte[] ReadRentBlock(in CardWorker cw, int blockNum, in byte[] authKey)
        {
            byte[] res = null;
            ReadRentBlock(cw, blockNum, authKey, blk => res = blk, null);
            return res;
        }

        private void ReadRentBlock(in CardWorker cw, int blockNum, in byte[] authKey, Action<byte[]> onData, Action onError)
        {
            if (null == authKey)
                return;

            var blk = JustReadBlock(cw, blockNum, authKey);
            if (null == blk)
                return;

            // The CRC is big-endian in bytes 14–15 and covers bytes 0–13, matching WriteRentBlock.
            // A null key returns before any card access, with no callback.
            int crcV = (blk[14] << 8) | blk[15];
            if (crcV != Crc16.GetCrcMbus(blk, 14))
            {
                _logger.LogDebug("Failed to read card rental block: the crc of {blockNum} block is wrong", blockNum);
                onError?.Invoke();
            }
            else
                onData?.Invoke(blk);
        }

        /// <summary>
        /// The action fills bytes 0–13 of a zeroed buffer. Anything it puts in 14–15 is overwritten
        /// by the CRC, stored high byte first, so a CRC of 0xBEEF gives data[14]=0xBE and
        /// data[15]=0xEF.
        /// </summary>
        private void WriteRentBlock(in CardWorker cw, in WriteBlockParams param, Action<byte[]> action)
        {
            var data = new byte[16];
            action(data);
            ushort crc = Crc16.GetCrcMbus(data, 14);
            data[14] = (byte)((crc >> 8) & 0xFF);
            data[15] = (byte)((crc >> 0) & 0xFF);

            JustWriteBlock(cw, param, data);
        }

        /// <summary>
        /// The CRC is written into the caller's array at bytes 12–13, because in does not copy an
        /// array. The block must be at least 16 bytes long.
        /// </summary>
        private void WriteFreeKeyBlock(in CardWorker cw, in WriteBlockParams param, in byte[] blockData)
        {
            if (blockData.Length < 16)
                throw new ArgumentOutOfRangeException(nameof(blockData));

            ushort crc = Crc16.GetCrcMbus(blockData, 12);
            blockData[12] = (byte)((crc >> 8) & 0xFF);
            blockData[13] = (byte)((crc >> 0) & 0xFF);

            JustWriteBlock(cw, param, blockData);
        }

        /// <summary>
        /// Reads one block with the given key; null when the reader status is not Ok.
        /// </summary>
        private byte[] JustReadBlock(in CardWorker cw, int blockNum, in byte[] accessKey)
        {
            // Held as object because ReadData takes it by ref; the block comes back in the data
            // field of the returned meta.
            object meta = new MifareMeta
            {
                MifareGeneralBlock = (byte)blockNum,
                key = accessKey,
                data = null
            };

            var ex = cw.ReadData(ref meta);
            return TorveRel.Native.Status.Ok == ex ? ((MifareMeta)meta).data : null;
        }

        private void JustWriteBlock(in CardWorker cw, in WriteBlockParams param, in byte[] blockData)
        {
            // A key of any length other than six is refused before the card is touched. This also
            // covers a null AccessKey in every encoder.
            if (null == param.accessKey || param.accessKey.Length == 0 || ACCESS_KEY_LEN != param.accessKey.Length)
                throw new InvalidOperationException(Resources.ExMsg_InvalidAccessKey);

            var ex = cw.WriteData(new MifareMeta
            {
                MifareGeneralBlock = param.blockNum,
                key = param.accessKey,
                data = blockData
            });

            // Any reader status other than Ok is reported as a generic write failure.
            if (TorveRel.Native.Status.Ok != ex)
                throw new InvalidOperationException(Resources.ExMsg_FailedWriteBlock);
        }
        #endregion

        /// <summary>
        /// Copies the UID at from and zero-pads it to seven bytes. For example, a 4-byte UID at 7
        /// fills bytes 7–10 and zeroes 11–13. It returns 7 whatever the UID length, and a null UID
        /// throws in Array.Copy.
        /// </summary>
        private int AddCardUid(byte[] block, int from, byte[] uid)
        {
            Array.Copy(uid, 0, block, from, uid.Length);
            from += uid.Length;
            int rem = 7 - uid.Length;
            if (0 < rem)
            {
                for (int off = from; off < from + rem; off++)
                    block[off] = 0;
            }
            return 7;
        }

        /// <summary>
        /// Passes only the block and key; which keys are written is decided inside
        /// CardWorker.ResetKeys.
        /// </summary>
        private void ResetClientSector(in CardWorker cw, int blockNum, in byte[] accessKey)
        {
            var meta = new MifareMeta
            {
                MifareGeneralBlock = (byte)blockNum,
                key = accessKey,
                data = null
            };
            cw.ResetKeys(meta);
        }

        /// <summary>
        /// Never returns false; any violation throws. A UID matching an admin ID is refused unless
        /// an admin card is being encoded, and a programming UID is always refused. Any
        /// content-detected type other than None must equal the target. History cards also need a
        /// 4K card.
        /// </summary>
        private bool CanEncoding(in CardWorker cw, CardTypes cardType)
        {
            var uid = cw.Uid;

            if (CardTypes.AdminCard != cardType && IsAdminCard(uid))
                throw new InvalidOperationException(Resources.ExMsg_FailedEncodingUidAsAdminCard);
            if (IsProgrammingCard(uid))
                throw new InvalidOperationException(Resources.ExMsg_FailedEncodingUidAsProgrammCard);

            var card = DetectByContent(cw);
            // For example, encoding a time card over a card whose content reads as ClientCard
            // throws the client-card message. A type with no message gets String.Empty.
            if (cardType != card && CardTypes.None != card)
                throw new InvalidOperationException(GetErrorByCardType(card));

            if (CardTypes.HistoryCard == cardType && TorveRel.Cards.CardTypes.MifareClassic_4K != cw.CardType)
                throw new InvalidOperationException(Resources.ExMsg_FailedEncodingInvalidCardType);

            return true;
        }

        private bool IsAdminCard(byte[] uid)
        {
            // Matches on the leading bytes through IsSameUid, so a null ID slot never matches.
            return IsSameUid(uid, AdminCardId1) || IsSameUid(uid, AdminCardId2);
        }

        private bool IsProgrammingCard(byte[] uid)
        {
            return IsSameUid(uid, ProgrammingCardId);
        }

        /// <summary>
        /// No CRC is checked here. Layout: byte 0 state, bytes 1–4 time little-endian, bytes 8–15
        /// an eight-byte UID; bytes 5–7 are not read.
        /// </summary>
        private LockHistory? ReadLockBlock(in CardWorker cw, int blockNum, in byte[] accessKey)
        {
            var data = JustReadBlock(cw, blockNum, accessKey);
            if (null == data)
                return null;

            var span = (Span<byte>)data;
            byte state = span[0];
            long tm = span[1] | span[2] << 8 | span[3] << 16 | span[4] << 24;
            var uid = span.Slice(8, 8).ToArray();
            return new LockHistory((LockHistory.States)state, tm, uid);
        }

        /// <summary>
        /// Records are 20 bytes packed across 16-byte blocks. For example, three records take 60
        /// bytes, which is four blocks, with only 12 bytes copied from the last. An unreadable
        /// block stops the read and leaves the rest of the buffer zero.
        /// </summary>
        private List<CardHistoryBase> ReadCardHistoryBlocks(in CardWorker cw, int fromBlock, int recordCount, in byte[] accessKey)
        {
            if (0 == recordCount)
                return null;

            int totalSize = recordCount * 20;
            var data = new byte[totalSize];
            for (int pos = 0; pos < data.Length; pos += 16)
            {
                var blk = JustReadBlock(cw, fromBlock++, accessKey);
                if (null == blk)
                    break;

                #region Для чтения записей больше чем 2 сектора, пропускаем сектор трейлор
                // fromBlock has already been incremented, so this tests the next block to read and
                // skips it before it is read.
                if (MifareUtil.IsSectorTrailer((uint)fromBlock))
                    fromBlock++;
                #endregion

                int cpcount = Math.Min(16, data.Length - pos);
                Array.Copy(blk, 0, data, pos, cpcount);
            }

            var list = new List<CardHistoryBase>();
            var current = new byte[20];
            // Parsing stops at the first record of an unknown type, dropping every record after
            // it.
            for (int pos = 0; recordCount > 0; recordCount--, pos += 20)
            {
                Array.Copy(data, pos, current, 0, 20);
                CardHistoryBase item = ParseCardHistoryBlocks(current);
                if (null == item)
                    break;

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Every record has the type in byte 0, a timestamp little-endian in bytes 1–4, and, for
        /// all known types, the card UID in bytes 13–19. Bytes 5–12 depend on the type.
        /// </summary>
        private CardHistoryBase ParseCardHistoryBlocks(in ReadOnlySpan<byte> record)
        {
            var type = (CardHistoryBase.HistCardTypes)record[0];
            uint tmstamp = (uint)(record[1] | record[2] << 8 | record[3] << 16 | record[4] << 24);

            switch(type)
            {
                case CardHistoryBase.HistCardTypes.SettingsCard:
                {
                    int beforeTimeUtsSecs = record[5] | record[6] << 8 | record[7] << 16 | record[8] << 24;
                    ushort lockNumber = (ushort)(record[9] | record[10] << 8);
                    byte blockNumber = record[11];
                    WorkMode mode = (WorkMode)record[12];
                    byte[] cardUid = record.Slice(13, 7).ToArray();
                    return new SettingsCardHistory(type, tmstamp, cardUid, beforeTimeUtsSecs, lockNumber, blockNumber, mode);
                }

                case CardHistoryBase.HistCardTypes.TimeCard:
                {
                    int beforeTimeUtsSecs = record[5] | record[6] << 8 | record[7] << 16 | record[8] << 24;
                    byte[] cardUid = record.Slice(13, 7).ToArray();
                    return new TimeCardHistory(type, tmstamp, cardUid, beforeTimeUtsSecs);
                }

                case CardHistoryBase.HistCardTypes.ProgrammCard:
                {
                    byte[] cardUid = record.Slice(13, 7).ToArray();
                    byte[] changedCardUid = record.Slice(5, 7).ToArray();
                    ProgrammCardHistory.UidOperations op = (ProgrammCardHistory.UidOperations)record[12];
                    return new ProgrammCardHistory(type, tmstamp, cardUid, changedCardUid, op);
                }

                case CardHistoryBase.HistCardTypes.BattaryCard:
                {
                    // A raw 16-bit value in bytes 5–6 is scaled and truncated to ushort. For
                    // example, raw 512 gives 512/1024 × 3.3 × 2 = 3.3, stored as 3.
                    ushort voltage = (ushort)(((record[5] | record[6] << 8) / 1024.0) * 3.3 * 2);
                    byte[] cardUid = record.Slice(13, 7).ToArray();
                    ushort lockActionCount = (ushort)(record[7] | record[8] << 8);
                    return new BattaryCardHistory(type, tmstamp, cardUid, voltage, lockActionCount);
                }

                default:
                    _logger.LogWarning("Failed card type", MethodBase.GetCurrentMethod().Name, type);
                    return null;
            }
        }

        /// <summary>
        /// Gives the refusal message CanEncoding uses when the content-detected type differs from
        /// the one being encoded.
        /// </summary>
        private static string GetErrorByCardType(CardTypes card)
        {
            switch(card)
            {
                case CardTypes.AdminCard:
                    return Resources.ExMsg_FailedEncodingIsAdminCard;
                case CardTypes.BattaryCard:
                    return Resources.ExMsg_FailedEncodingIsBattaryCard;
                case CardTypes.ClientCard:
                    return Resources.ExMsg_FailedEncodingIsClientCard;
                case CardTypes.HistoryCard:
                    return Resources.ExMsg_FailedEncodingIsHistoryCard;
                case CardTypes.SettingsCard:
                    return Resources.ExMsg_FailedEncodingIsSettingsCard;
                case CardTypes.TimeCard:
                    return Resources.ExMsg_FailedEncodingIsTimeCard;
                default:
                    return String.Empty;
            }
        }
    }
}
