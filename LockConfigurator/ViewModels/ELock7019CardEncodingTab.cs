/*
 * Edits the settings for cards about to be encoded and starts encoding of client, admin, time and
 * history cards. The working mode, validation times and lock list live in the shared
 * CardWorkerHelper. Every change the helper announces is re-raised here under the same name, so
 * bindings follow changes made elsewhere. Each encode goes through EncodingCard or
 * EncodingCardAsync. These set IsBusy for the duration, turn outcomes reported as exceptions into
 * message boxes, and clear IsBusy at the end.
 */
using TorveRel;
using LockConfigurator.Common;
using LockConfigurator.Models;
using LockConfigurator.ViewModels.Navigation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LockConfigurator.ViewModels
{
    public class ELock7019CardEncodingTab : BaseViewModel, INavigatable
    {
        #region Private Fields
        private readonly ILogger<ELock7019CardEncodingTab> _logger;

        private bool _isBusy;
        #endregion Private Fields

        #region Public Properties

        private CardWorkerHelper CardWorkerHelper { get; }

        /// <summary>
        /// The four encode commands read this in their can-execute test, and both encode wrappers
        /// return at once while it is true.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        private ushort _lockNumber;
        public ushort LockNumber
        {
            get => _lockNumber;
            set
            {
                _lockNumber = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The lock chosen in the list for removal; null means nothing is selected, and removal
        /// then does nothing.
        /// </summary>
        private ushort? _selectedLockNumber;
        public ushort? SelectedLockNumber
        {
            get => _selectedLockNumber;
            set
            {
                _selectedLockNumber = value;
                OnPropertyChanged();
            }
        }

        public WorkMode WorkingMode
        {
            get => CardWorkerHelper.WorkingMode;
            set
            {
                CardWorkerHelper.WorkingMode = value;
                OnPropertyChanged();
                // IsFreeKeyOrBindNumber depends on the mode, so it is announced here and again
                // when the helper changes the mode itself.
                OnPropertyChanged(nameof(IsFreeKeyOrBindNumber));
            }
        }

        public bool IsFreeKeyOrBindNumber
        {
            get => WorkMode.FreeKey == WorkingMode ||
                   WorkMode.BindNumber == WorkingMode;
        }

        private ICommand _addLockNumberCommand;
        private ICommand _remLockNumberCommand;
        public TimeContext BeginValidationTime 
        {
            // Reading creates and stores a new TimeContext in the helper when none is set, so the
            // property never returns null and ValidateTimeDuration can read it directly.
            get => CardWorkerHelper.BeginValidationTime ?? 
                  (CardWorkerHelper.BeginValidationTime = new ());
            set
            {
                CardWorkerHelper.BeginValidationTime = value;
                OnPropertyChanged();
            }
        }
        public TimeContext EndValidationTime
        {
            get => CardWorkerHelper.EndValidationTime ?? 
                  (CardWorkerHelper.EndValidationTime = new ());
            set
            {
                CardWorkerHelper.EndValidationTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the helper's own collection, so adds and removes here act on the helper's list.
        /// </summary>
        public ObservableCollection<ushort> LockList => CardWorkerHelper.LockList;

        public ICommand AddLockNumberCommand => _addLockNumberCommand ??= new RelayCommand(OnAddLockNumber);
        public ICommand RemLockNumberCommand => _remLockNumberCommand ??= new RelayCommand(OnRemLockNumber);

        private ICommand _encodingClientCardCommand;
        public ICommand EncodingClientCardCommand => _encodingClientCardCommand ??=
            new RelayCommand(OnEncodingClientCard, 
                     p => !IsBusy);
        private ICommand _encodingAdminCardCommand;
        public ICommand EncodingAdminCardCommand => _encodingAdminCardCommand ??=
            new RelayCommand(OnEncodingAdminCard,
                     p => !IsBusy);

        private ICommand _encodingTimeCardCommand;
        public ICommand EncodingTimeCardCommand => _encodingTimeCardCommand ??=
            new RelayCommand(OnEncodingTimeCard, 
                     p => !IsBusy);
        private ICommand _encodingHistoryCardCommand;
        public ICommand EncodingHistoryCardCommand => _encodingHistoryCardCommand ??=
            new RelayCommandAsync(OnEncodingHistoryCard, 
                     p => !IsBusy);
        #endregion Public Properties

        #region Construct And Destruct
        public ELock7019CardEncodingTab(ILogger<ELock7019CardEncodingTab> logger, CardWorkerHelper cwHelper)
        {
            _logger = logger;
            CardWorkerHelper = cwHelper;
            // Forwards every helper property name unchanged; a WorkingMode change also announces
            // its derived flag.
            CardWorkerHelper.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(e.PropertyName);
                if (e.PropertyName == nameof(WorkingMode))
                {
                    OnPropertyChanged(nameof(IsFreeKeyOrBindNumber));
                }
            };
            // Runs once at start, so an empty list is flagged as an error before the user adds
            // anything.
            ValidateLockList();
        }
        #endregion Construct And Destruct
        #region Public Methods
        public void OnNavigatedTo(object parameter)
        {
        }
        public void OnNavigatedFrom(object parameter)
        {
        }
        #endregion Public Methods
        #region Private Methods
        /// <summary>
        /// Clears earlier LockList errors and adds one when the list is empty; the result also
        /// gates encoding of rent client cards.
        /// </summary>
        private bool ValidateLockList()
        {
            string sender = nameof(LockList);
            ClearErrors(sender);
            bool isValid = LockList.Count > 0;
            if (!isValid)
            {
                AddError(sender, Properties.Resources.FailedLockList);
            }
            return isValid;
        }

        private bool ValidateTimeDuration()
        {
            // Begin must be strictly earlier: a begin and end with the same UtsSeconds, for
            // example 100 and 100, fail.
            return BeginValidationTime.UtsSeconds < EndValidationTime.UtsSeconds;
        }
        private void OnAddLockNumber(object param)
        {
            // At most nine locks are allowed. The limit is checked before duplicates, so with nine
            // locks listed even a repeated number shows the limit message.
            if (9 == LockList.Count)
            {
                System.Windows.MessageBox.Show(
                    Properties.Resources.ExMsg_MaximalLocksAdded,
                    Properties.Resources.WarningWindowTitle,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk,
                    System.Windows.MessageBoxResult.OK);
            }
            else if (LockList.Contains(LockNumber))
            {
                System.Windows.MessageBox.Show(
                    Properties.Resources.ExMsg_LocksAllreadyAdded,
                    Properties.Resources.WarningWindowTitle,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk,
                    System.Windows.MessageBoxResult.OK);
            }
            else if (LockNumber > 0 && LockNumber < UInt16.MaxValue &&
                     !LockList.Contains(LockNumber))
            {
                LockList.Add(LockNumber);
            }

            // Revalidated on every click, so the error follows the list after an add or a
            // rejection.
            ValidateLockList();
        }

        private void OnRemLockNumber(object param)
        {
            if (SelectedLockNumber.HasValue)
                LockList.Remove(SelectedLockNumber.Value);

            // Removing a value that is not in the list changes nothing, but validation still runs,
            // so removing the last lock brings the error back.
            ValidateLockList();
        }
        private void OnEncodingClientCard(object p)
        {
            _logger.LogDebug("EncodingClientCard clicked");
            EncodingCard(() =>
            {
                // Free-key cards are encoded without checks. Rent cards need a non-empty lock list
                // and a valid period; a failed check throws InvalidOperationException, which
                // EncodingCard shows as a warning. Any other mode does nothing but still passes
                // through IsBusy.
                switch (WorkingMode)
                {
                    case WorkMode.FreeKey:
                        CardWorkerHelper.EncodingFreeKeyClientCard();
                        break;
                    case WorkMode.Rent:
                        if (!ValidateLockList())
                        {
                            throw new InvalidOperationException(Properties.Resources.ExMsg_CheckFieldsFill);
                        }
                        if (!ValidateTimeDuration())
                        {
                            throw new InvalidOperationException(Properties.Resources.ExMsg_InvalidTimeDuration);
                        }
                        CardWorkerHelper.EncodingRentClientCard();
                        break;
                }
            });
        }

        private void OnEncodingAdminCard(object p)
        {
            _logger.LogDebug("EncodingAdminCard clicked");
            // Admin cards are encoded only in rent mode; in other modes the click is only logged.
            if (WorkMode.Rent != WorkingMode)
                return;
            EncodingCard(() =>
            {
                if (!ValidateTimeDuration())
                {
                    throw new InvalidOperationException(Properties.Resources.ExMsg_InvalidTimeDuration);
                }
                CardWorkerHelper.EncodingAdminCard();
            });
        }

        private void OnEncodingTimeCard(object p)
        {
            _logger.LogDebug("EncodingTimeCard clicked");
            EncodingCard(() => CardWorkerHelper.EncodingTimeCard());
        }

        private async Task OnEncodingHistoryCard(object p, System.Threading.CancellationToken ct)
        {
            _logger.LogDebug("EncodingHistoryCard clicked");
            await EncodingCardAsync(async () =>
                      await Task.Run(() => CardWorkerHelper.EncodingHistoryCard()));
        }
        private void EncodingCard(Action action)
        {
            // Guards against re-entry: IsBusy is raised before the action and cleared in finally
            // on every path.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {

                // Success also arrives as an exception: SuccessOperationException is caught first
                // and shown with the success title.
                action?.Invoke();
            }
            catch (SuccessOperationException ex)
            {
                //MSG 1000 Карта успешно обновлена.
                MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WindowTitle_Success,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
            }
            catch (ReaderException ex)
            {
                //MSG 10 Ошибка во время работы с картой. Проверьте нахождение карты на считывателе. Повторите операцию
                MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WarningWindowTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WarningWindowTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                // Exceptions of any other type are only logged, and the user sees no message.
                _logger.LogError(ex, ex.Message);
            }
            finally
            {
                IsBusy = false;
            }

        }
        private async Task EncodingCardAsync(Func<Task> action)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Handled the same way as in EncodingCard, but IsBusy stays set across the await
                // until the awaited work finishes or throws.
                await action?.Invoke();
            }
            catch (SuccessOperationException ex)
            {
                //MSG 1000 Карта успешно обновлена.
                MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WindowTitle_Success,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
            }
            catch (ReaderException ex)
            {
                //MSG 10 Ошибка во время работы с картой. Проверьте нахождение карты на считывателе. Повторите операцию
                MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WarningWindowTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    Properties.Resources.WarningWindowTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
            finally
            {
                IsBusy = false;
            }

        }
        #endregion Private Methods
    }
}
