/*
 * Reads an ELock7019 lock's history through CardWorkerHelper with the bound AccessKey and
 * publishes it in History for the view. ReadHistoryCommand runs OnReadHistory, which holds IsBusy
 * for the whole read, so the command is disabled and a second call returns at once. The read
 * itself runs on a pool thread, and its outcome is reported by a message box or the log, depending
 * on the exception type.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using TorveRel;
using LockConfigurator.ViewModels.Navigation;
using LockConfigurator.Common;
using LockConfigurator.Models;
using LockConfigurator.Properties;

namespace LockConfigurator.ViewModels
{
    public class ELock7019HistoryTab : BaseViewModel, INavigatable
    {
        // Private.
        private readonly ILogger<ELock7019HistoryTab> _logger;
        private readonly CardWorkerHelper             _cardWorkerHelper;
        private          bool                        _isBusy;
        private          byte[]                      _accessKey;
        private          ELock7019History            _history;
        private          ICommand                    _readHistoryCommand;
        //
        // Public:
        //
        public bool IsBusy
        {
            get => _isBusy;
            set 
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public byte[] AccessKey
        {
            get => _accessKey;
            set
            {
                _accessKey = value;
                OnPropertyChanged(nameof(AccessKey));
            }
        }
        public ELock7019History History
        {
            get => _history;
            set
            {
                _history = value;
                OnPropertyChanged(nameof(History));
            }
        }
        public ICommand ReadHistoryCommand
        {
            // Created on first access and then reused; its can-execute check reads IsBusy, so the
            // command is unavailable while a read is running.
            get => _readHistoryCommand ?? (_readHistoryCommand = new RelayCommandAsync(
                async (p, cancel) => await OnReadHistory(p, cancel), 
                (p) => { return !IsBusy; }));
        }
        //
        // Constructor:
        //
        public ELock7019HistoryTab(ILogger<ELock7019HistoryTab> logger, CardWorkerHelper cwHelper)
        {
            _logger           = logger;
            _cardWorkerHelper = cwHelper;
        }
        //
        // Implements INavigatable:
        //
        public void OnNavigatedFrom(object parameter)
        {
        }
        public void OnNavigatedTo(object parameter)
        {
            _logger.LogDebug(GetType().Name + " was open");
        }
        //
        // Private:
        //
        private async Task OnReadHistory(object p, CancellationToken ct)
        {
            // Guards against overlapping reads when the method is reached before a previous read
            // has finished.
            if (IsBusy)
            {
                return;
            }
            //--
            IsBusy = true;
            //--
            try
            {
                // The read runs off the UI thread, and the History setter runs there too, along
                // with its change notification.
                await Task.Run(() => History = _cardWorkerHelper.ReadHistory(AccessKey));
            }
            catch (SuccessOperationException e)
            {
                // A SuccessOperationException carries a message that is shown as information under
                // the success title rather than as a failure.
                MessageBox.Show(e.Message,
                                Resources.WindowTitle_Success,
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (ReaderException readerEx)
            {
                MessageBox.Show(readerEx.Message,
                                Resources.WarningWindowTitle,
                                MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            catch (InvalidOperationException operEx)
            {
                MessageBox.Show(operEx.Message,
                                Resources.WarningWindowTitle,
                                MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            catch (Exception e)
            {
                // Any other failure is only logged: the user sees no message and History keeps its
                // previous value.
                _logger.LogError(e, e.Message);
            }
            finally
            {
                // Runs on every outcome, so the command becomes available again.
                IsBusy = false;
            }
        }
    }
}
