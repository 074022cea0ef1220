using System.Collections.Generic;

namespace LockConfigurator.Models
{
    /// <summary>
    /// Тип приложенной карты и прочитанные с неё данные (null, если данные не читались).
    /// </summary>
    public class CardInfo
    {
        public CardTypes CardType { get; }
        public IClientData CardData { get; }

        public CardInfo(CardTypes cardType, IClientData cardData)
        {
            CardType = cardType;
            CardData = cardData;
        }
    }

    /// <summary>
    /// Данные карты, зависящие от режима работы.
    /// </summary>
    public interface IClientData
    {
    }

    /// <summary>
    /// Клиентская карта в режиме свободной ячейки: шкафчик и сейф.
    /// </summary>
    public class ClientFreeKeyData : IClientData
    {
        public ushort LockerNumber { get; }
        public LockState LockerState { get; }
        public ushort SafeNumber { get; }
        public LockState SafeState { get; }

        public ClientFreeKeyData(ushort lockerNumber, LockState lockerState, ushort safeNumber, LockState safeState)
        {
            LockerNumber = lockerNumber;
            LockerState = lockerState;
            SafeNumber = safeNumber;
            SafeState = safeState;
        }
    }

    /// <summary>
    /// Клиентская карта в режиме аренды.
    /// </summary>
    public class ClientRentData : IClientData
    {
        public List<ushort> LockList { get; }
        public TimeContext BeginValidationTime { get; }
        public TimeContext EndValidationTime { get; }

        public ClientRentData(List<ushort> lockList, TimeContext beginValidationTime, TimeContext endValidationTime)
        {
            LockList = lockList;
            BeginValidationTime = beginValidationTime;
            EndValidationTime = endValidationTime;
        }
    }

    /// <summary>
    /// Сервисная карта в режиме аренды.
    /// </summary>
    public class AdminRentData : IClientData
    {
        public TimeContext BeginValidationTime { get; }
        public TimeContext EndValidationTime { get; }

        public AdminRentData(TimeContext beginValidationTime, TimeContext endValidationTime)
        {
            BeginValidationTime = beginValidationTime;
            EndValidationTime = endValidationTime;
        }
    }

    /// <summary>
    /// Временная карта в режиме аренды.
    /// </summary>
    public class TimeRentData : IClientData
    {
        public TimeContext Time { get; }

        public TimeRentData(TimeContext time)
        {
            Time = time;
        }
    }
}
