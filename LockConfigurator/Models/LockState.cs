namespace LockConfigurator.Models
{
    /// <summary>
    /// состояние замка
    /// </summary>
    public enum LockState
    {
        /// <summary>
        /// не опрашивался
        /// </summary>
        None = default,

        /// <summary>
        /// дверь открыта
        /// </summary>
        Open,

        /// <summary>
        /// дверь закрыта
        /// </summary>
        Close,
    }
}
