namespace LockConfigurator.Models
{
    /// <summary>
    /// режимы работы
    /// </summary>
    public enum WorkMode
    {
        /// <summary>
        /// режим свободной ячейки
        /// </summary>
        FreeKey,

        /// <summary>
        /// режим привязки к номеру
        /// </summary>
        BindNumber,

        /// <summary>
        /// режим аренды
        /// </summary>
        Rent,
    }
}
