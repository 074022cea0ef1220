/*
 * Writes and reads blocks of a MIFARE Plus card, moving it through its security levels on a write.
 * A write probes the level with a personalisation command and personalises an SL0 card with the
 * caller's data and keys. It then switches an SL1 card to SL3 with an AES login and writes in SL3,
 * so one call can take a blank card all the way to a written block. Reads and SL3 writes log in
 * with AES keys chosen by MifarePlusKeyNumber and apply the same trailer access conditions as the
 * Classic worker. Key reset does nothing, and the login probe reports itself unsupported.
 */
using Util;
using TorveRel.Native;
using TorveRel.Properties;
using Microsoft.Extensions.Logging;
using System;


namespace TorveRel.Cards
{
    internal class MifarePlusWorker : CardWorker
    {

        public MifarePlusWorker(ILogger<MifareClassicWorker> logger,
            Reader reader,
            DetectedCard card)
            : base(logger, reader, card)
        { }
        /// <summary>
        /// Security levels the probe distinguishes; Undefined is the starting value in
        /// DetectMifarePlusState.
        /// </summary>
        enum MifarePlusStates
        {
            Undefined,
            Sl0,
            Sl1,
            Sl3
        }
#pragma warning disable IDE0060 // Remove unused parameter

        protected override Status WriteDataInternal(object param)
        {
            MifareMeta mifareMeta;
            if (param is MifareMeta)
                mifareMeta = (MifareMeta)param;
            else
            {
                _logger.LogWarning("mifare plus: write data failed: The metadata type is not valid");
                throw new ArgumentException(Resources.ExceptionMessage_InvalidCardMetadataType);
            }

            var status = Status.Ok;
            // Each stage below runs only if the previous one returned Ok. On success it advances
            // state, so the next stage runs within the same call.
            var state = DetectMifarePlusState();

            if (MifarePlusStates.Sl0 == state)
            {
                _logger.LogDebug("mifare plus: write data: SL0 state detected");
                status = HandleSl0(mifareMeta);
                if (status == Status.Ok)
                {
                    // Chip automatically transitions to SL1 mode after perso operations (on the next activation).
                    state = MifarePlusStates.Sl1;
                }
            }

            if (status == Status.Ok && MifarePlusStates.Sl1 == state)
            {
                _logger.LogDebug("mifare plus: write data: SL1 state detected");
                status = HandleSl1(mifareMeta);
                if (status == Status.Ok)
                {
                    // SL3 state has transitioned to Sl3
                    state = MifarePlusStates.Sl3;
                }
            }

            if (status == Status.Ok && MifarePlusStates.Sl3 == state)
            {
                _logger.LogDebug("mifare plus: write data: SL3 state detected");
                // WriteSl3 takes the struct by ref so that the read-back bytes land in this
                // method's mifareMeta.
                status = WriteSl3( ref mifareMeta);
            }

            if (status == Status.Ok && state == MifarePlusStates.Undefined)
            {
                _logger.LogWarning("mifare plus: write data failed: The state of mifare plus is UNDEFINED");
                throw new ReaderException(ReaderErrors.ChipError);
            }

            // HandleSl0 and HandleSl1 either return Ok or throw, so a non-Ok status here can only
            // come from WriteSl3's block write or read-back.
            _logger.LogDebug(status == Status.Ok ? "mifare plus: write data success" :
                "mifare plus: write data failed: Failed to write data to the card");

            return status;
        }

        /// <summary>
        /// Mirrors the Classic read with AES logins. It logs in with key A on the block's key
        /// number, then with key B when the block's condition is 3 or 5, and boxes the changed
        /// struct back into param.
        /// </summary>
        protected override Status ReadDataInternal(ref object param)
        {
            MifareMeta mifareMeta;
            if (param is MifareMeta)
                mifareMeta = (MifareMeta)param;
            else
            {
                _logger.LogWarning("mifare plus: read data failed: The metadata type is not valid");
                throw new ArgumentException(Resources.ExceptionMessage_InvalidCardMetadataType);
            }

            byte[] accessBytes = null;
            var keyNumberA = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyA);
            var status = _reader.MifarePlusAuthAes(keyNumberA, mifareMeta.key);

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: read data failed: Invalid authorization key");
                throw new ReaderException(ReaderErrors.InvalidAuthKey);
            }

            if (status == Status.Ok)
            {
                status = GetAccessBytes(mifareMeta, out accessBytes);
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: read data failed: Failed to read access rights.");
                throw new ReaderException(ReaderErrors.GetAccessFailed);
            }

