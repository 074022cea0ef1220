/*
 * Card-level operations of Reader over the native wrapper: connecting, RF control, authentication,
 * block reads and writes, personalization and raw commands. Most methods return the native Status
 * unchanged. The ones with out-buffers allocate them and trim native data to its reported length.
 * Key-taking methods throw on a null or empty key instead of calling native code.
 */
using System;

using TorveRel.Native;
using Microsoft.Extensions.DependencyInjection;

namespace TorveRel
{
    public partial class Reader
    {
        internal Status CardConnect(out CardInfo cardInfo, in byte[] uid = null)
        {
            Status status = Status.Error;
            cardInfo = new CardInfo();

            // Without a UID any card in the field is enumerated; with one, only that card is
            // selected.
            if (uid == null)
                status = Wrapper.rfcom_connect(ref cardInfo);
            else
                status = Wrapper.rfcom_select((uint)uid.Length, uid, ref cardInfo);

            // An empty UID buffer, or a reported size larger than that buffer, turns even a native
            // Ok into Error. This keeps later copies of size bytes in bounds.
            if ((cardInfo.uid.Length == 0) || (cardInfo.size > cardInfo.uid.Length))
                status = Status.Error;
            return status;
        }
        internal Status CardDisconnect()
        {
            return Wrapper.rfcom_disconnect();
        }
        internal Status RfcomSetRfOff()
        {
            return Wrapper.rfcom_RF_off();
        }
        public Status RfcomSetL4(out byte[] ats)
        {
            byte[] buff = new byte[Defines.AtsMaxSize];
            Status status = Wrapper.rfcom_set_L4(buff);
            if (Status.Ok == status)
            {
                // Byte 0 is the ATS length, and ats gets only the bytes after it.
                ats = new byte[buff[0]];
                Array.Copy(buff, 1, ats, 0, ats.Length);
            }
            else
            {
                ats = null;
            }

            return status;
        }
        public Status MifareAuthClassic(uint blockNo, KeyType keyType, in byte[] key)
        {
            if (key == null || key.Length == 0)
                throw new ReaderException(ReaderErrors.NullableKey);

            return Wrapper.mf_auth_cls(blockNo, keyType, key);
        }

        public Status MifarePlusAuthAes(uint keyNo, in byte[] key)
        {
            if (key == null || key.Length == 0)
                throw new ReaderException(ReaderErrors.NullableKey);

            return Wrapper.mf_auth_aes(keyNo, key);
        }

        public Status MifareReadBlock(uint blk, out byte[] data)
        {
            // Allocated before the call, so data is non-null even when the read fails.
            data = new byte[Defines.MfrBlockSize];
            return Wrapper.mf_read_block(blk, data);

        }

        public Status MifareWriteBlock(uint blk, in byte[] data)
        {
            return Wrapper.mf_write_block(blk, data);
        }

        public Status MifarePlusWritePerso(uint block, in byte[] data)
        {
            return Wrapper.mfp_write_perso(block, data);
        }

        public Status MifarePlusCommitPerso()
        {
            return Wrapper.mfp_commit_perso();
        }

        public ushort MifarePlusKeyNumber(ushort blk, KeyType tp)
        {
            return Wrapper.mfp_calc_keyno(blk, tp);
        }

        internal Status RawCommand(in byte[] txdat, out byte[] rxdat)
        {
            Status status = Status.Error;
            // Replies go into a fixed 64-byte buffer. rxdat stays null when the command fails or
            // returns no bytes, which DetectMifareUltraLight checks before indexing.
            byte[] buff = new byte[64];
            rxdat = null;
            
            status = Wrapper.rfcom_raw_command((ushort)txdat.Length, txdat, out uint rxlen, buff);

            if ((Status.Ok == status) && (0 < rxlen))
            {
                rxdat = new byte[rxlen];
                Array.Copy(buff, rxdat, rxlen);
            }

            return status;
        }

    }
}
