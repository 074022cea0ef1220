/*
 * Immutable result of one detection: the classified type, SAK, UID, ATS and the master-card
 * emptiness flag, which is null for other types.
 */
namespace TorveRel.Cards
{
    public class DetectedCard
    {
        public CardTypes CardType { get; } = CardTypes.NA;
        /// <summary>
        /// Both ranges rely on the declaration order of CardTypes. CardName turns MifareClassic_1K
        /// into "MifareClassic 1K".
        /// </summary>
        public bool IsClassic => CardTypes.MifareClassic_Mini <= CardType && CardType <= CardTypes.MifareClassic_4K;
        public bool IsPlus => CardTypes.MifarePlus_SE <= CardType && CardType <= CardTypes.ElroliaMasterCard;
        public string CardName => CardType.ToString().Replace('_', ' ');
        public byte Sak { get; }
        public byte[] Uid { get; }
        public byte[] Ats { get; }
        public bool? IsEmpty { get; }
        public DetectedCard(CardTypes cardType, byte sak, byte[] uid, byte[] ats, bool? isEmpty)
        {
            CardType = cardType;
            Sak = sak;
            Uid = uid;
            Ats = ats;
            IsEmpty = isEmpty;
        }
    }
};
