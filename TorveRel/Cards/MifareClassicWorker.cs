/*
 * Reads, writes and re-keys single blocks of a MIFARE Classic card through the shared reader,
 * taking a MifareMeta boxed in an object. Reads and writes log in to the block with key A and
 * decode the sector trailer's access bits into one 3-bit condition per block group. From those
 * conditions they refuse, switch to a key B login, or go on. A write first tries the default key;
 * if it logs in, the caller's key is written into the sector trailer before the data block is
 * written and read back. A key reset performs the opposite swap.
 */
using Util;
using TorveRel.Native;
using TorveRel.Properties;
using Microsoft.Extensions.Logging;
using System;

namespace TorveRel.Cards
{
    /// <summary>
    /// Every override unpacks param as MifareMeta and throws ArgumentException for any other type.
    /// </summary>
    internal class MifareClassicWorker : CardWorker
    {
        public MifareClassicWorker(ILogger<MifareClassicWorker> logger,
            Reader reader,
            DetectedCard card)
            : base(logger, reader, card)
        { }

        protected override Status WriteDataInternal(object param)
        {
            MifareMeta mifareMeta;
            if (param is MifareMeta) 
                mifareMeta = (MifareMeta)param;
            else
            {
                _logger.LogWarning("mifare classic: write data failed: The metadata type is not valid.");
                throw new ArgumentException(Resources.ExceptionMessage_InvalidCardMetadataType);
            }

            byte[] readback = null;
            var status = Status.Ok;

            // On success CheckDefaultKey leaves the card logged in with the default key A.
            // WriteNewKeys relies on that login to read the trailer, and to write it when the
            // trailer condition is 0 or 1.
            if (CheckDefaultKey(mifareMeta.MifareGeneralBlock))
            {
                status = WriteNewKeys(mifareMeta.MifareGeneralBlock, mifareMeta.key, Constants.MifareDefaultKey);
            }

            // A null or empty data array ends the call here, so it becomes a key-only update. If
            // the default key did not log in, no key is written and Ok is returned.
            if (mifareMeta.data == null || mifareMeta.data.Length == 0)
                return status;

            // After WriteNewKeys the sector's key A is the caller's key, which is what WriteData
            // logs in with. When the default key failed instead, CheckDefaultKey has already
            // reconnected the card, so that login starts from a fresh selection.
            if (status == Status.Ok)
                status = WriteData(mifareMeta);

            // Read back written data.
            if (status == Status.Ok)
            {
                // Reads the block under WriteData's login; on success the bytes returned by the
                // card replace data.
                status = _reader.MifareReadBlock(mifareMeta.MifareGeneralBlock, out readback);

                if (status != Status.Ok)
                {
                    _logger.LogWarning("mifare classic: write data failed: Failed to read data.");
                }
            }

            if (status == Status.Ok)
                mifareMeta.data = readback;

            return status;
        }

        /// <summary>
        /// param is passed by ref because the updated struct is boxed back into it at the end.
        /// Failures before the block read are thrown, while a failed block read is only logged and
        /// returned.
        /// </summary>
        protected override Status ReadDataInternal(ref object param)
        {
            MifareMeta mifareMeta;

            if (param is MifareMeta) 
                mifareMeta = (MifareMeta)param;
            else
            {
                _logger.LogWarning("mifare classic: read data failed: The metadata type is not valid.");
                throw new ArgumentException(Resources.ExceptionMessage_InvalidCardMetadataType);
            }

            byte[] accessBytes = null;
            var status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                KeyType.MfrKeyA, mifareMeta.key);

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: read data failed: Failed to log in to the block.");
                throw new ReaderException(ReaderErrors.BlockAuthFailed);
            }

            // Get desired block access data.
            if (status == Status.Ok)
            {
                status = GetAccessBytes(mifareMeta.MifareGeneralBlock, out accessBytes);
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: read data failed: Failed to read access rights.");
                throw new ReaderException(ReaderErrors.GetAccessFailed);
            }

            // Check read rights.
            int idx = GetAccessByteIdx(mifareMeta.sector, mifareMeta.block);
            // idx picks the block group's 3-bit condition. Condition 7 is refused for reading,
            // while 3 and 5 call for a key B login with the same key bytes.
            if (7 == accessBytes[idx])
            {
                _logger.LogWarning("mifare classic: read data failed: No read access rights.");
                throw new ReaderException(ReaderErrors.ReadAccessWrongError);
            }
            else if (5 == accessBytes[idx] || 3 == accessBytes[idx])
            {
                status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                    KeyType.MfrKeyB, mifareMeta.key);

