/*
 * Holds the records read from a 7019 lock's memory. Card records share a base type with the card
 * type, a Unix time in seconds and the UID of the applied card, and each card kind adds its own
 * parameters. ParamString turns those parameters into display text built from resource strings.
 * ELock7019History collects the card records and the lock open/close records (LockHistory)
 * together with two byte counters. Callers build the records and add them to that container.
 */
using System.Collections.Generic;

namespace LockConfigurator.Models
{
    /// <summary>
    /// Над картами - положить, приложить
    /// </summary>
    public abstract class CardHistoryBase
    {
        /// <summary>
        /// Tags which card produced a record, with values 1 to 4. The constructors take the type
        /// from the caller, so the value is not derived from the subclass.
        /// </summary>
        public enum HistCardTypes
        {            
            SettingsCard    = 0x01,    /**< Настройки замка. */
            TimeCard        = 0x02,    /**< Установка времени. */
            ProgrammCard    = 0x03,    /**< Установка UIDов карт в замок. */
            BattaryCard     = 0x04     /**< Запуск проверка всех каров на предмет низкого напряжения питания элемента. */
        }

        public HistCardTypes CardType { get; }

        /// <summary>
        /// Seconds since the Unix epoch in UTC. The subclasses convert their own times to local
        /// time only when they format text.
        /// </summary>
        public long TimeUtsSecs { get; }

        public byte[] CardUid { get; }

        public CardHistoryBase(HistCardTypes ct, long timeUtsSec,in byte[] cardUid)
        {
            CardType = ct;
            TimeUtsSecs = timeUtsSec;
            // The array reference is stored as given, not copied. The `in` modifier only stops the
            // parameter from being reassigned, so later changes to the caller's array show up
            // here.
            CardUid = cardUid;
        }
        /// <summary>
        /// Rebuilt on every read from the current resource strings, so the text follows the UI
        /// language in effect at that moment.
        /// </summary>
        public abstract string ParamString { get; }
    }

    /// <summary>
    /// Конфигурационная карта.
    /// </summary>
    public sealed class SettingsCardHistory : CardHistoryBase
    {
        public long BeforeTimeUtsSecs { get; }
        public ushort Lock { get; }
        public ushort Block { get; }
        public WorkMode Mode { get; }
        public override string ParamString
        {
            get
            {
                // The before-time is converted to the machine's local time, and the DateTime is
                // formatted with the current culture when it is interpolated.
                var bft = System.DateTimeOffset.FromUnixTimeSeconds(BeforeTimeUtsSecs).LocalDateTime;
                string mode;
                switch(Mode)
                {
                    case WorkMode.FreeKey:
                        mode = Properties.Resources.WorkModeStr_FreeKey;                        
                        break;
                    case WorkMode.BindNumber:
                        mode = Properties.Resources.WorkModeStr_BindNumber;
                        break;
                    case WorkMode.Rent:
                        mode = Properties.Resources.WorkModeStr_Rent;
                        break;
                    // A Mode outside the three known values blanks the whole parameter string, not
                    // just the mode part.
                    default:
                        return string.Empty;                        
                }
                // The output takes the form "label: value; label: value; label: value; label:
                // mode", with the labels coming from resources.
                return $"{Properties.Resources.ParamText_BeforeTime}: {bft}; " +
                    $"{Properties.Resources.ParamText_LockNumber}: {Lock}; " +
                    $"{Properties.Resources.ParamText_BlockNumber}: {Block}; " +
                    $"{Properties.Resources.ParamText_WorkMode}: {mode}";
            }
        }
        public SettingsCardHistory(CardHistoryBase.HistCardTypes ct, long timeUtsSec,in byte[] cardUid, long beforeTimeUtsSecs,ushort lockNum, ushort block, WorkMode mode):base(ct,timeUtsSec,  cardUid)
        {
            BeforeTimeUtsSecs = beforeTimeUtsSecs;
            Lock = lockNum;
            Block = block;
            Mode = mode;
        }
    }

    /// <summary>
    /// Карта для установки времени.
    /// </summary>
    public sealed class TimeCardHistory : CardHistoryBase
    {
        public long BeforeTimeUtsSecs { get; }

        public override string ParamString 
        { 
            get 
            {  
                var bft = System.DateTimeOffset.FromUnixTimeSeconds(BeforeTimeUtsSecs).LocalDateTime;
                return $"{Properties.Resources.ParamText_BeforeTime}: {bft}";
            }
        }
        public TimeCardHistory(CardHistoryBase.HistCardTypes ct, long timeUtsSec, in byte[] cardUid, long beforeTimeUtsSecs) : base(ct, timeUtsSec, cardUid)
        {
            BeforeTimeUtsSecs = beforeTimeUtsSecs;
        }
    }
    /// <summary>
    /// Карта для установки UIDов карт в замок.
    /// </summary>
    public sealed class ProgrammCardHistory : CardHistoryBase
    {
        /// <summary>
        /// Код команды для карты программирования UID - операция с хранилищем.
        /// </summary>
        public enum UidOperations
        {
            /*! Добавление одного UID карты из хранилища. */
            AddOne = 0x2B,
            /*! Удаление одного UID карты из хранилища. */
            DelOne = 0x2D,
            /*! Очистка хранилища. */
            DelAll = 0x30
        }

