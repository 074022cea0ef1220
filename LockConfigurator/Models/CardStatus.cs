namespace LockConfigurator.Models
{
    /// <summary>
    /// статус карты
    /// </summary>
    public enum CardStatus
    {
        /// <summary>
        /// карта не найдена
        /// </summary>
        CardNotFound = default,

        /// <summary>
        /// ошибка чтения карты
        /// </summary>
        BadCard,

        /// <summary>
        /// карта прочиталась
        /// </summary>
        GoodCard,
    }
}
