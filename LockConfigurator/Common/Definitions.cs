using TorveRel.Cards;

namespace LockConfigurator.Common
{
    /// <summary>
    /// Card layout values shared by every card read and write. Changing them makes cards written
    /// earlier unreadable by this tool.
    /// </summary>
    internal static class Definitions
    {
        #region константы мифарные

        /// <summary>
        /// номер сектора данных карты
        /// </summary>
        public const byte CARD_SECTOR = 13;
        /// <summary>
        /// номер блока в секторе данных карты
        /// </summary>
        public const byte LOCKER_BLOCK = 62;
        /// <summary>
        /// номер блока сейфа в секторе данных карты
        /// </summary>
        public const byte SAFE_BLOCK = 33;
        /// <summary>
        /// номер блока аренды в секторе данных карты
        /// </summary>
        public const byte RENT_BLOCK = 52;
        /// <summary>
        /// блоки данных сектора CARD_SECTOR: настройки / аренда
        /// </summary>
        public const byte SETTINGS_SECTOR_BLOCK_FST = RENT_BLOCK;
        public const byte SETTINGS_SECTOR_BLOCK_SND = RENT_BLOCK + 1;
        public const byte SETTINGS_SECTOR_BLOCK_THD = RENT_BLOCK + 2;
        /// <summary>
        /// блоки клиентской карты: сейф и шкафчик
        /// </summary>
        public const byte CLIENT_SECTOR_BLOCK = SAFE_BLOCK;
        public const byte CLIENT_SECTOR_BLOCK_GEN = LOCKER_BLOCK;
        /// <summary>
        /// константы, в которых зашифрованы данные карты
        /// </summary>
        public static readonly byte[] POCKET_CONSTANTS = { 72, 78, 49 };
        /// <summary>
        /// ключ настроечных карт в сектор CARD_SECTOR
        /// </summary>
        public static readonly byte[] SETTINGS_CARD_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// ключ карты в в сектор CARD_SECTOR (или любой другой сектор данных)
        /// </summary>
        public static readonly byte[] DEFAULT_CARD_KEY = Constants.MifareDefaultKey;
        #endregion
    }
}