        /// <summary>
        /// The operation decides what ParamString shows and whether ChangedCardUid matters. For
        /// DelAll the UID is not printed.
        /// </summary>
        public UidOperations UidOperation { get; }

        /// <summary>
        /// Над картой, UID которой необходимо добавить или удалить.
        /// </summary>
        public byte[] ChangedCardUid { get; }

        public override string ParamString 
        {
            get
            {
                switch(UidOperation)
                {
                    case UidOperations.AddOne:
                        // The UID bytes are rendered by Util.Converters.ByteArrayToString. For
                        // example, an AddOne record produces the add label followed by that
                        // rendered UID.
                        return $"{Properties.Resources.ParamText_UidAdd} {Util.Converters.ByteArrayToString(ChangedCardUid)}";                        
                    case UidOperations.DelOne:
                        return $"{Properties.Resources.ParamText_UidDel} {Util.Converters.ByteArrayToString(ChangedCardUid)}";
                    case UidOperations.DelAll:
                        return $"{Properties.Resources.ParamText_UidDelAll}";
                    default:
                        // An operation code outside AddOne, DelOne and DelAll gives an empty
                        // string.
                        return string.Empty;
                }
            } 
        }
        public ProgrammCardHistory(CardHistoryBase.HistCardTypes ct, long timeUtsSec, in byte[] cardUid, in byte[] changedCardUid,UidOperations op) : base(ct, timeUtsSec, cardUid)
        {
            UidOperation = op;
            ChangedCardUid = changedCardUid;
        }
    }

    /// <summary>
    /// Карта для проверки напряжения питания элемента.
    /// </summary>
    public sealed class BattaryCardHistory : CardHistoryBase
    {
        public ushort LastVoltage { get; }
        public ushort LockActionCount { get; }

        public override string ParamString 
        { 
            get 
            {
                // The stored number is printed as-is with " V" appended and no scaling. For
                // example, LastVoltage 3 and LockActionCount 12 give "<voltage label>: 3 V; <count
                // label>: 12".
                return $"{Properties.Resources.ParamText_Voltage}: {LastVoltage} V; {Properties.Resources.ParamText_ActionCount}: {LockActionCount}";
            }
        }
        public BattaryCardHistory(CardHistoryBase.HistCardTypes ct, long timeUtsSec, in byte[] cardUid,ushort lastVoltage, ushort lockActionCount) : base(ct, timeUtsSec, cardUid)
        {
            LastVoltage = lastVoltage;
            LockActionCount = lockActionCount;
        }
    }

    /// <summary>
    /// Замок 7019
    /// </summary>
    public sealed class ELock7019History
    {
        /// <summary>
        /// Both counters are bytes, so they can only hold values from 0 to 255.
        /// </summary>
        private byte _lockActionCount;
        private byte _cardApplyCount;
        /// <summary>
        /// Stays null until the first AddLockHistory call. LockHistory and GetLockHistory both
        /// return this same list object, or null before that call.
        /// </summary>
        private List<LockHistory> _lockHistory;
        private List<CardHistoryBase> _cardHistory;

        public byte LockActionCount
        {
            get { return _lockActionCount; }
            set { _lockActionCount = value; }
        }

        public byte CardApplyCount
        {
            get { return _cardApplyCount; }
            set { _cardApplyCount = value; }
        }

        public List<LockHistory> LockHistory => _lockHistory;

        /// <summary>
        /// Unlike the lock list, this list is not created lazily. It stays null until a caller
        /// assigns it.
        /// </summary>
        public List<CardHistoryBase> CardHistory 
        { 
            get => _cardHistory;
            set => _cardHistory = value;
        }

        public List<LockHistory> GetLockHistory()
        {
            return _lockHistory;
        }

        /// <summary>
        /// Creates the list on first use, then appends. Duplicates are kept and insertion order is
        /// preserved.
        /// </summary>
        public void AddLockHistory(LockHistory lockHistory)
        {
            if (_lockHistory == null)
            {
                _lockHistory = new List<LockHistory>();
            }
            _lockHistory.Add(lockHistory);
        }
    }

    /// <summary>
    /// Because State is backed by 0, default(LockHistory) reads as OpenByUser with time 0 and a
    /// null CardUid.
    /// </summary>
    public struct LockHistory
    {
        public enum States
        {
            OpenByUser = 0x00,
            CloseByUser = 0x01,
            OpenByMaster = 0x02,
            CloseByMaster = 0x03
        }

        /// <summary>
        /// The private setters are only assigned in the constructor, so a record cannot change once
        /// built.
        /// </summary>
        public States State { get; private set; }

        public long TimeUtsSecs { get; private set; }
        public byte[] CardUid { get; private set; }

        public LockHistory(States s, long timeUtsSec, in byte[] cardUid)
        {
            State = s;
            TimeUtsSecs = timeUtsSec;
            CardUid = cardUid;
        }
    }

}
