namespace LockConfigurator.Models
{
    public enum CardTypes
    {
        /// <summary>
        /// None is outside the card codes. ClientCard is 0, the default, so an unset field reads as
        /// a client card and not as None.
        /// </summary>
        None = -1,

        /// <summary>
        /// клиентская карта
        /// </summary>
        ClientCard = default,

        /// <summary>
        /// настроечная карта
        /// </summary>
        SettingsCard,

        /// <summary>
        /// временная карта
        /// </summary>
        TimeCard,

        /// <summary>
        /// сервисная карта
        /// </summary>
        AdminCard,

        /// <summary>
        /// карта для подзарядки батареи
        /// </summary>
        BattaryCard,

        /// <summary>
        /// магнитная карта со сменной
        /// </summary>
        HistoryCard,

        /// <summary>
        /// карта для программирования
        /// </summary>
        ProgramCard = 255,
    }
}