            int idx = GetAccessByteIdx(mifareMeta.sector, mifareMeta.block);
            if (7 == accessBytes[idx])
            {
                _logger.LogWarning("mifare plus: read data failed: No read access rights.");
                throw new ReaderException(ReaderErrors.ReadAccessWrongError);
            }
            else if (5 == accessBytes[idx] || 3 == accessBytes[idx])
            {
                var keyNumberB = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyB);
                status = _reader.MifarePlusAuthAes(keyNumberB, mifareMeta.key);

                if (status != Status.Ok)
                {
                    // Trailer conditions 0, 1 and 2 report KeyBAccessWrong; any other failing key
                    // B login is thrown as InvalidAuthKey below.
                    if (accessBytes[3] is 0 or 2 or 1)
                    {
                        _logger.LogWarning("mifare plus: read data failed: Unable to authenticate with key B. The key is readable.");
                        throw new ReaderException(ReaderErrors.KeyBAccessWrong);
                    }
                }
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: read data failed: Invalid authorization key");
                throw new ReaderException(ReaderErrors.InvalidAuthKey);
            }

            // A failed block read is logged at debug level and returned rather than thrown.
            status = _reader.MifareReadBlock(mifareMeta.MifareGeneralBlock, out byte[] readData);
            if (status == Status.Ok)
            {
                mifareMeta.data = readData;
            }
            else
            {
                _logger.LogDebug("mifare plus: read data failed: Failed to read data from the card");
            }

            param = mifareMeta;

            return status;
        }

        /// <summary>
        /// The nullable result lets "not supported" differ from a failed login, which would be
        /// false.
        /// </summary>
        protected override bool? TryAuthInternal(object param)
        {
            // Method is not supported
            return null;
        }

        protected override Status ResetKeysInternal(object param)
        {
            //Mifare plus does not contain keys.
            return Status.Ok;
        }