                // If the key B login fails, the card is reconnected by Uid and key A is tried
                // again. KeyBAccessWrong is thrown only when that retry also fails; a successful
                // retry goes on to the block read.
                if (status != Status.Ok)
                {
                    _reader.CardConnect(out _, Uid);
                    status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                        KeyType.MfrKeyA, mifareMeta.key);
                }

                if (status != Status.Ok)
                {
                    _logger.LogWarning("mifare classic: read data failed: Unable to authenticate with key B. The key is readable.");
                    throw new ReaderException(ReaderErrors.KeyBAccessWrong);
                }
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: read data failed: Invalid authorization key.");
                throw new ReaderException(ReaderErrors.InvalidAuthKey);
            }

            status = _reader.MifareReadBlock(mifareMeta.MifareGeneralBlock, out byte[] readData);
            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: read data failed: Failed to read data.");
            }

            if (status == Status.Ok)
            {
                mifareMeta.data = readData;
            }

            // MifareMeta is a struct, so the changed copy has to be boxed into param again for the
            // caller to see data.
            param = mifareMeta;

            return status;
        }

        /// <summary>
        /// Answers true or false for a key A login with the caller's key on the block, without
        /// checking access bits.
        /// </summary>
        protected override bool? TryAuthInternal(object param)
        {
            MifareMeta mifareMeta;
            if (param is MifareMeta)
                mifareMeta = (MifareMeta)param;
            else
            {
                throw new ArgumentException(Resources.ExceptionMessage_InvalidCardMetadataType);
            }

            var status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                    KeyType.MfrKeyA, mifareMeta.key);

            return status == Status.Ok;
        }

        protected override Status ResetKeysInternal(object param)
        {
            MifareMeta mifareMeta;
            if (param is MifareMeta)
                mifareMeta = (MifareMeta)param;
            else
            {
                _logger.LogWarning("mifare classic: write key failed: The metadata type is not valid.");
                throw new ArgumentException(Resources.ExceptionMessage_InvalidCardMetadataType);
            }

            // If the default key already logs in, there is nothing to restore. Otherwise
            // CheckDefaultKey has reconnected the card and the caller's key is tried.
            if (CheckDefaultKey(mifareMeta.MifareGeneralBlock))
                return Status.Ok;

            var status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                                                    KeyType.MfrKeyA, mifareMeta.key);

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: reset keys failed: Failed to log in to the block.");
                throw new ReaderException(ReaderErrors.BlockAuthFailed);
            }

            // Arguments are swapped relative to the write path. The default key becomes the new
            // key A and key B, and the caller's key is the current one, used for a key B login
            // when the trailer needs it.
            return WriteNewKeys(mifareMeta.MifareGeneralBlock, Constants.MifareDefaultKey, mifareMeta.key);
        }

        #region Private Methods

        /// <summary>
        /// Probes key A with Constants.MifareDefaultKey on genblk. After a refused login the card
        /// is reconnected by its Uid so the next login starts from a new selection.
        /// </summary>
        private bool CheckDefaultKey(byte genblk)
        {
            var status = _reader.MifareAuthClassic(
                blockNo: genblk,
                keyType: KeyType.MfrKeyA,
                key: Constants.MifareDefaultKey);

            if (status != Status.Ok)
            {
                _reader.CardConnect(out _, Uid);
            }

            return status == Status.Ok;
        }

        /// <summary>
        /// Writes the same key as key A and key B into the sector trailer of the block's sector,
        /// with fixed access bytes between them. Access is judged by the trailer's condition,
        /// accessBytes[3]; where it needs key B, the login uses the card's current key.
        /// </summary>
        private Status WriteNewKeys(uint blk, byte[] key, byte[] currentKey)
        {
            // Equal keys are only logged and the trailer is still rewritten; only the first
            // ShortKeyLength bytes are compared.
            if (ArrayExtend.Cmp(key, currentKey, Defines.ShortKeyLength))
            {
                _logger.LogWarning("mifare classic: write new keys failed: User key is equal with default.");
            }

            var status = GetAccessBytes(blk, out byte[] accessBytes);

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: write new keys failed: Failed to read access rights.");
                throw new ReaderException(ReaderErrors.GetAccessFailed);
            }

            // Check write access correctness
            if (2 == accessBytes[3] || 5 == accessBytes[3] || 6 == accessBytes[3] || 7 == accessBytes[3])
            {
                _logger.LogWarning("mifare classic: write new keys failed: No write access rights.");
                throw new ReaderException(ReaderErrors.WriteAccessWrongError);
            }
            else if (3 == accessBytes[3] || 4 == accessBytes[3])
            {
                status = _reader.MifareAuthClassic(
                    blockNo: blk,
                    keyType: KeyType.MfrKeyB,
                    key: currentKey);
                if (status != Status.Ok)
                {
                    _logger.LogWarning("mifare classic: write new keys failed: Failed to log in to the block.");
                    throw new ReaderException(ReaderErrors.BlockAuthFailed);
                }
            }

            // Write desired block.
            byte[] data = new byte[Defines.MfrBlockSize];

            Array.Copy(key, 0, data, 0, Defines.ShortKeyLength);
            // Traced through GetAccessBytes, these bytes put 0x07 at bytes[7] and 0x80 at
            // bytes[8], so access = 0x800. Only bit 11 is set, giving condition 0 for the three
            // data groups and 1 for the trailer. A later WriteNewKeys therefore needs no key B
            // login, and WriteData writes under key A.
            Array.Copy(new byte[] { 0xFF, 0x07, 0x80, 0x69 }, 0, data, 6, 4);
            Array.Copy(key, 0, data, 10, Defines.ShortKeyLength);

            // The trailer is derived from blk, so any block of the sector can be passed; the write
            // uses the login in effect at this point.
            status = _reader.MifareWriteBlock(MifareUtil.GetSectorTrailer(blk), data);

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: write new keys failed: Failed to write new keys.");
            }

            return status;
        }

        /// <summary>
        /// Logs in with the caller's key A, checks the block's write condition and writes
        /// mifareMeta.data to the block. Every failure before the write is thrown; only the write's
        /// own status is returned.
        /// </summary>
        private Status WriteData(MifareMeta mifareMeta)
        {
            byte[] accessBytes = null;
            var status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                KeyType.MfrKeyA, mifareMeta.key);

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: write data failed: Failed to log in to the block.");
                throw new ReaderException(ReaderErrors.BlockAuthFailed);
            }

            if (status == Status.Ok)
            {
                status = GetAccessBytes(mifareMeta.MifareGeneralBlock,
                    out accessBytes);
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: write data failed: Failed to read access rights.");
                throw new ReaderException(ReaderErrors.GetAccessFailed);
            }

            int idx = GetAccessByteIdx(mifareMeta.sector, mifareMeta.block);
            // Conditions 1, 2, 5 and 7 refuse writing, 3, 4 and 6 need key B, and 0 writes under
            // the key A login.
            if (1 == accessBytes[idx] || 2 == accessBytes[idx] || 5 == accessBytes[idx] || 7 == accessBytes[idx])
            {
                _logger.LogWarning("mifare classic: write data failed: No write access rights.");
                throw new ReaderException(ReaderErrors.WriteAccessWrongError);
            }
            else if (3 == accessBytes[idx] || 4 == accessBytes[idx] || 6 == accessBytes[idx])
            {
                status = _reader.MifareAuthClassic(mifareMeta.MifareGeneralBlock,
                    KeyType.MfrKeyB, mifareMeta.key);

                if (status != Status.Ok)
                {
                    // Trailer conditions 0, 1 and 2 report the specific KeyBAccessWrong; any other
                    // failing key B login is thrown as InvalidAuthKey just below.
                    if (accessBytes[3] is 0 or 2 or 1)
                    {
                        _logger.LogWarning("mifare classic: write data failed: Unable to authenticate with key B. The key is readable.");
                        throw new ReaderException(ReaderErrors.KeyBAccessWrong);
                    }
                }
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: write data failed: Invalid authorization key.");
                throw new ReaderException(ReaderErrors.InvalidAuthKey);
            }

            if (status == Status.Ok)
            {
                status = _reader.MifareWriteBlock(mifareMeta.MifareGeneralBlock,
                    mifareMeta.data);
            }

            if (status != Status.Ok)
            {
                _logger.LogWarning("mifare classic: write data failed: Failed to write data.");
            }

            return status;
        }

        /// <summary>
        /// Reads the sector trailer under the current login and rebuilds one condition per group
        /// from its 12 access bits. In access, bits 0–3 hold C1 for groups 0–3, bits 4–7 hold C2
        /// and bits 8–11 hold C3. Each entry ends as C1&lt;&lt;2 | C2&lt;&lt;1 | C3, in the range
        /// 0–7.
        /// </summary>
        private Status GetAccessBytes(uint genBlk, out byte[] accessBytes)
        {
            uint trailerBlk = MifareUtil.GetSectorTrailer(genBlk);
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
                // i & 3 cycles through groups 0 to 3 three times. Shifting before adding the bit
                // makes the first pass, C1, the high bit of each entry.
                accessBytes[i & 3] <<= 1;
                if ((access & 1) == 1)
                    accessBytes[i & 3] |= 1;
                access >>= 1;
            }

            return Status.Ok;
        }

        /// <summary>
        /// In sectors 0–31 each of the four blocks is its own group. From sector 32 on, the 16
        /// blocks share conditions in groups of five: block 7 gives 1, and block 15, the trailer,
        /// gives 3.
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
