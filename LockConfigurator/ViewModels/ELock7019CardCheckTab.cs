/*
 * Polls a card reader once a second while the tab is shown and displays what the card holds; it
 * can also clear the locker or safe block of a free-key client card. A state field keeps polling
 * and clearing from overlapping. A poll only starts from FreeState and moves to DetectState. A
 * clear moves to RwState and stops the timer. Each returns to FreeState and restarts the timer
 * when done. Detection and the working mode come from the shared CardWorkerHelper, and the handler
 * chooses what to show from the pair of card type and mode.
 */
using TorveRel;
using LockConfigurator.Common;
using LockConfigurator.Models;
using LockConfigurator.ViewModels.Navigation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace LockConfigurator.ViewModels
{
    public class ELock7019CardCheckTab : BaseViewModel, INavigatable
    {
        #region Private Fields

        /// <summary>
        /// Poll period of the capture timer, in milliseconds.
        /// </summary>
        private const short CAPTURE_TIMEOUT_MSECS = 1000;


        /// <summary>
        /// Order matters: the clear command's can-execute test and the guard in OnFreeKeyResetBlock
        /// compare these values with &lt; and &gt;=, so FreeState and DetectState must stay below
        /// RwState.
        /// </summary>
        private enum TabStates
        {
            FreeState,      // Выполнения таб контента
            DetectState,    // Выполнения проверки карты
            RwState         // Выполнения Чтение Запись в карту
        }
        // Логгер
        private readonly ILogger<ELock7019ConfigureLockTab> _logger;

        // Таймер захвата карты
        private readonly AsyncTimer _captureTimer;

        /// <summary>
        /// Read and written by both the timer handler and the clear handler; it starts at
        /// FreeState, the enum's default value.
        /// </summary>
        private TabStates _state;

        #endregion Private Fields

        #region Public Properties

        private CardWorkerHelper CardWorkerHelper { get; }

        public WorkMode WorkingMode 
        {
            // Not stored here; reads and writes go to the helper, so any other holder of the same
            // helper instance sees the same mode.
            get => CardWorkerHelper.WorkingMode;
            set
            {
                CardWorkerHelper.WorkingMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Display and clear command for one block of a free-key client card; the tab holds one
        /// instance for the locker and one for the safe.
        /// </summary>
        public class FreeKeyStateCtx : BaseViewModel
        {
            #region Private Fields
            private LockState _lockState;
            private int _lockNumber;
            private readonly ICommand _clearCommand;
            #endregion Private Fields

            #region Public Properties
            public LockState State
            {
                get => _lockState;
                set
                {
                    _lockState = value;
                    OnPropertyChanged();
                    // StateString is computed from the state, so it is announced together with it.
                    OnPropertyChanged(nameof(StateString));
                }
            }

            public string StateString
            {
                get
                {
                    // Any state other than Open or Close shows an empty string.
                    return _lockState switch
                    {
                        LockState.Open => Properties.Resources.LockStateStr_Openned,
                        LockState.Close => Properties.Resources.LockStateStr_Closed,
                        _ => "",
                    };
                }
            }

            public int LockNumber
            {
                get => _lockNumber;
                set
                {
                    _lockNumber = value;
                    OnPropertyChanged();
                }
            }

            public ICommand ClearCommand => _clearCommand;
            #endregion Public Properties

            #region Construct & Destruct
            public FreeKeyStateCtx(Func<object, CancellationToken, Task> onClearCommand, ELock7019CardCheckTab self)
            {
                // Enabled in FreeState and DetectState and disabled only during a clear, so a
                // clear clicked mid-poll is allowed and takes over from the poll.
                _clearCommand = new RelayCommandAsync(onClearCommand, p => TabStates.RwState > self._state);
            }
            #endregion Construct & Destruct
        }

        private readonly FreeKeyStateCtx _lockerStateCtx;
        public FreeKeyStateCtx LockerStateCtx => _lockerStateCtx;

        private readonly FreeKeyStateCtx _safeStateCtx;
        public FreeKeyStateCtx SafeStateCtx => _safeStateCtx;

        private CardTypes _cardType = CardTypes.None;
        public CardTypes CardType 
        { 
            get => _cardType;
            private set
            {
                _cardType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CardTypeStr));
                OnPropertyChanged(nameof(IsCardValid));
                OnPropertyChanged(nameof(IsSettingsCard));
                // Every derived property reads _cardType, so each one is announced when it
                // changes.
                OnPropertyChanged(nameof(IsClientOrAdmin));
            }
        }

        public string CardTypeStr
        {
            get
            {
                switch (_cardType)
                {
                    case CardTypes.None: return "";
                    case CardTypes.AdminCard: return Properties.Resources.CardTypeStr_AdminCard;
                    case CardTypes.BattaryCard: return Properties.Resources.CardTypeStr_BattaryCard;
                    case CardTypes.ProgramCard: return Properties.Resources.CardTypeStr_ProgrammingCard;
                    case CardTypes.ClientCard: return Properties.Resources.CardTypeStr_ClientCard;
                    case CardTypes.TimeCard: return Properties.Resources.CardTypeStr_TimeCard;
                    case CardTypes.SettingsCard: return Properties.Resources.CardTypeStr_SettingsCard;
                    case CardTypes.HistoryCard: return Properties.Resources.CardTypeStr_History;
                    // None shows empty; values outside the listed cases show as the undefined-card
                    // text.
                    default: return Properties.Resources.CardTypeStr_UndefinedCard;
                }
            }
        }

        public bool IsSettingsCard
        {
            get => CardTypes.SettingsCard == _cardType;
        }

        public bool IsCardValid => CardTypes.None != _cardType;

        public bool IsClientOrAdmin => ((CardTypes.AdminCard == _cardType) || (CardTypes.ClientCard == _cardType));

        private List<ushort> lockList;
        public List<ushort> LockList
        {
            get => lockList;
            private set
            {
                lockList = value;
                OnPropertyChanged();
            }
        }
        private TimeContext _beginTime;
        public TimeContext BeginTime 
        {
            get => _beginTime;
            set
            {
                _beginTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BeginTimeStr));
            }
        }
        /// <summary>
        /// Null until a time is read, which leaves the text empty.
        /// </summary>
        public string BeginTimeStr => _beginTime?.ToString();

        private TimeContext  _endTime;
        public TimeContext EndTime
        {
            get => _endTime;
            set
            {
                _endTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(EndTimeStr));
            }
        }
        public string EndTimeStr => _endTime?.ToString();

        private bool _haveData;
        public bool HaveData
        {
            get => _haveData;
            set
            {
                _haveData = value;
                OnPropertyChanged();
            }
        }

        private string _readCardMessage;
        public string ReadCardMessage
        {
            get => _readCardMessage;
            set
            {
                _readCardMessage = value;
                OnPropertyChanged();
            }
        }

        #endregion Public Properties

        #region Construct And Destruct
        /// <summary>
        /// Both blocks use the same handler shape; only the block number passed to
        /// OnFreeKeyResetBlock differs.
        /// </summary>
        public ELock7019CardCheckTab(ILogger<ELock7019ConfigureLockTab> logger, CardWorkerHelper cwHelper)
        {
            _logger = logger;
            CardWorkerHelper = cwHelper;
            _lockerStateCtx = new FreeKeyStateCtx(OnClearLockerCommand, this);
            _safeStateCtx = new FreeKeyStateCtx(OnClearSafeCommand, this);
            // The timer is created stopped; polling begins only in OnNavigatedTo.
            _captureTimer = new()
            {
                Interval = TimeSpan.FromMilliseconds(CAPTURE_TIMEOUT_MSECS),
            };
        }

        #endregion Construct And Destruct
        #region Public Methods
        public void OnNavigatedTo(object parameter)
        {
            // Each call adds one more subscription, so OnNavigatedTo and OnNavigatedFrom are
            // expected to alternate.
            _captureTimer.TickAsync += OnCaptureTimeoutAsync;
            _captureTimer.Start();
        }

        public void OnNavigatedFrom(object parameter)
        {
            _captureTimer.TickAsync -= OnCaptureTimeoutAsync;
            _captureTimer.Stop();
        }
        #endregion Public Methods

        #region Handlers

        private async Task OnClearLockerCommand(object sender, CancellationToken ct)
        {
            _logger.LogDebug("ClearLocker clicked");
            await OnFreeKeyResetBlock(Definitions.LOCKER_BLOCK);
        }

        private async Task OnClearSafeCommand(object sender, CancellationToken ct)
        {
            _logger.LogDebug("ClearSafe clicked");
            await OnFreeKeyResetBlock(Definitions.SAFE_BLOCK);
        }

        private async Task OnCaptureTimeoutAsync(object sender, EventArgs ea, CancellationToken ct)
        {
            // A tick that arrives while a poll or a clear is running is dropped, not queued.
            if (TabStates.FreeState != _state)
                return;
            _state = TabStates.DetectState;

            CardInfo card = null;
            try
            {
                // Detection runs through Task.Run, off the calling thread, with the timer's
                // cancellation token.
                card = await Task.Run(() =>
                {
                    return CardWorkerHelper.DetectCard();
                }
                , ct);

                // Пустая карта или не поддерживаемый тип карт
                if ((CardTypes.None == card.CardType) && 
                    (HaveData || !string.IsNullOrEmpty(ReadCardMessage)))
                {
                    // For a card of type None this branch runs only while data or a message is
                    // shown, so the screen is cleared once and later empty polls leave it as it is.
                    if (HaveData)
                    {
                        HaveData = false;
                    }
                    ReadCardMessage = string.Empty;
                    return;
                }

                // Карта настройки
                if (CardTypes.SettingsCard == card.CardType)
                {
                    if (HaveData)
                    {
                        HaveData = false;
                    }
                    ReadCardMessage = Properties.Resources.ExMsg_SettingsCardDetected;
                    return;
                }


                // Each branch below first checks that CardData has the type expected for its card
                // type and mode. When it does not, the handler returns and the previous display
                // stays. A pairing with no branch, such as an admin card in free-key mode, also
                // leaves the display unchanged; only CardType is updated in finally.
                if (CardTypes.ClientCard == card.CardType && WorkMode.FreeKey == WorkingMode)
                {
                    if (card.CardData is not ClientFreeKeyData data)
                    {
                        return;
                    }

                    // Safe and locker come from the same card read; HaveData is set last to make
                    // them visible.
                    SafeStateCtx.LockNumber = data.SafeNumber;
                    SafeStateCtx.State = data.SafeState;
                    LockerStateCtx.LockNumber = data.LockerNumber;
                    LockerStateCtx.State = data.LockerState;
                    HaveData = true;
                    return;
                }

                if (CardTypes.ClientCard == card.CardType && WorkMode.Rent == WorkingMode)
                {
                    if (card.CardData is not ClientRentData data)
                    {
                        return;
                    }
                    
                    BeginTime = data.BeginValidationTime;
                    EndTime = data.EndValidationTime;
                    LockList = data.LockList;
                    HaveData = true;
                    return;
                }

                if (CardTypes.TimeCard == card.CardType && WorkMode.Rent == WorkingMode)
                {
                    if (card.CardData is not TimeRentData data)
                    {
                        return;
                    }

                    // A time card carries a single time, so EndTime keeps whatever value an
                    // earlier card left.
                    BeginTime = data.Time;

                    HaveData = true;
                    return;
                }

                if (CardTypes.AdminCard == card.CardType && WorkMode.Rent == WorkingMode)
                {
                    if (card.CardData is not AdminRentData data)
                    {
                        return;
                    }
                    BeginTime = data.BeginValidationTime;
                    EndTime = data.EndValidationTime;
                    HaveData = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception from detection or from a setter is logged and ends the poll;
                // finally still resets the state, so the next tick tries again.
                _logger.LogError(ex, ex.Message);
            }
            finally
            {
                // Set only on a change, so a card left on the reader does not raise five property
                // notifications every second. A failed detection leaves card null, and the old
                // type stays shown.
                if (card != null && CardType != card.CardType)
                {
                    CardType = card.CardType;
                }
                // Restarts the timer even though this handler never stops it, so a poll that ends
                // on any path leaves the timer running; unless a clear began during the poll: it
                // has stopped the timer and set RwState, and restarts polling when it is done.
                if (TabStates.DetectState == _state)
                {
                    _captureTimer.Start();
                    _state = TabStates.FreeState;
                }
            }

        }


        private async Task OnFreeKeyResetBlock(short blkNum)
        {
            // Blocks a second clear while one is running; a clear during DetectState is allowed.
            if (TabStates.RwState <= _state)
                return;
            _state = TabStates.RwState;
            // Awaited so the timer is stopped before the block is reset.
            await _captureTimer.StopAsync();

            try
            {
                // Runs inline, not through Task.Run as detection does, and passes the helper's
                // AccessKey; the block number is narrowed from short to byte.
                CardWorkerHelper.ResetFreeKeyBlock((byte)blkNum, CardWorkerHelper.AccessKey);
            }
            catch (SuccessOperationException ex)
            {
                //MSG 1000 Карта успешно обновлена.
                System.Windows.MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WindowTitle_Success, 
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk, 
                    System.Windows.MessageBoxResult.OK);
            }
            catch (Exception ex) when (ex is ReaderException || ex is InvalidOperationException)
            {
                //MSG 10 Ошибка во время работы с картой. Проверьте нахождение карты на считывателе. Повторите операцию
                System.Windows.MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WarningWindowTitle, 
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning, 
                    System.Windows.MessageBoxResult.OK);
            }
            finally
            {
                // The state is reset before the timer restarts, so the first tick after a clear
                // can begin a poll. This runs whether the reset succeeded, failed, or threw
                // something not caught above.
                _state = TabStates.FreeState;
                _captureTimer.Start();
            }
        }
        #endregion Handlers
    }
}