#pragma warning restore IDE0060 // Remove unused parameter

        #region Private Methods 
        /// <summary>
        /// Only the two recognised error statuses pick SL0 or SL3; any other result, including Ok,
        /// is taken as SL1.
        /// </summary>
        private MifarePlusStates DetectMifarePlusState()
        {
            MifarePlusStates state = MifarePlusStates.Undefined;

            // This provokes an error in all but SL0 and thereby detects these
            var authStatus = _reader.MifarePlusWritePerso(0x9090, Constants.MifareDefaultKey);

            if (Status.MfrPlusInvalidBlockNumber == authStatus)
            {
                state = MifarePlusStates.Sl0;
            }
            else if (Status.MfrPlusConditionsNotSatisfied == authStatus)
            {
                state = MifarePlusStates.Sl3;
            }
            else
            {
                state = MifarePlusStates.Sl1;
            }

            return state;
        }

        /// <summary>
        /// Personalises an SL0 card. The caller's data goes to the general block, and the caller's
        /// key goes to the block's key A and key B numbers and to addresses 0x9000, 0x9001 and
        /// 0x9003. Each write runs only after the previous one returned Ok. HandleSl1 later logs in
        /// with the key at 0x9003. The method returns Ok or throws.
        /// </summary>
        private Status HandleSl0(MifareMeta mifareMeta)
        {
            var status = _reader.MifarePlusWritePerso(mifareMeta.MifareGeneralBlock, mifareMeta.data);
            if (status == Status.Ok)
            {
                var keyNumberA = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyA);
                var keyNumberB = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyB);

                if (status == Status.Ok)
                {
                    status = _reader.MifarePlusWritePerso(keyNumberA, mifareMeta.key);
                }
                if (status == Status.Ok)
                {
                    
                    status = _reader.MifarePlusWritePerso(keyNumberB, mifareMeta.key);
                }
                if (status == Status.Ok)
                {
                    status = _reader.MifarePlusWritePerso(0x9000, mifareMeta.key);
                }
                if (status == Status.Ok)
                {
                    status = _reader.MifarePlusWritePerso(0x9001, mifareMeta.key);
                }
                if (status == Status.Ok)
                {
                    status = _reader.MifarePlusWritePerso(0x9003, mifareMeta.key);
                }
            }

            if (status == Status.Ok)
            {
                // After the commit the card is reconnected by Uid with one retry; two failed
                // connects throw NoResponseAfterBasicInitialization.
                _reader.MifarePlusCommitPerso();
                status = _reader.CardConnect(out _, Uid);
                if (status != Status.Ok)
                {
                    status = _reader.CardConnect(out _, Uid);
                }
                if (status != Status.Ok)
                {
                    _logger.LogWarning("mifare plus: write data failed: No response after basic initialization");
                    throw new ReaderException(ReaderErrors.NoResponseAfterBasicInitialization);
                }
            }
            else
            {
                _logger.LogWarning("mifare plus: write data failed: Basic initialization error");
                throw new ReaderException(ReaderErrors.BasicInitializationError);
            }

            return status;
        }

        /// <summary>
        /// Returns Ok or throws. The L4 switch must succeed and return bytes that MifarePlusCheck
        /// accepts, otherwise ChipError is thrown.
        /// </summary>
        private Status HandleSl1(MifareMeta mifareMeta)
        {
            // switch L4 protocol on, required for the second switches
            var status = _reader.RfcomSetL4(out var bytes);
            if(status != Status.Ok || bytes == null ||!MifarePlusCheck(bytes))
            {
                _logger.LogWarning("mifare plus: write data failed: Failed to enable L4 protocol");
                throw new ReaderException(ReaderErrors.ChipError);
            }

            // Switch to security level 3
            status = _reader.MifarePlusAuthAes(0x9003, mifareMeta.key);
            // This AES login uses the key that HandleSl0 personalises at 0x9003. A card found
            // already in SL1 must hold the caller's key there, or NoResponseAfterSL3 is thrown. A
            // successful login is followed by a reconnect with one retry.
            if (status == Status.Ok)
            {
                status = _reader.CardConnect(out _, Uid);
                if (status != Status.Ok)
                {
                    status = _reader.CardConnect(out _, Uid);
                }
            }
            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: write data failed: No response after set SL3 state");
                throw new ReaderException(ReaderErrors.NoResponseAfterSL3);
            }

            return status;
        }

        /// <summary>
        /// Logs in with the caller's AES key A for the block. If that fails but the default key
        /// works, WriteNewKeySL3 installs the caller's key and leaves the card logged in with it.
        /// The method then checks write rights, writes data and reads it back into mifareMeta.data.
        /// A failing write or read-back is returned; earlier failures are thrown.
        /// </summary>
        private Status WriteSl3 (ref MifareMeta mifareMeta)
        {
            byte[] accessBytes = null;
            var keyNumberA = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyA);
            var status = _reader.MifarePlusAuthAes(keyNumberA, mifareMeta.key);

            if (status != Status.Ok)
            {
                // The authentication with the last known key failed.
                // Try to set the known AES key, as a previous operation could have failed.
                status = _reader.MifarePlusAuthAes(keyNumberA, Constants.MifareDefaultKey);

                // If the default key is refused as well, status stays non-Ok and InvalidAuthKey is
                // thrown below.
                if (status == Status.Ok)
                {
                    status = WriteNewKeySL3(mifareMeta);
                }
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: write data failed: Invalid authorization key");
                throw new ReaderException(ReaderErrors.InvalidAuthKey);
            }

            if (status == Status.Ok)
            {
                status = GetAccessBytes(mifareMeta, out accessBytes);
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: write data failed: Failed to read access rights.");
                throw new ReaderException(ReaderErrors.GetAccessFailed);
            }

            int idx = GetAccessByteIdx(mifareMeta.sector, mifareMeta.block);

            // Conditions 1, 2, 5 and 7 refuse writing, 3, 4 and 6 need key B, and 0 writes under
            // the key A session.
            if (1 == accessBytes[idx] || 2 == accessBytes[idx] || 5 == accessBytes[idx] || 7 == accessBytes[idx])
            {
                _logger.LogWarning("mifare plus: write data failed: No write access rights.");
                throw new ReaderException(ReaderErrors.WriteAccessWrongError);
            }
            else if (3 == accessBytes[idx] || 4 == accessBytes[idx] || 6 == accessBytes[idx])
            {
                var keyNumberB = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyB);
                status = _reader.MifarePlusAuthAes(keyNumberB, mifareMeta.key);

                if (status != Status.Ok)
                {
                    // Trailer conditions 0, 1 and 2 give KeyBAccessWrong; any other failing key B
                    // login is thrown as InvalidAuthKey below.
                    if (accessBytes[3] is 0 or 2 or 1)
                    {
                        _logger.LogWarning("mifare plus: write data failed: Unable to authenticate with key B. The key is readable.");
                        throw new ReaderException(ReaderErrors.KeyBAccessWrong);
                    }
                }
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: write data failed: Invalid authorization key");
                throw new ReaderException(ReaderErrors.InvalidAuthKey);
            }

            byte[] readback = null;
            if (status == Status.Ok)
            {
                status = _reader.MifareWriteBlock(mifareMeta.MifareGeneralBlock, mifareMeta.data);
            }

            if (status == Status.Ok)
            {
                // Reading back makes mifareMeta.data hold what the card actually stored.
                status = _reader.MifareReadBlock(mifareMeta.MifareGeneralBlock, out readback);
            }

            if (status == Status.Ok)
            {
                mifareMeta.data = readback;
            }

            return status;
        }

        /// <summary>
        /// True when ats starts with any of three known ATS prefixes; each comparison covers only
        /// that prefix constant's length.
        /// </summary>
        private bool MifarePlusCheck(in byte[] ats)
        {
            return ArrayExtend.Cmp(ats, Constants.AtsMfrPlsSe, Constants.AtsMfrPlsSe.Length) ||
                   ArrayExtend.Cmp(ats, Constants.AtsMfrPlsS, Constants.AtsMfrPlsS.Length) ||
                   ArrayExtend.Cmp(ats, Constants.AtsMfrPlsX, Constants.AtsMfrPlsX.Length);
        }

        /// <summary>
        /// Runs while logged in with the default AES key A. It reads the trailer condition and logs
        /// in again with the default key, as key A for conditions 0 and 1 or as key B for 3 and 4,
        /// and refuses all other conditions. It then writes the caller's key to both key numbers
        /// and finishes with a key A login using the new key, so WriteSl3 continues under it.
        /// </summary>
        private Status WriteNewKeySL3 (in MifareMeta mifareMeta)
        {
            if (Constants.MifareDefaultKey == mifareMeta.key)
            {
                _logger.LogWarning("mifare plus: write new keys failed: User key is equal with default.");
                return Status.Ok;
            }

            var status = GetAccessBytes(mifareMeta, out byte[] accessBytes);
            if(status != Status.Ok)
            {
                _logger.LogWarning("mifare plus: write new keys failed: Failed to get access bytes");
                return status;
            }

            var keyNumberA = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyA);
            var keyNumberB = _reader.MifarePlusKeyNumber(mifareMeta.MifareGeneralBlock, KeyType.MfrKeyB);

            if (accessBytes[3] == 0 || 1 == accessBytes[3])
            {
                status = _reader.MifarePlusAuthAes(keyNumberA, Constants.MifareDefaultKey);
            }
            else if (4 == accessBytes[3] || 3 == accessBytes[3])
            {
                status = _reader.MifarePlusAuthAes(keyNumberB, Constants.MifareDefaultKey);
            }
            else
            {
                _logger.LogWarning("mifare plus: write new keys failed: No write access rights");
                throw new ReaderException(ReaderErrors.WriteAccessWrongError); 
            }

            if (status == Status.Ok)
            {
                // The key numbers serve as block addresses for the key writes. A failed step skips
                // the remaining ones, and its status is returned.
                status = _reader.MifareWriteBlock(keyNumberA, mifareMeta.key);
            }
            if (status == Status.Ok)
            {
                status = _reader.MifareWriteBlock(keyNumberB, mifareMeta.key);
            }
            if (status == Status.Ok)
            {
                status = _reader.MifarePlusAuthAes(keyNumberA, mifareMeta.key);
            }
            if (status == Status.Ok)
            {
                _logger.LogInformation("mifare plus: write new keys: The Default Key was updated");
            }

            return status;
        }

        /// <summary>
        /// Decodes the trailer of mifareMeta's block in the same way as the Classic worker.
        /// Example: with bytes[7] = 0x00 and bytes[8] = 0x11, access = 0x110, where bits 4 and 8
        /// are set. Group 0 collects 0, then 1, then 1 and ends as 3 (key B needed), while groups
        /// 1–3 end as 0.
        /// </summary>
        private Status GetAccessBytes (in MifareMeta mifareMeta, out byte[] accessBytes)
        {
            uint trailerBlk = MifareUtil.GetSectorTrailer(mifareMeta.MifareGeneralBlock);
            var status = _reader.MifareReadBlock(trailerBlk, out byte[] bytes);
            if (status != Status.Ok)
            {
                accessBytes = null;
                return status;
            }

            accessBytes = new byte[4];

            uint access = ((uint)bytes[8] << 4) | (uint)(bytes[7] >> 4);
            for (int i = 0; i < 12; i++)
            {
                accessBytes[i & 3] <<= 1;
                if ((access & 1) == 1)
                    accessBytes[i & 3] |= 1;
                access >>= 1;
            }

            return Status.Ok;
        }

        /// <summary>
        /// Sector 35, block 7 gives group 1; sector 5, block 2 gives group 2.
        /// </summary>
        private int GetAccessByteIdx(byte sec, byte blk)
        {
            if (sec < 32)
                return blk;
            else
                return blk / 5;
        }
        #endregion
    }
}
