/*
 * Lists the card families a worker can report; NA is the zero value that CardWorker.CardType falls
 * back to when the worker holds no card.
 */
namespace TorveRel.Cards
{
    public enum CardTypes
    {
        NA = 0,
        Cipurse,
        MifarePlus,
        MifarePlus_S,
        MifarePlus_SE,
        MifarePlus_SX,
        MifareClassic,
        MifareClassic_Mini,
        MifareClassic_1K,
        MifareClassic_4K,
        MifareUltraLight,
        MifareUltraLight_EV1,
        MifareUltraLight_nano,
        MifareUltraLight_C,
        Temic,
        ElroliaMasterCard,
    }
}
