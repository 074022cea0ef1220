/*
 * Finds the card in the reader's field, classifies it and turns it into a worker object. Detect
 * switches the RF field off and reconnects, and while the card is still connected ParseCardInfo
 * reads SAK, UID and ATS and may send probe commands or an AES authentication through the same
 * Reader. The finally block disconnects after every attempt. GetCardWorker wraps Detect and builds
 * a MifareClassicWorker only for Classic types.
 */
using System;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using TorveRel;
using TorveRel.Native;
using Util;

namespace TorveRel.Cards
{
    public class CardDetector
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly Reader _reader;
        /// <summary>
        /// UID of the card from the last Detect, or null; Detect passes it to CardConnect so that a
        /// known card is selected by UID instead of enumerated.
        /// </summary>
        private byte[] _cachedUid = null;

        public CardDetector(IServiceProvider serviceProvider, Reader reader)
        {
            _serviceProvider = serviceProvider;
            _reader = reader;
        }

        public CardWorker GetCardWorker()
        {
            ReaderErrors err = GetCardWorker(out CardWorker cw);
            if (err != ReaderErrors.None)
                throw new ReaderException(err);
            return cw;
        }
        public ReaderErrors GetCardWorker(out CardWorker cw)
        {
            ReaderErrors err = ReaderErrors.None;
            var card = Detect();
            cw = null;
            if (card == null)
            {
                err = ReaderErrors.CardNotFound;
            }
            else
            {
                if (card.IsClassic)
                {
                    // ActivatorUtilities resolves the worker's other constructor parameters from
                    // the container and takes the detected card as a direct argument.
                    cw = ActivatorUtilities.CreateInstance<MifareClassicWorker>(_serviceProvider, card);

                }
                else
                {
                    err = ReaderErrors.InvalidCardType;
                }
            }
            return err;
        }
        public DetectedCard Detect()
        {
            Status st;
            try
            {
                // Switching the field off and waiting 50 ms makes the card go through a fresh
                // activation before connecting; the RF-off status is ignored.
                _ = _reader.RfcomSetRfOff();
                Thread.Sleep(50);
                st = _reader.CardConnect(out CardInfo ci, _cachedUid);

                // If selecting the cached UID fails, for example because another card or no card
                // is present, the cache is cleared and any card in the field is enumerated.
                if (Status.Ok != st)
                {
                    _cachedUid = null;
                    st = _reader.CardConnect(out ci, _cachedUid);
                }

                DetectedCard card = null;
                if (Status.Ok == st)
                    card = ParseCardInfo(in ci);

                // Null when no card was parsed, so the next call enumerates afresh.
                _cachedUid = card?.Uid;
                return card;
            }
            finally
            {
                _ = _reader.CardDisconnect();
            }
        }

        private DetectedCard ParseCardInfo(in CardInfo cardInfo)
        {
            CardTypes cardType = CardTypes.NA;
            byte sak = cardInfo.sak;
            // CardConnect has checked that size fits in cardInfo.uid. The ATS is length-prefixed:
            // {3, A, B, C, ...} yields {A, B, C}.
            byte[] uid = new byte[cardInfo.size];
            byte[] ats = new byte[cardInfo.ats[0]];

            Array.Copy(cardInfo.uid, uid, cardInfo.size);
            Array.Copy(cardInfo.ats, 1, ats, 0, cardInfo.ats[0]);

            // 0x08, 0x09 and 0x18 map straight to Classic types. 0x00 needs probing for the
            // Ultralight variant, 0x20 is resolved from the ATS, and any other SAK gives NA.
            switch (sak)
            {
                case 0x00:
                    cardType = DetectMifareUltraLight(in uid);
                    break;

                case 0x08:
                    cardType = CardTypes.MifareClassic_1K;
                    break;

                case 0x09:
                    cardType = CardTypes.MifareClassic_Mini;
                    break;

                case 0x18:
                    cardType = CardTypes.MifareClassic_4K;
                    break;

                case 0x20:
                    cardType = ParseAts(in ats);
                    break;

                default:
                    cardType = CardTypes.NA;
                    break;
            }

            bool? isEmpty = null;
            if (CardTypes.ElroliaMasterCard == cardType)
            {
                // True when AES authentication with key number 0x4001 and the default key
                // succeeds, false when it fails. It stays null for other types.
                Status s = _reader.MifarePlusAuthAes(0x4001u, Constants.MasterCardDefaultKey);
                isEmpty = (Status.Ok == s);
            }

            return new DetectedCard(cardType, sak, uid, ats, isEmpty);
        }
        private CardTypes ParseAts(in byte[] ats)
        {
            // The two full ATS comparisons are tried before the byte-10 check, and index 10 is
            // read only when the ATS has at least 11 bytes.
            if (ats.Cmp(Constants.CipurseAts, Constants.CipurseAts.Length))
                return CardTypes.Cipurse;

            if (ats.Cmp(Constants.MifarePlusMasterAts, Constants.MifarePlusMasterAts.Length))
                return CardTypes.ElroliaMasterCard;

            if (ats.Length > 10)
            {
                switch (ats[10])
                {
                    case 0xc1:
                        return CardTypes.MifarePlus_SE;

                    case 0xc7:
                        return CardTypes.MifarePlus_S;

                    case 0xd6:
                        return CardTypes.MifarePlus_SX;
                }
            }
            return CardTypes.NA;
        }
        private CardTypes DetectMifareUltraLight(in byte[] uid)
        {
            CardTypes cardType = CardTypes.MifareUltraLight;

            // A NotAllowedError reply keeps plain Ultralight. An 8-byte reply picks EV1 or nano
            // from byte 4. Any other reply reselects the card by UID and sends a second probe,
            // where a 9-byte reply starting with 0xAF means Ultralight C.
            Status st = _reader.RawCommand(new byte[] { 0x60 }, out byte[] rxdat);
            if (Status.NotAllowedError != st)
            {
                if (null != rxdat && 0x08 == rxdat.Length)
                {
                    if (0x01 == rxdat[4])
                        cardType = CardTypes.MifareUltraLight_EV1;
                    if (0x02 == rxdat[4])
                        cardType = CardTypes.MifareUltraLight_nano;
                }
                else
                {
                    _ = _reader.CardConnect(out CardInfo _, uid);
                    _ = _reader.RawCommand(new byte[] { 0x1a, 0x00 }, out rxdat);
                    if (null != rxdat && 0x09 == rxdat.Length && 0xaf == rxdat[0])
                        cardType = CardTypes.MifareUltraLight_C;
                }
            }

            return cardType;
        }
    }
};
